using Raltero.Utils;
using Raltero.Api;
using System;
using System.Collections.Generic;

namespace Raltero.Network
{
	/// <summary>
	/// User session.
	/// </summary>
	public class UserSession : IUserSession
	{
		/// <summary>
		/// The response result key.
		/// </summary>
		private const string ResponseResultKey = "result";

		/// <summary>
		/// The response user context key.
		/// </summary>
		private const string ResponseUserContextKey = "userContext";
		/// <summary>
		/// The result user key.
		/// </summary>
		private const string ResultUserKey = "user"; 

		/// <summary>
		/// The result session key.
		/// </summary>
		private const string ResultSessionKey = "session";

		/// <summary>
		/// The result cohorts key.
		/// </summary>
		private const string ResultCohortsKey = "cohorts";

		/// <summary>
		/// The default user context.
		/// </summary>
		private const string DefaultUserContext = "raltero";

		/// <summary>
		/// The user key for session id.
		/// </summary>
		private const string SessionIdKey = "id";

		/// <summary>
		/// The known user key for username.
		/// </summary>
		private const string UsernameKey = "username";

		/// <summary>
		/// The user key for last login.
		/// </summary>
		private const string LastLoginKey = "last_login_date";

		/// <summary>
		/// The user key for first name.
		/// </summary>
		private const string FirstnameKey = "firstname";

		/// <summary>
		/// The user key for last name.
		/// </summary>
		private const string LastnameKey = "lastname";

		/// <summary>
		/// The user key for photo URL.
		/// </summary>
		private const string PhotoUrlKey = "photoURL";

		/// <summary>
		/// The thumbnail photo URL.
		/// </summary>
		private const string ThumbnailUrlKey = "thumbnailURL";

		/// <summary>
		/// The user key for email.
		/// </summary>
		private const string EmailKey = "email";

		/// <summary>
		/// The user key for offline play timeout.
		/// </summary>
		private const string OfflinePlayTimeoutKey = "offline_play_allowed";

		/// <summary>
		/// The user key for token sale URL.
		/// </summary>
		private const string TokenSaleUrlKey = "tokenSaleUrl";

		/// <summary>
		/// The user key for spinner eligible.
		/// </summary>
		private const string SpinnerEligibleKey = "spinner_eligible";

		/// <summary>
		/// The user key for spinner next.
		/// </summary>
		private const string SpinnerNextKey = "spinner_next";

		/// <summary>
		/// The user key for spinner data.
		/// </summary>
		private const string SpinnerDataKey = "spinner_data";

		/// <summary>
		/// The user key for token balance.
		/// </summary>
		private const string TokenBalanceKey = "token_balance";

		/// <summary>
		/// The user key for oodles balance.
		/// </summary>
		private const string OodlesBalanceKey = "oodles_balance";

		/// <summary>
		/// The user key for balance.
		/// </summary>
		private const string BalanceKey = "balance";

		/// <summary>
		/// The user key for user feedback URL.
		/// </summary>
		private const string UserFeedbackUrlKey = "user_feedback_url";

		/// <summary>
		/// The user key for show ads.
		/// </summary>
		private const string ShowAdsKey = "showAds";

		/// <summary>
		/// Initializes a new instance of the <see cref="Raltero.Network.UserSession"/> class.
		/// </summary>
		/// <param name="response">The dictionary response</param>
		public UserSession (Dictionary<string, object> response)
		{
			Validation.CheckNotNull(response, "response");

			CreateFromResponse(response);
		}

		/// <summary>
		/// Creates from response.
		/// </summary>
		/// <param name="response">Response.</param>
		private void CreateFromResponse (Dictionary<string, object> response)
		{
			var result = response[ResponseResultKey] as Dictionary<string, object>;
			if(result == null)
			{
				throw new ArgumentException("Expecting result information in response");
			}

			// User and session are both required; a missing key throws from the indexer before
			// these null checks run.
			var user = result[ResultUserKey] as Dictionary<string, object>;
			if(user == null)
			{
				throw new ArgumentException("Expecting user information in response");
			}

			var session = result[ResultSessionKey] as Dictionary<string, object>;
			if(session == null)
			{
				throw new ArgumentException("Expecting session information in response");
			}


			// Cohorts are optional and become an empty dictionary, so Cohorts is never null
			// afterward.
			Dictionary<string, object> cohorts = null;
			if(result.ContainsKey(ResultCohortsKey))
			{
				cohorts= result[ResultCohortsKey] as Dictionary<string, object>;
			}

			if(cohorts == null)
			{
				cohorts =  new Dictionary<string, object>();
			}

			User = user;
			Session = session;
			Cohorts = cohorts;

			if(result.ContainsKey(ResponseUserContextKey))
			{
				// A present but non-string context becomes null, which makes Enum.Parse below
				// throw ArgumentNullException.
				UserContext = result[ResponseUserContextKey] as string;
			}
			else
			{
				UserContext = DefaultUserContext;
			}
			// Parsing ignores case, so the lowercase default maps onto the enum; an unknown
			// context name throws ArgumentException.
			UserProxyContext = (ProxyContextType) Enum.Parse(typeof(ProxyContextType), UserContext, true);
		}

		#region Accessors

		#region IUserSession implementation
		public Dictionary<string, object> User { get; private set; }
		public Dictionary<string, object> Session { get; private set; }
		public Dictionary<string, object> Cohorts { get; private set; }
		public string UserContext { get; private set; }
		public ProxyContextType UserProxyContext { get; private set; }

		/// <summary>
		/// Gets the session identifier.
		/// </summary>
		/// <value>The session identifier.</value>
		public string SessionId
		{
			get
			{
				object sessionId = null;
				// Returns null when the session has no id or the id is not a string.
				if(Session.TryGetValue(SessionIdKey, out sessionId))
				{
					return sessionId as string;
				}
				return sessionId as string;
			}
		}

		/// <summary>
		/// Gets the username.
		/// </summary>
		/// <value>The username.</value>
		public string Username { get { return User[UsernameKey] as string; } }

		/// <summary>
		/// Gets the last login.
		/// </summary>
		/// <value>The last login.</value>
		public DateTime? LastLogin 
		{
			get
			{
				DateTime? lastLogin = null;
				// The value must be stored as a string; any other type makes the cast inside
				// GetUserValue throw.
				var dateString = GetUserValue(LastLoginKey,(string)null);
				if(dateString != null)
				{
					DateTime date;
					// Parsing uses the current culture, and an unparsable date yields null rather
					// than an exception.
					if(DateTime.TryParse(dateString, out date))
					{
						lastLogin = date;
					}
				}

				return lastLogin;
			}
		}

		/// <summary>
		/// Gets the firstname.
		/// </summary>
		/// <value>The firstname.</value>
		public string Firstname { get { return GetUserValue<string>(FirstnameKey,null); } } 

		/// <summary>
		/// Gets the lastname.
		/// </summary>
		/// <value>The lastname.</value>
		public string Lastname { get { return GetUserValue<string>(LastnameKey,null); } }

		/// <summary>
		/// Gets the photo URL.
		/// </summary>
		/// <value>The photo URL.</value>
		public string PhotoUrl { get { return GetUserValue<string>(PhotoUrlKey,null); } } 

		/// <summary>
		/// Gets the URL of the thumbnail photo.
		/// </summary>
		/// <value>The URL of the thumbnail photo.</value>
		public string ThumbnailUrl { get { return GetUserValue<string>(ThumbnailUrlKey,null); } } 

		/// <summary>
		/// Gets the email.
		/// </summary>
		/// <value>The email.</value>
		public string Email { get { return GetUserValue<string>(EmailKey,null); } }

		/// <summary>
		/// Gets the offline play timeout seconds.
		/// </summary>
		/// <value>The offline play timeout.</value>
		public long OfflinePlayTimeout 
		{
			get { return GetPropertyAsInt64(OfflinePlayTimeoutKey); }
		}

		/// <summary>
		/// Gets the token sale URL.
		/// </summary>
		/// <value>The token sale URL.</value>
		public string TokenSaleUrl { get { return GetUserValue<string>(TokenSaleUrlKey,null); } }

		/// <summary>
		/// Gets a value indicating whether this instance is spinner eligible.
		/// </summary>
		/// <value><c>true</c> if this instance is spinner eligible; otherwise, <c>false</c>.</value>
		public bool SpinnerEligible 
		{ 
			// Any non-zero number counts as eligible; a missing key reads as 0, meaning not
			// eligible.
			get { return GetPropertyAsInt64(SpinnerEligibleKey) != 0; } 
		}

		/// <summary>
		/// Gets the spinner next.
		/// </summary>
		/// <value>The spinner next.</value>
		public int SpinnerNext { get { return (int)GetPropertyAsInt64(SpinnerNextKey) ;} } 

		/// <summary>
		/// Gets the spinner data.
		/// </summary>
		/// <value>The spinner data.</value>
		public long[] SpinnerData
		{
			get
			{
				long[] spinnerData = null;

				var storedData = GetUserValue<object>(SpinnerDataKey, null);

				if(storedData != null)
				{
					// Server sends either a comma-separated string or a single number; both become
					// an array.
					if(storedData.GetType() == typeof(string))
					{
						var parts = (storedData as string).Split(',');
						if(parts != null && parts.Length >0)
						{
							spinnerData = new long[parts.Length];
							for (int i = 0; i < parts.Length; i++) 
							{
								// Int64.Parse throws FormatException on an empty or non-numeric
								// entry, for example from a trailing comma.
								spinnerData[i] = Int64.Parse(parts[i]);
							}
						}
					}
					else if(storedData.GetType() == typeof(Int64))
					{
						spinnerData = new long[1];
						spinnerData[0] = (Int64) storedData;
					}
				}

				return spinnerData;
			}
		} 

		/// <summary>
		/// Gets the token balance.
		/// </summary>
		/// <value>The token balance.</value>
		public long TokenBalance
		{
			get 
			{ 
				// token_balance takes priority; "balance" is the fallback, and 0 results when
				// neither is present.
				if(User.ContainsKey(TokenBalanceKey))
				{
					return GetPropertyAsInt64(TokenBalanceKey);
				}
				else
				{
					return GetPropertyAsInt64(BalanceKey); 
				}
			} 
		} 

		/// <summary>
		/// Gets a value indicating whether this instance should show ads.
		/// </summary>
		/// <value><c>true</c> if this instance should show ads; otherwise, <c>false</c>.</value>
		public bool ShowAds
		{
			// Missing key means no ads; otherwise any non-zero value enables them.
			get { return User.ContainsKey(ShowAdsKey) && GetPropertyAsInt64(ShowAdsKey) != 0; }
		}

		/// <summary>
		/// Gets the oodles balance.
		/// </summary>
		/// <value>The oodles balance.</value>
		public long OoodlesBalance { get { return GetPropertyAsInt64(OodlesBalanceKey); } }


		// UserData properties.
		
		/// <summary>
		/// Gets or sets the login provider.
		/// </summary>
		/// <value>The login provider.</value>
		public LoginProviderType LoginProvider
		{
			// Getter throws KeyNotFoundException until the provider has been set.
			get { return (LoginProviderType)UserData["provider"]; }
			set { UserData["provider"] = value; }
		}
		
		/// <summary>
		/// Gets or sets the last request time.
		/// </summary>
		/// <value>The last request time.</value>
		public DateTime LastRequestTime
		{
			// Getter throws KeyNotFoundException until a request time has been set.
			get { return (DateTime)UserData["lastRequest"]; }
			set { UserData["lastRequest"] = value; }
		}

		/// <summary>
		/// Gets or sets the login method.
		/// </summary>
		/// <value>The login method.</value>
		public string LoginMethod 
		{
			get 
			{
				object method=null;
				// Unlike the provider and request time, these getters return null when nothing is
				// stored.
				UserData.TryGetValue("method", out method);
				return method as string; 
			}
			set { UserData["method"] = value;  }
		}

		/// <summary>
		/// Gets or sets the external user data.
		/// </summary>
		/// <value>The external user data.</value>
		public IExternalUserData ExternalUserData
		{
			get 
			{
				object externalUserData = null;
				UserData.TryGetValue("externalUserData", out externalUserData);
				return externalUserData as IExternalUserData; 
			}
			set { UserData["externalUserData"] = value; }
		}		

		/// <summary>
		/// Gets or sets the login password.
		/// </summary>
		/// <value>The login password.</value>
		public string Password
		{
			get 
			{
				object pwd = null;
				UserData.TryGetValue("password", out pwd);
				return pwd as string;
			}
			set { UserData["password"] = value; }
		}

		/// <summary>
		/// Gets the User feedback URL.
		/// </summary>
		/// <value>The user feedback URL.</value>
		public string UserFeedbackUrl 
		{ 
			get { return GetUserValue<string>(UserFeedbackUrlKey,null); } 
		}
		#endregion

		#region private properties
		private Dictionary<string, object> userData;

		private Dictionary<string, object> UserData
		{
			get
			{
				// Double check locked instantiation
				if(userData == null)
				{
					// Locks on the instance itself, so any outside code that locks the same
					// session competes for this lock.
					lock(this)
					{
						if(userData == null)
						{
							userData = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);
						}
					}
				}

				return userData;
			}
		}

		#endregion
		#region tools
		/// <summary>
		/// Gets the user value.
		/// </summary>
		/// <returns>The user value.</returns>
		/// <param name="key">Key.</param>
		/// <param name="defaultValue">Default value.</param>
		/// <typeparam name="T">The 1st type parameter.</typeparam>
		private T GetUserValue<T>(string key, T defaultValue)
		{
			T property = defaultValue;
			if(User.ContainsKey(key))
			{
				// The direct cast requires the stored value to already be of type T; for example a
				// long read as string throws InvalidCastException.
				property = (T) User[key];
			}

			return property;
		}

		/// <summary>
		/// Gets the property as int 64.
		/// </summary>
		/// <returns>The property as int 64.</returns>
		/// <param name="key">Key.</param>
		/// <param name="defaultValue">Default value.</param>
		private Int64 GetPropertyAsInt64(string key, Int64 defaultValue)
		{
			var value = defaultValue;
			object intValue;
			if(User.TryGetValue(key, out intValue))
			{
				// A stored null reads as 0 instead of the default; numbers and numeric strings are
				// converted, other values throw.
				value = Convert.ToInt64(intValue ?? 0);
			}
			return value;
		}

		/// <summary>
		/// Gets the property as int 64.
		/// </summary>
		/// <returns>The property as int 64.</returns>
		/// <param name="key">Key.</param>
		private Int64 GetPropertyAsInt64(string key)
		{
			return GetPropertyAsInt64(key, 0);
		}
		#endregion
		#endregion
	}
}
