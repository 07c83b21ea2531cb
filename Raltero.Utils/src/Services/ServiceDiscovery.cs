using System;
using System.Collections.Generic;
using Raltero.Utils.Events;

namespace Raltero.Utils.Services
{
	/// <summary>
	/// Service discovery class.
	/// 
	/// This class is save to call from multiple threads unless one thread is adding and removing services.
	/// This class should be prepopulated with services when reading is occurring across threads.
	/// </summary>
	public sealed class ServiceDiscovery : IServiceDependency, IServiceDiscovery, IServiceProvider
	{
		/// <summary>
		/// List of all known classes.
		/// </summary>
		Dictionary<Type, object> services;

		/// <summary>
		/// The dependency tracker for this service discovery.
		/// </summary>
		ServiceDependencyTracker dependencyTracker;

		/// <summary>
		/// Gets the dependency tracker for this instance of service discovery.
		/// </summary>
		IServiceDependency DependencyTracker
		{
			get
			{
				if ( this.dependencyTracker == null )
				{
					// The tracker subscribes to this object's events in its constructor, so
					// dependencies are notified only after first use of dependency tracking.
					this.dependencyTracker = new ServiceDependencyTracker( this );
				}

				return this.dependencyTracker;
			}
		}

		/// <summary>
		/// The event handler for service addition.
		/// </summary>
		private EventHandler<ServiceChangeEventArgs> serviceAddedListeners;

		/// <summary>
		/// The event handler for service removal.
		/// </summary>
		private EventHandler<ServiceChangeEventArgs> serviceRemovedListeners;

		/// <summary>
		/// Raised when a service is registered.
		/// </summary>
		public event EventHandler<ServiceChangeEventArgs> ServiceAdded
		{
			add { serviceAddedListeners += value; }
			remove { serviceAddedListeners -= value; }
		}

		/// <summary>
		/// Raised when a service is removed.
		/// </summary>
		public event EventHandler<ServiceChangeEventArgs> ServiceRemoved
		{
			add { serviceRemovedListeners += value; }
			remove { serviceRemovedListeners -= value; }
		}

		/// <summary>
		/// Creates a new instance of service discovery.
		/// </summary>
		public ServiceDiscovery()
		{
			services = new Dictionary<Type, object>();
		}

		/// <summary>
		/// Removes a service by type.
		/// </summary>
		/// <param name="serviceType">The type of service to remove.</param>
		void RemoveService( Type serviceType )
		{
			// The caller must confirm the key exists, because the indexer throws
			// KeyNotFoundException otherwise.
			var service = services[serviceType];
			var extendableService = service as IServiceExtender;
			// The service is unregistered before OnStop, so it stays removed even if OnStop
			// throws.
			services.Remove( serviceType );

			try
			{
				if ( extendableService != null )
				{
					extendableService.OnStop( this );
				}
			}
			finally
			{
				// The removed event fires even when OnStop throws; that exception then continues
				// to the caller after the event.
				if ( serviceRemovedListeners != null )
				{
					EventHelpers.FireEvent( serviceRemovedListeners, this, new ServiceChangeEventArgs( serviceType, service ) );
				}
			}
		}

		/// <summary>
		/// Adds a service to the service discoverer.
		/// </summary>
		/// <param name="serviceType">The type to register the service object as.</param>
		/// <param name="service">The object to register.</param>
		public void Add( Type serviceType, object service )
		{
			Validation.CheckNotNull( serviceType, "serviceType" );
			Validation.CheckNotNull( service, "service" );

			// This enforces the type contract, so GetService casts of the stored object succeed.
			if ( !serviceType.IsAssignableFrom( service.GetType() ) )
			{
				throw new ArgumentException( "Expecting service to implement " + serviceType.FullName, "service" );
			}

			// Re-adding a type first stops the old instance and raises its removed event.
			if ( services.ContainsKey( serviceType ) )
				RemoveService( serviceType );

			// Try to start the service.
			var serviceAsExtendable = service as IServiceExtender;

			if ( serviceAsExtendable != null )
			{
				// If OnStart throws, the service is not registered and no added event fires. Any
				// previous instance is already gone.
				serviceAsExtendable.OnStart( this );
			}

			// The service is stored before the added event fires, so handlers can look it up.
			services[serviceType] = service;

			if ( serviceAddedListeners != null )
			{
				EventHelpers.FireEvent( serviceAddedListeners, this, new ServiceChangeEventArgs( serviceType, service ) );
			}
		}

		/// <summary>
		/// Registers a service and returns the instance passed in.
		/// </summary>
		/// <typeparam name="T">The type to register the service as.</typeparam>
		/// <param name="service">The service to register.</param>
		/// <returns>The instance that was added.</returns>
		public T Add<T>( T service ) where T : class
		{
			Validation.CheckNotNull( service, "service" );

			// The key is the static type T, not the runtime type, so Add<object>(x) registers x
			// under object.
			var t = typeof( T );
			if ( services.ContainsKey( t ) )
				RemoveService( t );

			// Try to start the service.
			var serviceAsExtendable = service as IServiceExtender;

			if ( serviceAsExtendable != null )
			{
				serviceAsExtendable.OnStart( this );
			}

			services[t] = service;

			if ( serviceAddedListeners != null )
			{
				EventHelpers.FireEvent( serviceAddedListeners, this, new ServiceChangeEventArgs( t, service ) );
			}

			return service;
		}

		/// <summary>
		/// Removes a service if it is registered.
		/// </summary>
		/// <param name="serviceType">The type to remove from the collection.</param>
		public void Remove( Type serviceType )
		{
			Validation.CheckNotNull( serviceType, "serviceType" );

			if ( services.ContainsKey( serviceType ) )
				RemoveService( serviceType );
		}

		/// <summary>
		/// Removes a service if it is registered.
		/// </summary>
		public void RemoveService<T>()
		{
			this.Remove( typeof(T) );
		}

		/// <summary>
		/// Gets the service for the specified type.
		/// </summary>
		/// <param name="serviceType">The type of the service to lookup.</param>
		/// <returns>The service if it is registered. Null otherwsie.</returns>
		public object GetService( Type serviceType )
		{
			Validation.CheckNotNull( serviceType, "serviceType" );

			object service;
			// A missing key leaves service null, which becomes the null result.
			services.TryGetValue( serviceType, out service );

			return service;
		}

		/// <summary>
		/// Gets the service of the specified type or null.
		/// </summary>
		/// <param name="serviceType">The type of service the caller wants.</param>
		/// <returns>The service object or null.</returns>
		public object this[Type serviceType]
		{
			get { return this.GetService( serviceType ); }
		}

		/// <summary>
		/// Gets the service for the specified type, in a typed fashion.
		/// </summary>
		/// <typeparam name="TServiceType">The type of the service required.</typeparam>
		/// <returns>The service or null.</returns>
		public TServiceType GetService<TServiceType>() where TServiceType : class
		{
			return GetService( typeof( TServiceType ) ) as TServiceType;
		}

		/// <summary>
		/// Gets the required service or throws an exception.
		/// </summary>
		/// <typeparam name="TServiceType">The type of the service required.</typeparam>
		/// <returns>The service.</returns>
		/// <exception cref="ServiceNotAvailableException">If the service was not present.</exception>
		public TServiceType GetRequiredService<TServiceType>() where TServiceType : class
		{
			TServiceType service = GetService( typeof( TServiceType ) ) as TServiceType;

			if ( service == null )
			{
				// A registered object that cannot be cast to TServiceType is also reported as not
				// available.
				throw new ServiceNotAvailableException( typeof( TServiceType ) );
			}
			
			return service;
		}

		/// <summary>
		/// Predicate for whether a service is available.
		/// </summary>
		/// <param name="serviceType">The service to query.</param>
		public bool HasService( Type serviceType )
		{
			Validation.CheckNotNull( serviceType, "serviceType" );

			return services.ContainsKey( serviceType );
		}


		/// <summary>
		/// Gets an enumerable list of service types.
		/// </summary>
		public IEnumerable<Type> Services
		{
			// This is a live view of the keys, and adding or removing a service during enumeration
			// throws.
			get { return services.Keys; }
		}

		/// <summary>
		/// Adds a dependency callback when the specified service is available in this discovery.
		/// </summary>
		/// <typeparam name="T">The type of the service.</typeparam>
		/// <param name="callback">The callback to notify.</param>
		public void AddDependency<T>( ServiceDependencyDelegate<T> callback )
		{
			this.DependencyTracker.AddDependency( callback );
		}

		/// <summary>
		/// Removes a dependency callback from the dependency tracking.
		/// </summary>
		/// <typeparam name="T">The type of the service.</typeparam>
		/// <param name="callback">The callback to remove.</param>
		public void RemoveDependency<T>( ServiceDependencyDelegate<T> callback )
		{
			this.DependencyTracker.RemoveDependency( callback );
		}
	}
}
