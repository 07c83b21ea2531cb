// Stand-in for the Unity engine: game objects, transforms and behaviours with their messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal static readonly List<GameObject> Scene = new List<GameObject>();

		private readonly List<Component> components = new List<Component>();
		private bool isActive = true;
		private readonly bool isPrefab;

		public GameObject(string name, params Type[] components) : this(name, false)
		{
			foreach (Type type in components)
			{
				AddComponent(type);
			}
		}

		public GameObject() : this("New Game Object")
		{
		}

		private GameObject(string name, bool isPrefab)
		{
			this.name = name;
			this.isPrefab = isPrefab;
			transform = new Transform();
			transform.gameObject = this;
			components.Add(transform);
			if (!isPrefab)
			{
				lock (Scene) { Scene.Add(this); }
			}
		}

		internal static GameObject CreatePrefab(string name)
		{
			return new GameObject(name, true);
		}

		internal IEnumerable<Component> Components { get { return components.ToArray(); } }

		public Transform transform { get; private set; }

		public bool activeSelf { get { return isActive; } }

		public bool activeInHierarchy
		{
			get
			{
				return !isPrefab && !IsDestroyed && isActive &&
					(transform.parent == null || transform.parent.gameObject.activeInHierarchy);
			}
		}

		public void SetActive(bool value)
		{
			bool wasActive = activeInHierarchy;
			isActive = value;
			// Deactivation sends OnDisable, but turning an object back on sends nothing here,
			// unlike Unity, which sends OnEnable.
			if (wasActive && !activeInHierarchy) { SendDisable(); }
		}

		public static GameObject Find(string name)
		{
			lock (Scene) { return Scene.FirstOrDefault(o => o.name == name && o.activeInHierarchy); }
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			Component component = (Component)Activator.CreateInstance(componentType);
			component.gameObject = this;
			component.name = name;
			components.Add(component);
			// Only Awake is sent here; Unity also sends OnEnable right after Awake when the object
			// is active, which this stub never does.
			Engine.SendMessage(component, "Awake");
			return component;
		}

		public T GetComponent<T>() where T : class
		{
			return components.OfType<T>().FirstOrDefault();
		}

		public Component GetComponent(Type type)
		{
			return components.FirstOrDefault(c => type.IsInstanceOfType(c));
		}

		/// <summary>
		/// Finds a component by the name of its type.
		/// </summary>
		public Component GetComponent(string type)
		{
			return components.FirstOrDefault(c => c.GetType().Name == type);
		}

		public Component[] GetComponents(Type type)
		{
			return components.Where(c => type.IsInstanceOfType(c)).ToArray();
		}

		/// <summary>
		/// Calls the named method on the behaviours of this object and of all its children.
		/// </summary>
		public void BroadcastMessage(string methodName)
		{
			SendMessageToComponents(methodName, null);
			foreach (Transform child in transform.Children)
			{
				child.gameObject.BroadcastMessage(methodName);
			}
		}

		internal void SendMessageToComponents(string methodName, object value)
		{
			foreach (Component component in Components)
			{
				Engine.SendMessage(component, methodName, value);
			}
		}

		internal void RemoveComponent(Component component)
		{
			components.Remove(component);
			component.IsDestroyed = true;
		}

		internal void DestroyObject()
		{
			if (IsDestroyed) { return; }
			bool wasActive = activeInHierarchy;
			IsDestroyed = true;
			// OnDisable reaches an active object, but OnDestroy is never sent, unlike Unity, which
			// also calls it on destroyed behaviours of objects that had been active.
			if (wasActive) { SendDisable(); }
			foreach (Transform child in transform.Children)
			{
				child.gameObject.DestroyObject();
			}
			foreach (Component component in Components)
			{
				component.IsDestroyed = true;
			}
			lock (Scene) { Scene.Remove(this); }
		}

		private void SendDisable()
		{
			foreach (Component component in Components)
			{
				if (component is MonoBehaviour) { ((MonoBehaviour)component).StopAllCoroutines(); }
				Engine.SendMessage(component, "OnDisable");
			}
			foreach (Transform child in transform.Children)
			{
				if (child.gameObject.activeSelf) { child.gameObject.SendDisable(); }
			}
		}
	}

	public sealed class Transform : Component
	{
		private Transform parentTransform;
		private readonly List<Transform> children = new List<Transform>();

		public Transform()
		{
			localScale = Vector3.one;
		}

		public Transform parent
		{
			get { return parentTransform; }
			set
			{
				if (parentTransform != null) { parentTransform.children.Remove(this); }
				parentTransform = value;
				if (parentTransform != null) { parentTransform.children.Add(this); }
			}
		}

		internal IEnumerable<Transform> Children { get { return children.ToArray(); } }

		public Vector3 localPosition { get; set; }

		public Vector3 localScale { get; set; }

		/// <summary>
		/// Finds a direct child by name, or null.
		/// </summary>
		public Transform FindChild(string name)
		{
			return children.FirstOrDefault(c => c.gameObject.name == name);
		}
	}

	public class MonoBehaviour : Behaviour
	{
		private readonly List<Coroutine> coroutines = new List<Coroutine>();

		internal bool Started { get; set; }

		/// <summary>
		/// Runs the routine at once up to its first yield; the engine steps it on later frames.
		/// </summary>
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return StartCoroutine(routine, null);
		}

		/// <summary>
		/// Starts the method of this behaviour with that name, which returns an IEnumerator.
		/// </summary>
		public Coroutine StartCoroutine(string methodName)
		{
			MethodInfo method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			return StartCoroutine((IEnumerator)method.Invoke(this, null), methodName);
		}

		public void StopCoroutine(string methodName)
		{
			lock (coroutines) { coroutines.RemoveAll(c => c.MethodName == methodName); }
		}

		public void StopAllCoroutines()
		{
			lock (coroutines) { coroutines.Clear(); }
		}

		private Coroutine StartCoroutine(IEnumerator routine, string methodName)
		{
			Coroutine coroutine = new Coroutine(routine, methodName);
			if (coroutine.Step(0))
			{
				lock (coroutines) { coroutines.Add(coroutine); }
			}
			return coroutine;
		}

		internal void StepCoroutines(double deltaTime)
		{
			Coroutine[] running;
			lock (coroutines) { running = coroutines.ToArray(); }
			foreach (Coroutine coroutine in running)
			{
				if (!coroutine.Step(deltaTime))
				{
					lock (coroutines) { coroutines.Remove(coroutine); }
				}
			}
		}
	}

	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		public WaitForSeconds(float seconds)
		{
			Seconds = seconds;
		}

		internal float Seconds { get; private set; }
	}

	public sealed class Coroutine : YieldInstruction
	{
		private readonly IEnumerator routine;
		private double waitLeft;
		private bool started;

		internal Coroutine(IEnumerator routine, string methodName)
		{
			this.routine = routine;
			MethodName = methodName;
		}

		internal string MethodName { get; private set; }

		/// <summary>
		/// Counts the time down on a WaitForSeconds, then moves the routine on; false once it ends.
		/// </summary>
		internal bool Step(double deltaTime)
		{
			if (started)
			{
				waitLeft -= deltaTime;
				if (waitLeft > 1e-6) { return true; }
			}
			started = true;
			if (!routine.MoveNext()) { return false; }
			WaitForSeconds wait = routine.Current as WaitForSeconds;
			// Any yield but WaitForSeconds resumes on the next frame, so yielding a Coroutine does
			// not wait for it to end, as it does in Unity.
			waitLeft = wait != null ? wait.Seconds : 0;
			return true;
		}
	}
}
