// Stand-in for the Unity engine (UnityEngine.dll): only the members the SDK calls, plus Engine,
// the host's frame loop. Nothing here renders; objects live in a plain list.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		public string name { get; set; }

		internal bool IsDestroyed { get; set; }

		/// <summary>
		/// True while the object exists and has not been destroyed.
		/// </summary>
		public static implicit operator bool(Object obj)
		{
			return !ReferenceEquals(obj, null) && !obj.IsDestroyed;
		}

		/// <summary>
		/// Copies a game object (or a component's game object) with new components of the same
		/// types; the copy is live in the scene and named like Unity's, "name(Clone)".
		/// </summary>
		public static Object Instantiate(Object original)
		{
			Component component = original as Component;
			GameObject source = component != null ? component.gameObject : original as GameObject;
			if (source == null) { return original; }
			GameObject copy = new GameObject(source.name + "(Clone)");
			foreach (Component part in source.Components)
			{
				if (!(part is Transform)) { copy.AddComponent(part.GetType()); }
			}
			copy.transform.localPosition = source.transform.localPosition;
			copy.transform.localScale = source.transform.localScale;
			return component != null ? copy.GetComponent(component.GetType()) : (Object)copy;
		}

		public static void Destroy(Object obj)
		{
			GameObject gameObject = obj as GameObject;
			if (gameObject != null) { gameObject.DestroyObject(); }
			else if (obj is Component) { ((Component)obj).gameObject.RemoveComponent((Component)obj); }
			else if (obj != null) { obj.IsDestroyed = true; }
		}

		public static void DontDestroyOnLoad(Object target)
		{
			// There are no scene loads in the stand-in, so every object persists.
		}

		public override string ToString()
		{
			return name;
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }

		public Transform transform { get { return gameObject.transform; } }

		public T GetComponent<T>() where T : class
		{
			return gameObject.GetComponent<T>();
		}

		/// <summary>
		/// Calls the named method on every behaviour of this game object, with the value when the
		/// method takes one argument.
		/// </summary>
		public void SendMessage(string methodName, object value)
		{
			gameObject.SendMessageToComponents(methodName, value);
		}
	}

	public class Behaviour : Component
	{
		public Behaviour()
		{
			enabled = true;
		}

		public bool enabled { get; set; }
	}

	public struct Vector3
	{
		public float x;
		public float y;
		public float z;

		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 one { get { return new Vector3(1, 1, 1); } }

		public override string ToString()
		{
			return string.Format("({0}, {1}, {2})", x, y, z);
		}
	}

	public class Camera : Behaviour
	{
	}

	public class BoxCollider : Component
	{
		public Vector3 center { get; set; }

		public Vector3 size { get; set; }
	}

	public class Texture2D : Object
	{
	}

	public class AssetBundle : Object
	{
		public bool IsUnloaded { get; private set; }

		public void Unload(bool unloadAllLoadedObjects)
		{
			IsUnloaded = true;
		}
	}

	public static class Resources
	{
		/// <summary>
		/// No assets ship with the stand-in: every path gives a blank placeholder prefab named
		/// after the path's last part.
		/// </summary>
		public static Object Load(string path)
		{
			return GameObject.CreatePrefab(path.Substring(path.LastIndexOf('/') + 1));
		}

		public static void UnloadUnusedAssets()
		{
		}
	}

	public static class Application
	{
		public static string dataPath { get; set; } = AppContext.BaseDirectory;

		public static string persistentDataPath { get; set; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "UnityPersistentData");

		public static string streamingAssetsPath { get; set; } = System.IO.Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
	}

	public static class AudioListener
	{
		public static float volume { get; set; } = 1f;

		public static bool pause { get; set; }
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}

		public static void LogWarning(object message)
		{
			Console.WriteLine("Warning: " + message);
		}

		public static void LogError(object message)
		{
			Console.Error.WriteLine("Error: " + message);
		}
	}

	public enum KeyCode
	{
		None = 0,
		Escape = 27
	}

	public static class Input
	{
		internal static readonly HashSet<KeyCode> KeysDown = new HashSet<KeyCode>();

		/// <summary>
		/// True during the frame in which the host pressed the key (see Engine.PressKey).
		/// </summary>
		public static bool GetKeyDown(KeyCode key)
		{
			return KeysDown.Contains(key);
		}
	}
}
