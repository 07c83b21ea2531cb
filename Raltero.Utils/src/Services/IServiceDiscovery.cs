using System;
using System.Collections.Generic;

namespace Raltero.Utils.Services
{
	/// <summary>
	/// Called when a service of type T is registered (isAdded true) or removed.
	/// </summary>
	public delegate void ServiceDependencyDelegate<T>(T service, bool isAdded);

	public interface IServiceDependency
	{
		void AddDependency<T>(ServiceDependencyDelegate<T> callback);

		void RemoveDependency<T>(ServiceDependencyDelegate<T> callback);
	}

	/// <summary>
	/// A registry of services by type.
	/// </summary>
	public interface IServiceDiscovery : IServiceProvider
	{
		TServiceType GetService<TServiceType>() where TServiceType : class;

		TServiceType GetRequiredService<TServiceType>() where TServiceType : class;

		bool HasService(Type serviceType);

		object this[Type serviceType] { get; }

		IEnumerable<Type> Services { get; }

		event EventHandler<ServiceChangeEventArgs> ServiceAdded;

		event EventHandler<ServiceChangeEventArgs> ServiceRemoved;
	}

	/// <summary>
	/// A service that is started when it is registered and stopped when it is removed.
	/// </summary>
	public interface IServiceExtender
	{
		void OnStart(IServiceDiscovery serviceDiscovery);

		void OnStop(IServiceDiscovery serviceDiscovery);
	}

	public class ServiceNotAvailableException : Exception
	{
		public ServiceNotAvailableException(Type serviceType)
			: base(string.Format("Service {0} is not available", serviceType.FullName))
		{
			ServiceType = serviceType;
		}

		public Type ServiceType { get; private set; }
	}
}
