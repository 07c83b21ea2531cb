/*
 * Declares the contracts shared across the SDK. These cover the analytic and dialogue delegate
 * types, the host's app and platform information, and the user, session and token balance model.
 * They also cover the game, event and coroutine services, analytic events, products and purchases,
 * and the proxy client that reports to and signs in against the server. CoreApplication,
 * UserService, GameService and AnalyticEventService implement four of these, and several
 * interfaces here declare no members.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Raltero.Utils;
using Raltero.Utils.Json;
using UnityEngine;

namespace Raltero.Api
{
	/// <summary>
	/// Signature for both the AllEvents subscribers and the per-class handlers of
	/// IAnalyticEventService; it receives the published event itself.
	/// </summary>
	public delegate void AnalyticEventHandler(IAnalyticEvent analyticEvent);

	public delegate void CustomDialogueSetup(GameObject dialogue);

	/// <summary>
	/// What the host tells the SDK about the game it runs.
	/// </summary>
	public interface IRalteroAppInfo
	{
		string ProductName { get; }

		Version AppVersion { get; }
	}

	public interface IPlatformInfo
	{
		MobilePlatform Platform { get; }

		SimpleDeviceType DeviceType { get; }

		string Device { get; }

		RalteroDeviceInfo RalteroDeviceInfo { get; }

		string RegistrationKey { get; }
	}

	/// <summary>
	/// The device's own services, handed in by the host.
	/// </summary>
	public interface IPlatformProvider
	{
		IPlatformInfo PlatformInfo { get; }

		bool HasActivityIndicator { get; }

		Dictionary<string, object> SystemInfo { get; }

		string Referrer { get; }

		bool GuestModeEnabled { get; set; }

		void determineInstallAttribution();

		void SendAnalyticsEvent(IAnalyticEvent analyticEvent);
	}

	public interface ICoreApplication
	{
		bool IsDebug { get; }

		/// <summary>
		/// In CoreApplication this reads the active user's balance and throws
		/// InvalidOperationException when no user is signed in.
		/// </summary>
		long GetTokenBalance();

		void AdjustForWager(long amount);

		void AdjustForWinnings(long amount);

		void AdjustForWinnings(long amount, string gameId);

		/// <summary>
		/// CoreApplication answers true when the amount does not exceed the balance. Otherwise it
		/// opens the token purchase dialogue and returns false.
		/// </summary>
		bool UserCanWager(long amount);

		/// <summary>
		/// Carries the new balance after each wager, winnings, sign-in or receipt update made
		/// through CoreApplication and UserService.
		/// </summary>
		event EventHandler<Raltero.Utils.Events.ValueChangedEventArgs<long>> TokenBalanceChanged;

		event EventHandler<EventArgs> ShowHelpScreen;

		event EventHandler<Raltero.Utils.Events.ValueChangedEventArgs<string>> GameActivating;

		event EventHandler<Raltero.Utils.Events.ValueChangedEventArgs<string>> GameDeactivating;
	}

	public interface IUserSession
	{
		Dictionary<string, object> User { get; }
		Dictionary<string, object> Session { get; }
		Dictionary<string, object> Cohorts { get; }
		string UserContext { get; }
		/// <summary>
		/// A flags value, so one context can combine kinds; for example, Guest | RALTERO has the
		/// value 5.
		/// </summary>
		ProxyContextType UserProxyContext { get; }
		string SessionId { get; }
		string Username { get; }
		DateTime? LastLogin { get; }
		string Firstname { get; }
		string Lastname { get; }
		string PhotoUrl { get; }
		string ThumbnailUrl { get; }
		string Email { get; }
		long OfflinePlayTimeout { get; }
		string TokenSaleUrl { get; }
		bool SpinnerEligible { get; }
		int SpinnerNext { get; }
		long[] SpinnerData { get; }
		/// <summary>
		/// UserService copies this value once when it signs a session in. Later wagers and winnings
		/// change the User's own balance, not the session's.
		/// </summary>
		long TokenBalance { get; }
		bool ShowAds { get; }
		long OoodlesBalance { get; }
		LoginProviderType LoginProvider { get; set; }
		DateTime LastRequestTime { get; set; }
		string LoginMethod { get; set; }
		IExternalUserData ExternalUserData { get; set; }
		string Password { get; set; }
		string UserFeedbackUrl { get; }
	}

	/// <summary>
	/// A signed-in player and the tokens they hold.
	/// </summary>
	public interface IUser
	{
		IUserSession UserSession { get; }

		/// <summary>
		/// In UserService's User this starts from the session's TokenBalance and is changed in
		/// place afterward.
		/// </summary>
		long TokenBalance { get; }

		/// <summary>
		/// Takes a signed delta: CoreApplication passes a negative amount for a wager and a
		/// positive one for winnings.
		/// </summary>
		void AdjustTokenBalance(long amount);
	}

	public interface IUserService
	{
		/// <summary>
		/// In UserService this is null until a user signs in; CoreApplication turns that null into
		/// an InvalidOperationException.
		/// </summary>
		IUser ActiveUser { get; }
	}

	public interface IExternalUserData : IJsonSerialization
	{
		LoginProviderType Provider { get; }
	}

	public interface IGameDescriptor
	{
		string GameId { get; }
	}

	public interface IGameService
	{
		IGameDescriptor ActiveGame { get; }

		/// <summary>
		/// GameService returns the active game's id here, or null when no game is active.
		/// </summary>
		string ActiveMetricPath { get; }
	}

	public interface ICoroutineService
	{
		void StartCoroutine(string name, IEnumerator coroutine);

		void StartCoroutine(string owner, string name, IEnumerator coroutine);
	}

	public interface IEventService
	{
		void Publish(string eventName, EventArgs args);
	}

	public interface IUserSettings
	{
		bool AudioState { get; set; }
	}

	public interface IRalteroSettings
	{
	}

	public interface ISceneManager
	{
	}

	public interface IMessageService
	{
	}

	public interface IRalteroRatingService
	{
	}

	public interface IInGameServices
	{
	}

	public interface IRalteroConfiguration : IConfiguration
	{
		bool IsSendAnalyticsEnabled { get; }

		bool IsReportAnalyticsEnabled { get; }

		bool UseProxyClientPlus { get; }
	}

	public interface IAnalyticEvent : IJsonSerialization
	{
		AnalyticEventClass EventClass { get; }

		AnalyticEventType EventType { get; }

		AnalyticEventVerb EventVerb { get; }

		Dictionary<string, object> EventData { get; }

		string FullName { get; }

		bool IsEventType(AnalyticEventType eventType);
	}

	public interface IAnalyticEventService
	{
		/// <summary>
		/// Raised for every published event, before the handlers registered for the event's class.
		/// </summary>
		event AnalyticEventHandler AllEvents;

		void Publish(IAnalyticEvent analyticEvent);

		/// <summary>
		/// Handlers are grouped by the class's Name, and each registration adds one more call for
		/// matching events.
		/// </summary>
		void RegisterForClassEvents(AnalyticEventClass eventClass, AnalyticEventHandler handler);

		void UnregisterForClassEvents(AnalyticEventClass eventClass, AnalyticEventHandler handler);
	}

	public interface IAsyncMessage
	{
		void Dispatch();
	}

	/// <summary>
	/// A component of a dialogue prefab that takes part in the dialogue's life.
	/// </summary>
	public interface IRalteroDialogueView
	{
		/// <summary>
		/// Receives the parameters the dialogue was created with as name-value pairs.
		/// </summary>
		void OnCreate(Dictionary<string, object> createParams);

		void OnPosition();

		void OnClose();

		void OnDestroy();
	}

	public interface IRalteroProduct
	{
		string ProductId { get; }

		float Price { get; }

		string Description { get; }

		bool IsPurchaseable { get; }

		RalteroProductType ProductType { get; }
	}

	public interface ITokenBundle : IRalteroProduct
	{
		int Id { get; }

		int PaidTokens { get; }

		int FreeTokens { get; }

		int TotalTokens { get; }

		IPlatformProduct PlatformProduct { get; }
	}

	/// <summary>
	/// The store's own record of a product.
	/// </summary>
	public interface IPlatformProduct
	{
	}

	public interface IBoostPurchaseService
	{
		bool BoostPurchasingAvailable { get; }

		/// <summary>
		/// The result handler receives a bool result for the boost purchase.
		/// </summary>
		void PurchaseBoost(string productId, string confirmTitle, Texture2D confirmTexture, AsyncResultHandler<bool> clientHandler);
	}

	public interface ICrittercismService
	{
		void LeaveBreadcrumb(string breadcrumb);
	}

	/// <summary>
	/// The game's proxy server.
	/// </summary>
	public interface IProxyClient
	{
		/// <summary>
		/// Unlike the later reports, install and launch take no user session, only the app version
		/// and extra key-value data.
		/// </summary>
		void ReportInstall(Version appVersion, IEnumerable<KeyValuePair<string, object>> extraData, AsyncResultHandler clientHandler);

		void ReportLaunch(Version appVersion, IEnumerable<KeyValuePair<string, object>> extraData, AsyncResultHandler clientHandler);

		void ReportResume(IUserSession userSession, string reason, AsyncResultHandler clientHandler);

		void ReportPurchase(IUserSession userSession, string productId, float price, string currencyCode, string transactionId, string origin, string fullEventName, RalteroProductType productType, AsyncResultHandler clientHandler);

		void ReportRegistration(IUserSession userSession, string registrationKey, AsyncResultHandler clientHandler);

		void ReportError(IUserSession userSession, string message, Exception exception, IEnumerable<KeyValuePair<string, object>> extraData, AsyncResultHandler clientHandler);

		void ReportEvent(IUserSession userSession, string category, string action, string campaignIdentifier, string label, IEnumerable<KeyValuePair<string, object>> extraData, AsyncResultHandler clientHandler);

		void ReportAnalytic(IUserSession userSession, IEnumerable<KeyValuePair<string, object>> analyticData, AsyncResultHandler clientHandler);

		/// <summary>
		/// context may combine several ProxyContextType flags.
		/// </summary>
		void RegisterUser(string username, string password, string email, ProxyContextType context, IExternalUserData externalUserData, AsyncResultHandler clientHandler);

		void UpgradeWithRegister(IUserSession userSession, string username, string password, string oldPassword, string email, IExternalUserData externalUserData, AsyncResultHandler clientHandler);

		void UpgradeWithLogin(IUserSession userSession, string username, string password, AsyncResultHandler clientHandler);

		void UpgradeWithLoginLinkProvider(IUserSession userSession, string username, string password, IExternalUserData externalUserData, AsyncResultHandler clientHandler);

		void UpgradeWithProvider(IUserSession userSession, string provider, IExternalUserData externalUserData, AsyncResultHandler clientHandler);

		void PurchaseTokens(IUserSession userSession, string paymentContext, IPlatformPurchase purchase, int inAppBillingVersion, string gameKeyword, AsyncResultHandler clientHandler);

		void SyncCloudData(IUserSession userSession, string key, string jsonPayload, CloudSyncAction action, AsyncResultHandler clientHandler);
	}

	public enum CloudSyncAction
	{
		Save,
		Load
	}

	/// <summary>
	/// A store purchase whose receipt the proxy verifies; its fields travel with the request.
	/// </summary>
	public interface IPlatformPurchase : IJsonSerialization
	{
	}

	public interface IVerifiedReceipt
	{
		long TokenBalance { get; }

		/// <summary>
		/// A receipt may cover several products, so their ids come as a list.
		/// </summary>
		IList<string> ProductIds { get; }

		bool Duplicate { get; }
	}

	/// <summary>
	/// Enumerates the concrete TokenBundle class rather than ITokenBundle.
	/// </summary>
	public interface ITokenBundleOffers : IEnumerable<TokenBundle>
	{
		string SaleImageUrl { get; }

		bool HasTimer { get; }

		long TokenSaleSecondsRemaining { get; }

		bool HasPlatformProducts { get; }
	}

	public interface IRalteroLabel
	{
		string Text { get; }

		string Color { get; }
	}

	public interface IRalteroTimer
	{
		IRalteroLabel TimerLabel { get; }

		long SecondsRemaining { get; }

		bool ShowTimer { get; }
	}

	public interface IRalteroNewsfeed
	{
		int Count { get; }
	}

	public interface IRalteroPromoTracker
	{
		string Title { get; }

		long OodlesBalance { get; }
	}

	public interface IProxyClientPlus
	{
		/// <summary>
		/// Unlike IProxyClient.ReportAnalytic, this takes no result handler, so the caller gets no
		/// completion callback from it.
		/// </summary>
		void ReportAnalytic(IUserSession userSession, IEnumerable<KeyValuePair<string, object>> analyticData);
	}
}
