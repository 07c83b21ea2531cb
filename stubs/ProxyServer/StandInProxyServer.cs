// Stand-in for the game's proxy server (and its content server). It answers the proxy methods the
// SDK sends as signed form posts, keeps users, sessions, balances and cloud data in memory, and
// serves content files from a folder. It listens on 127.0.0.1 only.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

namespace Raltero.ProxyServer
{
	public class StandInProxyServer : IDisposable
	{
		private const int StartingBalance = 5000;

		private static readonly Dictionary<string, long> Products = new Dictionary<string, long>
		{
			{ "tokens_small", 1000 },
			{ "tokens_large", 5500 }
		};

		private readonly HttpListener listener = new HttpListener();
		private readonly string secretKey;
		private readonly string contentFolder;
		private readonly RSA privateKey = RSA.Create();
		private readonly object sync = new object();
		private readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
		private readonly Dictionary<string, Account> sessions = new Dictionary<string, Account>();
		private readonly HashSet<string> receipts = new HashSet<string>();
		private int guestCount;

		public StandInProxyServer(int port, string secretKey, string contentFolder, string privateKeyPath)
		{
			this.secretKey = secretKey;
			this.contentFolder = contentFolder;
			privateKey.ImportFromPem(File.ReadAllText(privateKeyPath));
			Port = port;
			Received = new ConcurrentQueue<string>();
			listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
		}

		public int Port { get; private set; }

		/// <summary>
		/// One line for each proxy method answered, as printed.
		/// </summary>
		public ConcurrentQueue<string> Received { get; private set; }

		public void Start()
		{
			listener.Start();
			new Thread(Listen) { IsBackground = true, Name = "Proxy stand-in" }.Start();
		}

		public void Dispose()
		{
			listener.Close();
		}

		private void Listen()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try { context = listener.GetContext(); }
				catch (Exception) { return; }
				ThreadPool.QueueUserWorkItem(_ => Answer(context));
			}
		}

		private void Answer(HttpListenerContext context)
		{
			try
			{
				if (context.Request.HttpMethod == "GET") { ServeFile(context); return; }
				string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
				byte[] reply = Encoding.UTF8.GetBytes(HandleForm(body).ToJsonString());
				context.Response.ContentType = "application/json";
				context.Response.OutputStream.Write(reply, 0, reply.Length);
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine(ex);
				context.Response.StatusCode = 500;
			}
			finally
			{
				context.Response.Close();
			}
		}

		private void ServeFile(HttpListenerContext context)
		{
			string relative = Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/');
			string path = contentFolder == null ? null : Path.GetFullPath(Path.Combine(contentFolder, relative));
			if (path == null || !path.StartsWith(Path.GetFullPath(contentFolder)) || !File.Exists(path))
			{
				context.Response.StatusCode = 404;
				return;
			}
			byte[] data = File.ReadAllBytes(path);
			context.Response.ContentLength64 = data.Length;
			context.Response.OutputStream.Write(data, 0, data.Length);
		}

		private JsonObject HandleForm(string body)
		{
			Dictionary<string, string> form = body.Split('&', StringSplitOptions.RemoveEmptyEntries)
				.Select(pair => pair.Split('=', 2))
				.ToDictionary(pair => Uri.UnescapeDataString(pair[0]), pair => pair.Length > 1 ? Uri.UnescapeDataString(pair[1].Replace('+', ' ')) : "");
			string ralteroText;
			if (!form.TryGetValue("raltero_request", out ralteroText)) { return Error("missingRequest", 400); }
			JsonObject request = JsonNode.Parse(ralteroText).AsObject();
			string method = (string)request["method"];
			string sessionId = request["session_id"] == null ? null : (string)request["session_id"];
			JsonObject parameters = request["params"] as JsonObject ?? new JsonObject();

			string gameText;
			string signedText = (form.TryGetValue("game_request", out gameText) ? "game_request=" + gameText + "&" : "") + "raltero_request=" + ralteroText + "&";
			string strToSign = secretKey + (sessionId ?? "") + request["timestamp"].ToJsonString();
			string key = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(signedText + strToSign))).ToLowerInvariant();
			string expected = Convert.ToHexString(HMACSHA256.HashData(Encoding.UTF8.GetBytes(key), Encoding.UTF8.GetBytes(strToSign))).ToLowerInvariant();
			string signature;
			if (!form.TryGetValue("signature", out signature) || signature != expected) { return Error("invalidSignature", 401); }

			lock (sync)
			{
				Account account = null;
				if (sessionId != null && !sessions.TryGetValue(sessionId, out account)) { return Error("invalidSession", 403); }
				JsonObject reply = Handle(method, request, parameters, account);
				string line = string.Format("{0} {1}", method, Describe(method, parameters));
				Received.Enqueue(line);
				Console.WriteLine(line);
				return reply;
			}
		}

		private static string Describe(string method, JsonObject parameters)
		{
			if (method == "reportAnalyticEvent")
			{
				return string.Format("{0}/{1}/{2}", parameters["class"], parameters["type"], parameters["verb"]);
			}
			return string.Join(" ", parameters.Where(p => p.Key != "password" && p.Key != "old_password")
				.Select(p => p.Key + "=" + (p.Value == null ? "" : p.Value.ToJsonString())));
		}

		private JsonObject Handle(string method, JsonObject request, JsonObject parameters, Account account)
		{
			switch (method)
			{
				case "accountRegister":
					return Register(request, parameters);
				case "accountUpgradeWithRegister":
					return UpgradeWithRegister(parameters, account);
				case "accountUpgradeWithLogin":
					return UpgradeWithLogin(parameters, account);
				case "accountUpgradeWithProvider":
					return UpgradeWithProvider(parameters, account);
				case "purchaseTokens":
					return PurchaseTokens(parameters, account);
				case "syncCloudData":
					return SyncCloudData(parameters, account);
				case "RestPassThrough":
					return RestPassThrough(parameters, account);
				case "notifyDownload":
				case "notifyFirstLaunch":
				case "notifyResume":
				case "notifyRegister":
				case "notifyPurchase":
				case "notifyEvent":
				case "notifyError":
				case "reportAnalyticEvent":
					return Result(new JsonObject { ["ack"] = true });
				default:
					return Error("unknownMethod", 404);
			}
		}

		private JsonObject Register(JsonObject request, JsonObject parameters)
		{
			string context = (string)request["context"] ?? "";
			bool guest = context.Split(',').Any(c => c.Trim().Equals("Guest", StringComparison.OrdinalIgnoreCase));
			string username = Text(parameters, "username") ?? (guest ? "guest" + Interlocked.Increment(ref guestCount) : null);
			if (string.IsNullOrEmpty(username)) { return Error("missingUsername", 400); }
			if (accounts.ContainsKey(username)) { return Error("usernameTaken", 409); }
			var account = new Account
			{
				Username = username,
				Email = Text(parameters, "email"),
				Password = Decrypt(Text(parameters, "password")),
				Context = guest ? "guest" : "raltero",
				Balance = StartingBalance
			};
			accounts[username] = account;
			return SessionReply(account);
		}

		private JsonObject UpgradeWithRegister(JsonObject parameters, Account guest)
		{
			if (guest == null || guest.Context != "guest") { return Error("notGuest", 400); }
			if (guest.Password != null && guest.Password != Decrypt(Text(parameters, "old_password"))) { return Error("invalidPassword", 401); }
			string username = Text(parameters, "username");
			if (string.IsNullOrEmpty(username)) { return Error("missingUsername", 400); }
			if (accounts.ContainsKey(username)) { return Error("usernameTaken", 409); }
			accounts.Remove(guest.Username);
			guest.Username = username;
			guest.Email = Text(parameters, "email");
			guest.Password = Decrypt(Text(parameters, "password"));
			guest.Context = "raltero";
			accounts[username] = guest;
			return SessionReply(guest);
		}

		private JsonObject UpgradeWithLogin(JsonObject parameters, Account guest)
		{
			if (guest == null) { return Error("invalidSession", 403); }
			Account account;
			if (!accounts.TryGetValue(Text(parameters, "username") ?? "", out account) || account.Password != Decrypt(Text(parameters, "password")))
			{
				return Error("invalidLogin", 401);
			}
			if (guest != account && guest.Context == "guest")
			{
				account.Balance += guest.Balance;
				accounts.Remove(guest.Username);
			}
			return SessionReply(account);
		}

		private JsonObject UpgradeWithProvider(JsonObject parameters, Account guest)
		{
			if (guest == null || guest.Context != "guest") { return Error("notGuest", 400); }
			string providerId = Text(parameters, "provider_user_id");
			if (string.IsNullOrEmpty(providerId)) { return Error("socialLinkNotFound", 404); }
			accounts.Remove(guest.Username);
			guest.Username = Text(parameters, "provider") + ":" + providerId;
			guest.Context = "raltero";
			accounts[guest.Username] = guest;
			return SessionReply(guest);
		}

		private JsonObject PurchaseTokens(JsonObject parameters, Account account)
		{
			if (account == null) { return Error("invalidSession", 403); }
			string productId = Text(parameters, "product_id");
			string receipt = Text(parameters, "receipt");
			long tokens;
			if (productId == null || !Products.TryGetValue(productId, out tokens)) { return Error("unknownProduct", 404); }
			if (string.IsNullOrEmpty(receipt)) { return Error("invalidReceipt", 402); }
			bool duplicate = !receipts.Add(receipt);
			if (!duplicate) { account.Balance += tokens; }
			return Result(new JsonObject
			{
				["balance"] = account.Balance,
				["product_ids"] = new JsonArray(productId),
				["duplicate"] = duplicate
			});
		}

		private JsonObject SyncCloudData(JsonObject parameters, Account account)
		{
			if (account == null) { return Error("invalidSession", 403); }
			string key = Text(parameters, "key");
			if ((string)parameters["action"] == "Save")
			{
				account.CloudData[key] = Text(parameters, "payload");
			}
			string payload;
			account.CloudData.TryGetValue(key, out payload);
			return Result(new JsonObject { ["responsepayload"] = payload });
		}

		private static JsonObject RestPassThrough(JsonObject parameters, Account account)
		{
			string url = Text(parameters, "restmethodurl") ?? "";
			if (url.StartsWith("/missing")) { return Error("restNotFound", 404); }
			return Result(new JsonObject
			{
				["restresponse"] = new JsonObject
				{
					["action"] = Text(parameters, "action"),
					["url"] = url,
					["user"] = account == null ? null : account.Username,
					["body"] = parameters["postparams"] == null ? null : parameters["postparams"].DeepClone()
				}
			});
		}

		private JsonObject SessionReply(Account account)
		{
			string sessionId = Guid.NewGuid().ToString("N");
			sessions[sessionId] = account;
			return Result(new JsonObject
			{
				["user"] = new JsonObject
				{
					["username"] = account.Username,
					["email"] = account.Email,
					["token_balance"] = account.Balance
				},
				["session"] = new JsonObject { ["id"] = sessionId },
				["userContext"] = account.Context
			});
		}

		private string Decrypt(string encrypted)
		{
			if (encrypted == null) { return null; }
			return Encoding.UTF8.GetString(privateKey.Decrypt(Convert.FromBase64String(encrypted), RSAEncryptionPadding.OaepSHA1));
		}

		private static string Text(JsonObject parameters, string key)
		{
			JsonNode node = parameters[key];
			if (node == null) { return null; }
			return node.GetValueKind() == JsonValueKind.String ? (string)node : node.ToJsonString();
		}

		private static JsonObject Result(JsonObject result)
		{
			return new JsonObject { ["result"] = result };
		}

		private static JsonObject Error(string error, int errorCode)
		{
			return new JsonObject { ["error"] = error, ["errorCode"] = errorCode };
		}

		private class Account
		{
			public string Username;
			public string Email;
			public string Password;
			public string Context;
			public long Balance;
			public readonly Dictionary<string, string> CloudData = new Dictionary<string, string>();
		}
	}
}
