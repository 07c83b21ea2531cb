using Raltero.Utils;
using Raltero.Api;

namespace Raltero.Network
{
	/// <summary>
	/// Upgrade register user request handler.
	/// </summary>
	internal class UpgradeRegisterUserRequestHandler : RegisterUserRequestHandler
	{
		/// <summary>
		/// The raltero upgrade with register method.
		/// </summary>
		private const string RalteroUpgradeWithRegisterMethod = "accountUpgradeWithRegister";

		/// <summary>
		/// The old password key.
		/// </summary>
		private const string OldPasswordKey = "old_password";
		
		/// <summary>
		/// Initializes a new instance of the <see cref="Raltero.Network.UpgradeRegisterUserRequestHandler"/> class.
		/// </summary>
		/// <param name="userSession">User session.</param>
		/// <param name="username">Username.</param>
		/// <param name="password">Password.</param>
		/// <param name="oldPassword">Old password.</param>
		/// <param name="email">Email.</param>
		/// <param name="externalUserData">External user data.</param>
		/// <param name="clientHandler">Client handler.</param>
		public UpgradeRegisterUserRequestHandler (IUserSession userSession, 
		                                    string username, 
		                                    string password,
		                                    string oldPassword,
		                                    string email,
		                                    IExternalUserData externalUserData,
		                                    AsyncResultHandler clientHandler)
			:base(userSession, RalteroUpgradeWithRegisterMethod, username, password, email, 
			      ProxyContextType.RALTERO | ProxyContextType.Gartania,  externalUserData, clientHandler)
		{
			// The old password is encrypted before it is added, so it is never sent as plain text
			// by this handler.
			AddParameter(OldPasswordKey, CryptoUtility.EncryptWithCertificate(oldPassword));
		}

		/// <summary>
		/// Gets the audit description.
		/// </summary>
		/// <value>The audit description.</value>
		public override string AuditDescription
		{
			get
			{
				// Only the username is put in the audit text; passwords and email stay out of it.
				return string.Format ("Upgrade user with RALTERO Registration: user={0}",Username);
			}
		}
	
	}
}
