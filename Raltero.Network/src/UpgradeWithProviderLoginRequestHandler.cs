using Raltero.Api;
using Raltero.Utils;

namespace Raltero.Network
{
	/// <summary>
	/// Provider upgrade request handler.
	/// </summary>
	internal class UpgradeWithProviderLoginRequestHandler : AccountLoginExternalRequestHandler
	{
		/// <summary>
		/// The raltero user provider upgrade method.
		/// </summary>
		private const string RalteroProviderUpgradeUserMethod = "accountUpgradeWithProvider";
 
 		/// <summary>
		/// The provider key.
		/// </summary>
		private const string ProviderKey = "provider";

		/// <summary>
		/// Initializes a new instance of the <see cref="Raltero.Network.UpgradeWithProviderLoginRequestHandler"/> class.
		/// </summary>
		/// <param name="userSession">User session.</param>
		/// <param name="provider">Provider.</param>
		/// <param name="externalUserData">External user data.</param>
		/// <param name="clientHandler">Client handler.</param>
		public UpgradeWithProviderLoginRequestHandler(IUserSession userSession, 
			string provider, 
			IExternalUserData externalUserData,
			AsyncResultHandler clientHandler)
			: base (userSession, RalteroProviderUpgradeUserMethod, 
			        externalUserData, ProxyContextType.RALTERO | ProxyContextType.Gartania, clientHandler)
		{	
			// The provider name travels as a request parameter and is read back from there for the
			// audit text.
			AddParameter(ProviderKey, provider);
		}

		#region Accessors

		/// <summary>
		/// Gets the provider.
		/// </summary>
		/// <value>The provider.</value>
		private string Provider
		{
			// Returns null when the parameter was never set.
			get { return GetParameter<string>(ProviderKey, null); }
		}

		#endregion
 
		/// <summary>
		/// Gets the audit description.
		/// </summary>
		/// <value>The audit description.</value>
		public override string AuditDescription
		{
			get
			{
				// Only the provider name appears in the audit text, not the external user data.
				return string.Format ("Upgrade With Provider={0}", Provider);
			}
		}
	}
}
