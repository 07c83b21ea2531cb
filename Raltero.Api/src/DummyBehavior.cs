/*
 * Creates a new GameObject that carries a DummyBehavior. OnDisable raises Expired once that object
 * is no longer active in the hierarchy.
 */
using System;
using UnityEngine;

namespace Raltero.Api {

	public class DummyBehavior : MonoBehaviour {

		private EventHandler<EventArgs> expiredListeners;
		
		public DummyBehavior()
		{
		}
		
		public static DummyBehavior CreateGameObject(string gameObjectName, EventHandler<EventArgs>expiredHandler)  
		{
			GameObject gameObject = new GameObject(gameObjectName, typeof(DummyBehavior));
			DummyBehavior behavior = gameObject.GetComponent<DummyBehavior>();
			behavior.Expired += expiredHandler;
			
			return behavior;
		}
		
		public static DummyBehavior CreateGameObject(string gameObjectName)
		{
			GameObject gameObject = new GameObject(gameObjectName, typeof(DummyBehavior));
			return gameObject.GetComponent<DummyBehavior>();
		}

		void OnDisable()
		{
			// Disabling only this component while its object stays active does not raise Expired.
			if (!gameObject.activeInHierarchy && expiredListeners != null)
			{
					expiredListeners(this, EventArgs.Empty);
			}
		}
		
		public event EventHandler<EventArgs> Expired
		{
			add 
			{
				expiredListeners += value;
			}
			remove 
			{
				expiredListeners -= value;
			}
		}

		public void Destroy()
		{
			// An object that is already inactive in the hierarchy is left in place, not destroyed.
			if (gameObject.activeInHierarchy) 
			{
				GameObject.Destroy(gameObject);
			}
		}
	}
}
