// Stand-in for the Unity engine's player loop: the host calls these to run frames and to send the
// application messages a device would.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		private static readonly ConcurrentQueue<Action> nextFrame = new ConcurrentQueue<Action>();

		/// <summary>
		/// Runs frames of deltaTime seconds each: Start once, the callbacks queued for the frame,
		/// then Update, then the coroutines of every behaviour on an active object.
		/// </summary>
		public static void RunFrames(int frames, float deltaTime)
		{
			for (int i = 0; i < frames; i++)
			{
				Step(deltaTime);
			}
		}

		public static void Step(float deltaTime)
		{
			foreach (MonoBehaviour behaviour in ActiveBehaviours())
			{
				if (!behaviour.Started)
				{
					behaviour.Started = true;
					SendMessage(behaviour, "Start");
				}
			}
			Action action;
			while (nextFrame.TryDequeue(out action))
			{
				action();
			}
			foreach (MonoBehaviour behaviour in ActiveBehaviours())
			{
				SendMessage(behaviour, "Update");
			}
			foreach (MonoBehaviour behaviour in ActiveBehaviours())
			{
				behaviour.StepCoroutines(deltaTime);
			}
			Input.KeysDown.Clear();
		}

		/// <summary>
		/// Runs the action during the next frame, as the engine raises its callbacks.
		/// </summary>
		internal static void OnNextFrame(Action action)
		{
			nextFrame.Enqueue(action);
		}

		/// <summary>
		/// The key reads as pressed during the next frame.
		/// </summary>
		public static void PressKey(KeyCode key)
		{
			Input.KeysDown.Add(key);
		}

		/// <summary>
		/// Sends OnApplicationPause(paused) to every active behaviour, as when the app goes to the
		/// background (true) or returns (false).
		/// </summary>
		public static void Pause(bool paused)
		{
			foreach (MonoBehaviour behaviour in ActiveBehaviours())
			{
				SendMessage(behaviour, "OnApplicationPause", paused);
			}
		}

		/// <summary>
		/// Sends OnApplicationQuit to every active behaviour, then destroys every object.
		/// </summary>
		public static void Quit()
		{
			foreach (MonoBehaviour behaviour in ActiveBehaviours())
			{
				SendMessage(behaviour, "OnApplicationQuit");
			}
			GameObject[] all;
			lock (GameObject.Scene) { all = GameObject.Scene.ToArray(); }
			foreach (GameObject gameObject in all)
			{
				Object.Destroy(gameObject);
			}
		}

		internal static void SendMessage(Component component, string methodName, object value = null)
		{
			if (!(component is MonoBehaviour)) { return; }
			for (Type type = component.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
			{
				MethodInfo method = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length <= 1);
				if (method != null)
				{
					method.Invoke(component, method.GetParameters().Length == 1 ? new[] { value } : null);
					return;
				}
			}
		}

		private static MonoBehaviour[] ActiveBehaviours()
		{
			GameObject[] all;
			lock (GameObject.Scene) { all = GameObject.Scene.ToArray(); }
			return all.Where(o => o.activeInHierarchy)
				.SelectMany(o => o.GetComponents(typeof(MonoBehaviour)))
				.Cast<MonoBehaviour>()
				.Where(b => b.enabled && !b.IsDestroyed)
				.ToArray();
		}
	}
}
