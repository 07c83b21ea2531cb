using System;
using System.Collections.Generic;

namespace Raltero.Utils.Services
{
	/// <summary>
	/// Keeps a list of references to delegates to notify when a service is registered or removed.
	/// </summary>
	public class ServiceDependencyTracker : IServiceDependency
	{

		/// <summary>
		/// Gets the service discovery service used to track changes.
		/// </summary>
		IServiceDiscovery ServiceDiscovery { get; set; }

		/// <summary>
		/// Mapping of services to callbacks.
		/// </summary>
		Dictionary<Type, IList<object>> dependencies;

		/// <summary>
		/// Gets the various service-to-callback dependency lists.
		/// </summary>
		Dictionary<Type, IList<object>> Dependencies
		{
			// The dictionary is created on first use, not when the tracker is built.
			get
			{
				if ( this.dependencies == null )
				{
					this.dependencies = new Dictionary<Type, IList<object>>();
				}

				return this.dependencies;
			}
		}

		/// <summary>
		/// Initializes the dependency track with the specific discovery method.
		/// </summary>
		/// <param name="serviceDiscovery">The service discovery service.</param>
		public ServiceDependencyTracker( IServiceDiscovery serviceDiscovery )
		{
			Validation.CheckNotNull( serviceDiscovery, "serviceDiscovery" );
			this.ServiceDiscovery = serviceDiscovery;
			// The tracker stays subscribed for the life of the discovery object, because it never
			// unsubscribes.
			serviceDiscovery.ServiceAdded += HandleServiceAdded;
			serviceDiscovery.ServiceRemoved += HandleServiceRemoved;
		}

		/// <summary>
		/// Called when a service is removed from the discovery.
		/// </summary>
		/// <param name="sender">Service discovery object. Always participating with this delegate.</param>
		/// <param name="e">Event args information.</param>
		private void HandleServiceRemoved( object sender, ServiceChangeEventArgs e )
		{
			// e.Service holds the removed instance, which has already been taken out of the
			// registry and stopped.
			NotifyDependencies( e.ServiceType, e.Service, false );
		}

		/// <summary>
		/// Called when a service is added to the discovery.
		/// </summary>
		/// <param name="sender">Service discovery object. Always participating this this delegate.</param>
		/// <param name="e">Event args information.</param>
		private void HandleServiceAdded( object sender, ServiceChangeEventArgs e )
		{
			NotifyDependencies( e.ServiceType, e.Service, true );
		}

		/// <summary>
		/// Notify all registered delegates that a service changed.
		/// </summary>
		/// <param name="serviceType">The type of service that changed.</param>
		/// <param name="service">The service that changed.</param>
		/// <param name="isAdded">Whether the service was added or removed.</param>
		private void NotifyDependencies( Type serviceType, object service, bool isAdded )
		{
			// Check for dependencies on this type.
			if ( this.Dependencies.ContainsKey( serviceType ) )
			{
				// Get the list of dependencies for the service type.
				var dependencyList = GetDependencyList( serviceType );

				// Notify each dependency, from a copy so that a callback may add or remove one.
				foreach ( Delegate dependency in new List<object>( dependencyList ) )
				{
					// Fire the dependency, use the object overload to reference the
					// specific service type uniquely.
					dependency.DynamicInvoke(service, isAdded );
				}
			}
		}

		/// <summary>
		/// Utility method for retrieving the dependency list and creating it if it did not exist.
		/// </summary>
		/// <param name="t">The type of service to retrieve.</param>
		/// <returns>The list to use for the type.</returns>
		private IList<object> GetDependencyList( Type t )
		{
			IList<object> dependencyList;

			if ( !this.Dependencies.TryGetValue( t, out dependencyList ) )
			{
				// Not there, create it.
				dependencyList = new List<object>();
				// A lookup creates an empty list even if nothing is added, so RemoveDependency
				// leaves one behind.
				this.Dependencies[t] = dependencyList;
			}

			return dependencyList;
		}

		/// <summary>
		/// Adds a dependency on instantiation of a service as well as its reference removal.
		/// </summary>
		/// <typeparam name="T">The type of the service.</typeparam>
		/// <param name="callback">The callback to notify.</param>
		public void AddDependency<T>( ServiceDependencyDelegate<T> callback )
		{
			var dependencyList = GetDependencyList( typeof( T ) );
			// The callback is stored before the current service is checked, so an add event raised
			// inside the callback still reaches it.
			dependencyList.Add( callback );

			// Check for the service. If it is already registered, invoke the callback immediately with
			// the service available.
			var service = ServiceDiscovery.GetService( typeof(T) );
			if ( service != null )
			{
				// The callback runs synchronously on the caller's thread before AddDependency
				// returns.
				callback( (T)service, true );
			}
		}

		/// <summary>
		/// Removes a dependency for the specified service.
		/// </summary>
		/// <typeparam name="T">The type of the service.</typeparam>
		/// <param name="callback">The callback to remove.</param>
		public void RemoveDependency<T>( ServiceDependencyDelegate<T> callback )
		{
			var dependencyList = GetDependencyList( typeof( T ) );

			// If the callback was never added, this does nothing, but the remove notification
			// below is still delivered.
			dependencyList.Remove( callback );

			// Check for the service. If it is registered, invoke the callback immediately with
			// the service being removed.
			var service = ServiceDiscovery.GetService( typeof( T ) );
			if ( service != null )
			{
				callback( (T)service, false );
			}
		}
	}
}
