// Stand-in for the Unity engine's player loop, Time and Application: the host advances frames by hand, registers
// scene builders by index and sends the application messages.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine {
	public static class EngineLoop {
		static readonly List<GameObject> _objects = new List<GameObject>();
		static readonly List<Coroutine> _coroutines = new List<Coroutine>();
		static readonly List<Object> _doomed = new List<Object>();
		static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();
		internal static int FrameCount;
		internal static double Now;

		public static List<GameObject> Objects { get { return new List<GameObject>(_objects); } }

		public static void Frame(float deltaTime) {
			FrameCount++;
			Now += deltaTime;
			Time.time = (float)Now;
			Time.deltaTime = deltaTime;
			StartShown();
			foreach (MonoBehaviour mb in Behaviours()) {
				if (mb._started && Runs(mb)) {
					Call(mb, "Update");
				}
			}
			foreach (Coroutine c in _coroutines.ToArray()) {
				c.Resume();
			}
			_coroutines.RemoveAll(c => c.IsDone);
			Holoville.HOTween.HOTween.Step(deltaTime);
			for (int i = 0; i < _doomed.Count; i++) {
				DestroyNow(_doomed[i], true);
			}
			_doomed.Clear();
			StartShown();
		}

		// What was shown during the frame starts before the frame is drawn or tapped.
		static void StartShown() {
			foreach (MonoBehaviour mb in Behaviours()) {
				if (!mb._started && Runs(mb)) {
					mb._started = true;
					Call(mb, "Start");
				}
			}
		}

		public static void Reset() {
			foreach (GameObject go in _objects.ToArray()) {
				DestroyNow(go, false);
			}
			_coroutines.Clear();
			_doomed.Clear();
			Holoville.HOTween.HOTween.Clear();
			Application.Clear();
			Input.Clear();
			AudioSource.Log.Clear();
			Social.Reports.Clear();
			FrameCount = 0;
			Now = 0;
			Time.time = 0;
			Time.deltaTime = 0;
		}

		public static void Pause(bool paused) {
			Broadcast("OnApplicationPause", paused);
		}

		public static void Quit() {
			Broadcast("OnApplicationQuit", null);
			PlayerPrefs.Save();
		}

		static void Broadcast(string message, object value) {
			foreach (MonoBehaviour mb in Behaviours()) {
				if (Runs(mb)) {
					Call(mb, message, value);
				}
			}
		}

		static List<MonoBehaviour> Behaviours() {
			var result = new List<MonoBehaviour>();
			foreach (GameObject go in _objects) {
				foreach (Component c in go._components) {
					if (c is MonoBehaviour mb) {
						result.Add(mb);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Messages reach every awoken behaviour on an active object; no per-component enabled flag
		/// can skip one, as Unity's Behaviour.enabled does.
		/// </summary>
		static bool Runs(MonoBehaviour mb) {
			return !mb._destroyed && mb._awoken && mb.gameObject.activeInHierarchy;
		}

		internal static void Register(GameObject go) {
			_objects.Add(go);
		}

		internal static void Add(Coroutine coroutine) {
			_coroutines.Add(coroutine);
		}

		internal static void StopCoroutines(MonoBehaviour owner) {
			foreach (Coroutine c in _coroutines) {
				if (ReferenceEquals(c._owner, owner)) {
					c.IsDone = true;
				}
			}
		}

		internal static void Doom(Object obj) {
			_doomed.Add(obj);
		}

		internal static void Awake(MonoBehaviour mb) {
			mb._awoken = true;
			Call(mb, "Awake");
		}

		internal static void ActiveChanged(GameObject go, bool wasActive) {
			bool active = go.activeInHierarchy;
			if (active == wasActive) {
				return;
			}
			// Turning an object off only stops its coroutines and turning it on only runs a
			// pending Awake, whereas Unity also sends OnDisable and OnEnable.
			foreach (MonoBehaviour mb in go.GetComponentsInChildren<MonoBehaviour>(true)) {
				if (!active) {
					StopCoroutines(mb);
				} else if (!mb._awoken && mb.gameObject.activeInHierarchy) {
					Awake(mb);
				}
			}
		}

		internal static void DestroyNow(Object obj, bool messages) {
			if (obj == null) {
				return;
			}
			if (obj is GameObject go) {
				foreach (Transform child in go.transform._children.ToArray()) {
					DestroyNow(child.gameObject, messages);
				}
				foreach (Component c in go._components.ToArray()) {
					DestroyNow(c, messages);
				}
				go.transform.Detach();
				go.transform._destroyed = true;
				_objects.Remove(go);
			} else if (obj is Component c) {
				if (c is Transform) {
					return;
				}
				if (messages && c is MonoBehaviour mb && mb._awoken) {
					Call(mb, "OnDestroy");
				}
				c.gameObject._components.Remove(c);
			}
			obj._destroyed = true;
		}

		internal static void Call(MonoBehaviour mb, string message, object value = null) {
			Type type = mb.GetType();
			if (!_methods.TryGetValue((type, message), out MethodInfo method)) {
				for (Type t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType) {
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
						if (m.Name == message && m.GetParameters().Length <= 1) {
							method = m;
							break;
						}
					}
				}
				_methods[(type, message)] = method;
			}
			if (method == null) {
				return;
			}
			object result;
			try {
				result = method.Invoke(mb, method.GetParameters().Length == 0 ? null : new object[] { value });
			} catch (TargetInvocationException e) {
				// An exception from a message reaches the host with its own stack trace and ends
				// the rest of the frame, whereas Unity logs it and goes on.
				ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				throw;
			}
			if (result is System.Collections.IEnumerator routine) {
				mb.StartCoroutine(routine);
			}
		}
	}

	public static class Time {
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
	}

	public enum RuntimePlatform {
		IPhonePlayer, Android, LinuxPlayer
	}

	public static class Application {
		static readonly Dictionary<int, Action> _scenes = new Dictionary<int, Action>();

		/// <summary>
		/// Always LinuxPlayer here, whereas Unity reports the platform the player runs on.
		/// </summary>
		public static RuntimePlatform platform { get; } = RuntimePlatform.LinuxPlayer;

		public static void RegisterScene(int index, Action build) {
			_scenes[index] = build;
		}

		public static void LoadLevel(int index) {
			if (!_scenes.TryGetValue(index, out Action build)) {
				throw new InvalidOperationException("Scene " + index + " is not registered.");
			}
			foreach (GameObject go in EngineLoop.Objects) {
				if (go.transform.parent == null && !go._keep) {
					EngineLoop.DestroyNow(go, true);
				}
			}
			build();
		}

		internal static void Clear() {
			_scenes.Clear();
		}
	}
}
