using System;

namespace Raltero.Utils.Services
{
	/// <summary>
	/// Event notification for a service notification.
	/// </summary>
	public class ServiceChangeEventArgs : EventArgs
	{
		/// <summary>
		/// The type of service type the <see cref="Service"/> was registered as.
		/// </summary>
		public Type ServiceType { get; private set; }

		/// <summary>
		/// The service.
		/// </summary>
		public object Service { get; private set; }

		/// <summary>
		/// Initializes the service notification args.
		/// </summary>
		/// <param name="serviceType">The type the service was reigstered as.</param>
		/// <param name="service">The implementation of the service.</param>
		public ServiceChangeEventArgs( Type serviceType, object service )
		{
			this.ServiceType = serviceType;
			this.Service = service;
		}

		/// <summary>
		/// Gets the service registered in this event as the type-casted type specified.
		/// </summary>
		/// <typeparam name="TServiceType">The type of the service to return.</typeparam>
		/// <returns>The service casted to the appropriate service type.</returns>
		public TServiceType GetService<TServiceType>() where TServiceType : class
		{
			// Returns null instead of throwing when the service is not a TServiceType.
			return this.Service as TServiceType;
		}
	}
}
