/*
 * Shared helpers plus tests for the core proxy client against the shared test server. Await and
 * WaitFor pump engine frames in real time until a callback or condition is met, and the other test
 * files use them too. The tests cover registration and guest upgrades by register, login merge or
 * social provider, token purchases with duplicate receipts, and the balance after wagers and
 * winnings. They also cover opening the buy-tokens dialogue, report and analytics delivery
 * including pause and resume, cloud data read under a comma-decimal culture, parsing of server
 * replies, and tracking of the active user and game.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Raltero.Api;
using Raltero.Network;
using Raltero.Utils;
using Raltero.Utils.Json;
using UnityEngine;
using Xunit;

namespace Raltero.Tests
{
	public class NetworkTests
	{
		/// <summary>
		/// Runs frames in real time until the call's handler has its result.
		/// </summary>
		public static AsyncCallResult Await(Action<AsyncResultHandler> call)
		{
			AsyncCallResult result = null;
			// The handler may run on a later frame, so the result is captured in a local that the
			// loop checks.
			call(r => result = r);
			// This gives at most 500 frames of 0.02 s (10 s of engine time), with a 10 ms sleep
			// between them so worker threads can progress. A timeout shows up as the NotNull
			// failure below.
			for (int i = 0; i < 500 && result == null; i++)
			{
				Engine.Step(0.02f);
				Thread.Sleep(10);
			}
			Assert.NotNull(result);
			return result;
		}

		/// <summary>
		/// Uses the same frame pacing as Await. The condition is checked once more after the loop,
		/// so a timeout fails the assertion instead of passing quietly.
		/// </summary>
		public static void WaitFor(Func<bool> condition)
		{
			for (int i = 0; i < 500 && !condition(); i++)
			{
				Engine.Step(0.02f);
				Thread.Sleep(10);
			}
			Assert.True(condition());
		}

		/// <summary>
		/// External login data whose provider is fixed to Facebook and whose Id is sent as
		/// provider_user_id. N1 leaves Id null to get the not-linked error.
		/// </summary>
		class FacebookUser : IExternalUserData
		{
			public string Id;
			public LoginProviderType Provider { get { return LoginProviderType.Facebook; } }
			public Dictionary<string, object> Serialize() { return new Dictionary<string, object> { { "provider_user_id", Id } }; }
			public void Deserialize(Dictionary<string, object> data) { Id = (string)data["provider_user_id"]; }
		}

		/// <summary>
		/// Purchase payload holding a product id and a receipt. Deserialize ignores its input
		/// because the object is only ever sent.
		/// </summary>
		class StorePurchase : IPlatformPurchase
		{
			public string ProductId;
			public string Receipt;
			public Dictionary<string, object> Serialize() { return new Dictionary<string, object> { { "product_id", ProductId }, { "receipt", Receipt } }; }
			public void Deserialize(Dictionary<string, object> data) { }
		}

		/// <summary>
		/// Appends the first 8 hex digits of a new Guid, so that names don't clash on the shared
		/// server.
		/// </summary>
		static string Unique(string name) { return name + Guid.NewGuid().ToString("N").Substring(0, 8); }

		static IUserSession Register(RalteroApplication app, string username, string password, ProxyContextType context = ProxyContextType.RALTERO)
		{
			// The email is built from the username. For a guest with a null username, C#
			// concatenation makes it "@example.com".
			return Await(h => app.GetService<IProxyClient>().RegisterUser(username, password, username + "@example.com", context, null, h)).GetResult<IUserSession>();
		}

		[Fact]
		public void N1_RegisterUpgradeAndErrors()
		{
			var app = TestApp.Start();
			var proxy = app.GetService<IProxyClient>();
			string alice = Unique("alice");
			IUserSession session = Register(app, alice, "secret1");
			Assert.Equal(alice, session.Username);
			Assert.Equal(ProxyContextType.RALTERO, session.UserProxyContext);
			Assert.Equal(LoginProviderType.Raltero, session.LoginProvider);
			Assert.Equal("accountRegister", session.LoginMethod);
			// The session must not hold the plain-text password.
			Assert.NotEqual("secret1", session.Password);
			// A new account starts with 5000 tokens, which the merge and purchase tests below
			// build on.
			Assert.Equal(5000, session.TokenBalance);
			Assert.NotNull(session.SessionId);
			Assert.Same(session, app.ActiveUserSession);

			var taken = Await(h => proxy.RegisterUser(alice, "x", null, ProxyContextType.RALTERO, null, h));
			var error = Assert.IsType<ProxyClientException>(taken.Exception);
			Assert.Equal(409, error.ErrorCode);
			Assert.Equal("usernameTaken", error.Message);
			// A failed registration leaves the earlier session active.
			Assert.Same(session, app.ActiveUserSession);

			// A null username and password in the Guest context create an anonymous account.
			IUserSession guest = Register(app, null, null, ProxyContextType.Guest);
			Assert.Equal(LoginProviderType.Anonymous, guest.LoginProvider);
			string bob = Unique("bob");
			// Upgrading the guest by registration switches its context to RALTERO and makes the
			// upgraded session active.
			var upgraded = Await(h => proxy.UpgradeWithRegister(guest, bob, "secret2", null, "b@example.com", null, h)).GetResult<IUserSession>();
			Assert.Equal(bob, upgraded.Username);
			Assert.Equal(ProxyContextType.RALTERO, upgraded.UserProxyContext);
			Assert.Equal("accountUpgradeWithRegister", upgraded.LoginMethod);
			Assert.Same(upgraded, app.ActiveUserSession);

			IUserSession guest2 = Register(app, null, null, ProxyContextType.Guest);
			var merged = Await(h => proxy.UpgradeWithLogin(guest2, alice, "secret1", h)).GetResult<IUserSession>();
			Assert.Equal(alice, merged.Username);
			// The guest's starting 5000 and alice's 5000 add up to the merged balance of 10000.
			Assert.Equal(10000, merged.TokenBalance);
			var wrong = Await(h => proxy.UpgradeWithLogin(merged, alice, "nope", h));
			Assert.Equal(401, ((ProxyClientException)wrong.Exception).ErrorCode);

			IUserSession guest3 = Register(app, null, null, ProxyContextType.Guest);
			var fb = Await(h => proxy.UpgradeWithProvider(guest3, "facebook", new FacebookUser { Id = Unique("fb") }, h)).GetResult<IUserSession>();
			Assert.Equal(LoginProviderType.Facebook, fb.LoginProvider);
			// Provider upgrades get a username of "facebook:" followed by the provider user id,
			// which here starts with "fb".
			Assert.StartsWith("facebook:fb", fb.Username);
			IUserSession guest4 = Register(app, null, null, ProxyContextType.Guest);
			// An Id that is left null matches no link, so the server answers with
			// SocialLinkNotFoundException.
			var notLinked = Await(h => proxy.UpgradeWithProvider(guest4, "facebook", new FacebookUser(), h));
			Assert.IsType<SocialLinkNotFoundException>(notLinked.Exception);
			// Logging into bob's existing account while linking the provider keeps bob's username
			// and reports the provider as the login provider.
			var linked = Await(h => proxy.UpgradeWithLoginLinkProvider(guest4, bob, "secret2", new FacebookUser { Id = "fb-link" }, h)).GetResult<IUserSession>();
			Assert.Equal(bob, linked.Username);
			Assert.Equal(LoginProviderType.Facebook, linked.LoginProvider);
		}

		[Fact]
		public void N2_A7_PurchaseTokensAndWagerOnSignedInUser()
		{
			var app = TestApp.Start();
			var balances = new List<long>();
			// Every balance change event is recorded, including ones where the value does not
			// change.
			app.TokenBalanceChanged += (s, e) => balances.Add(e.Value);
			IUserSession session = Register(app, Unique("carol"), "pw");
			string receipt = Unique("receipt");
			var purchase = new StorePurchase { ProductId = "tokens_small", Receipt = receipt };
			var verified = Await(h => app.GetService<IProxyClient>().PurchaseTokens(session, "store", purchase, 3, "slots", h)).GetResult<IVerifiedReceipt>();
			// The purchase raises the balance from 5000 to 6000, and the app's cached balance
			// agrees.
			Assert.Equal(6000, verified.TokenBalance);
			Assert.Equal(new[] { "tokens_small" }, verified.ProductIds);
			Assert.False(verified.Duplicate);
			Assert.Equal(6000, app.GetTokenBalance());
			// Sending the same receipt again is flagged Duplicate and adds nothing.
			var again = Await(h => app.GetService<IProxyClient>().PurchaseTokens(session, "store", purchase, 3, "slots", h)).GetResult<IVerifiedReceipt>();
			Assert.True(again.Duplicate);
			Assert.Equal(6000, again.TokenBalance);

			app.AdjustForWager(1000);
			app.AdjustForWinnings(250);
			app.AdjustForWinnings(50, "slots");
			Assert.Equal(5300, app.GetTokenBalance());
			// The balance runs 5000 at registration, 6000 after the purchase, 6000 again on the
			// duplicate, then 6000-1000=5000, 5000+250=5250 and 5250+50=5300.
			Assert.Equal(new long[] { 5000, 6000, 6000, 5000, 5250, 5300 }, balances);
			// A wager equal to the whole balance is allowed.
			Assert.True(app.UserCanWager(5300));
			Assert.Null(RalteroDialogue.InstanceIfOpen);
			// Creates objects with the names the dialogue expects: a panel, a child
			// "_dialogPosition" and a dialogue camera. These let the buy-tokens dialogue open when
			// a wager is refused.
			var panel = new GameObject("GameDialoguePanel", typeof(RalteroDialogue));
			new GameObject("_dialogPosition").transform.parent = panel.transform;
			new GameObject("Camera - InGameDialogue", typeof(Camera));
			// 5301 is one token more than the balance, so the wager is refused and the modal
			// buy-tokens dialogue opens.
			Assert.False(app.UserCanWager(5301));
			Assert.True(app.IsModal);
			Assert.Equal(RalteroDialogue.DialogueType.buyTokensInGame, RalteroDialogue.Instance.dialogueType);
		}

		[Fact]
		public void N3_ReportsReachTheServer()
		{
			// The log is cleared before Start so that the startup notifications counted below come
			// from this app.
			TestApp.Server.Received.Clear();
			var app = TestApp.Start();
			// Startup reports a download with referrer "organic" and a first launch with
			// appVersion "1.0".
			WaitFor(() => TestApp.Server.Received.ToArray().Any(l => l.StartsWith("notifyDownload referrer=\"organic\"")));
			WaitFor(() => TestApp.Server.Received.ToArray().Any(l => l.StartsWith("notifyFirstLaunch appVersion=\"1.0\"")));
			Register(app, Unique("dave"), "pw");
			app.SendAnalyticsEvent(new BundlePurchaseAnalytic("dave", "tokens_small", 1.99f, 1.99f, "USD", "tx-9"));
			app.SendAnalyticsEvent(new RegisterUserAnalytic("dave", "d@example.com", LoginProviderType.Raltero));
			app.SendAnalyticsEvent(new AnnouncementClickedAnalytic("spring", "buy", "http://127.0.0.1/offer"));
			RalteroApplication.LogError("Something broke");
			// Between them, the purchase, register and announcement analytics and LogError must
			// produce these four notify methods.
			foreach (string method in new[] { "notifyPurchase", "notifyRegister", "notifyEvent", "notifyError" })
			{
				WaitFor(() => TestApp.Server.Received.ToArray().Any(l => l.StartsWith(method)));
			}
			Assert.Contains(TestApp.Server.Received.ToArray(), l => l.StartsWith("notifyError") && l.Contains("Something broke"));

			TestApp.Server.Received.Clear();
			// A pause and resume must produce one pause analytic and a notifyResume line.
			Engine.Pause(true);
			Engine.Pause(false);
			app.SendAnalyticsEvent(new ExitGameAnalytic("slots"));
			string[] once = { "reportAnalyticEvent Application/Pause/Pause", "reportAnalyticEvent Game/Play/End" };
			foreach (string method in once.Concat(new[] { "notifyResume" }))
			{
				WaitFor(() => TestApp.Server.Received.ToArray().Any(l => l.StartsWith(method)));
			}
			// AutoSpin is sent last and awaited. This gives any repeat of the earlier lines time
			// to arrive before Single checks that each appears exactly once.
			app.SendAnalyticsEvent(new AutoSpinGameAnalytic("slots", 1));
			WaitFor(() => TestApp.Server.Received.Contains("reportAnalyticEvent Game/AutoSpin/Start"));
			Assert.All(once, line => Assert.Single(TestApp.Server.Received, line));
		}

		[Fact]
		public void N4_CloudDataSavedAndReadBack()
		{
			var app = TestApp.Start();
			IUserSession session = Register(app, Unique("erin"), "pw");
			var proxy = app.GetService<IProxyClient>();
			// Loading a key that has never been saved returns an empty string.
			Assert.Equal("", Await(h => proxy.SyncCloudData(session, "progress", null, CloudSyncAction.Load, h)).Result);
			Assert.Equal("{\"level\":3}", Await(h => proxy.SyncCloudData(session, "progress", "{\"level\":3}", CloudSyncAction.Save, h)).Result);
			CultureInfo culture = CultureInfo.CurrentCulture;
			// de-DE uses a comma as the decimal separator, which checks that a load is not
			// affected by the current culture. The finally block restores the culture for later
			// tests.
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				Assert.Equal("{\"level\":3}", Await(h => proxy.SyncCloudData(session, "progress", null, CloudSyncAction.Load, h)).Result);
			}
			finally { CultureInfo.CurrentCulture = culture; }
		}

		[Fact]
		public void N6_ServerDataParsed()
		{
			// The second offer has no total_tokens, and parsing still accepts it.
			var offers = new TokenBundleOffers(new ProxyClientResponse(
				"{\"result\":{\"tokenSaleUrl\":\"http://127.0.0.1/sale.png\",\"tokenSaleSecondsRemaining\":600,\"tokenOffers\":[" +
				"{\"product_id\":\"tokens_small\",\"tbm_id\":1,\"purchase_amount\":1.99,\"total_tokens\":1000},{\"product_id\":\"tokens_large\",\"tbm_id\":2,\"purchase_amount\":4.99}]}}"));
			Assert.Equal(new[] { "tokens_small", "tokens_large" }, offers.Select(b => b.ProductId));
			Assert.Equal(1000, offers.First().TotalTokens);
			Assert.Equal(1.99f, offers.First().Price);
			// The range allows for time passing between parsing the 600 seconds and reading the
			// property.
			Assert.InRange(offers.TokenSaleSecondsRemaining, 598, 600);

			// The socialLinkNotFound error string maps to its own exception type.
			Assert.IsType<SocialLinkNotFoundException>(new ProxyClientResponse("{\"error\":\"socialLinkNotFound\",\"errorCode\":404}").Error);
			// A JSON array at the top level is treated as an invalid response.
			Assert.Equal((int)ProxyClientException.ProxyClientErrorCode.InvalidResponse, new ProxyClientResponse("[1]").Error.ErrorCode);
			// tokenOffers must be an array, and a number makes the constructor throw
			// ArgumentException.
			Assert.Throws<ArgumentException>(() => new TokenBundleOffers(new ProxyClientResponse("{\"result\":{\"tokenOffers\":5}}")));
			// A receipt that has only a balance is rejected.
			Assert.Throws<ArgumentException>(() => new VerifiedReceipt(JsonEncoder.Deserialize("{\"balance\":50}")));
		}

		[Fact]
		public void A17_ActiveUserGameAndMetricPath()
		{
			var app = TestApp.Start();
			Assert.Null(app.ActiveUser);
			Assert.Null(app.ActiveUserSession);
			// With no game selected, the active game id is "dashboard" and there is no metric
			// path.
			Assert.Equal("dashboard", app.ActiveGameId);
			Assert.Null(app.ActiveMetricPath);
			IUserSession session = Register(app, Unique("fred"), "pw");
			Assert.Same(session, app.ActiveUser.UserSession);
			var activated = new List<string>();
			app.GameActivating += (s, e) => activated.Add("+" + e.Value);
			app.GameDeactivating += (s, e) => activated.Add("-" + e.Value);
			var games = (GameService)app.GameService;
			// Setting ActiveGame raises GameActivating with its id, and setting it back to null
			// raises GameDeactivating with the old id.
			games.ActiveGame = new Raltero.SideLoading.RalteroGame("slots");
			Assert.Equal("slots", app.ActiveGameId);
			Assert.Equal("slots", app.ActiveMetricPath);
			// Analytics built after this take the active game as their origin.
			Assert.Equal("slots", SoundAnalytic.SoundOn().Origin);
			games.ActiveGame = null;
			Assert.Equal(new[] { "+slots", "-slots" }, activated);
		}
	}
}
