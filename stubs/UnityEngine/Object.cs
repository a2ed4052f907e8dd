// Stand-in for the Unity engine's Object, Component, Behaviour and MonoBehaviour: the engine's null rule, cloning,
// destruction and coroutines, kept as plain state for a console host; no rendering.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute {
	}

	public class Object {
		internal bool _destroyed;
		string _name;

		public virtual string name { get { return _name; } set { _name = value; } }

		public static bool operator ==(Object a, Object b) {
			bool aNull = IsNull(a), bNull = IsNull(b);
			return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) {
			return !(a == b);
		}

		static bool IsNull(Object o) {
			return ReferenceEquals(o, null) || o._destroyed;
		}

		public override bool Equals(object other) {
			return other is Object o ? this == o : other == null && IsNull(this);
		}

		public override int GetHashCode() {
			return base.GetHashCode();
		}

		public static Object Instantiate(Object original) {
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if (source is null) {
				// A plain object gets a shallow copy that shares the original's reference-type
				// fields, whereas Unity gives the copy its own serialized data.
				return (Object)original.MemberwiseClone();
			}
			var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject clone = CloneTree(source, map);
			clone.name = source.name + "(Clone)";
			clone.transform.localPosition = source.transform.position;
			foreach (KeyValuePair<Object, Object> pair in map) {
				if (pair.Key is Component c && !(c is Transform)) {
					CopyFields(c, (Component)pair.Value, map);
				}
			}
			EngineLoop.ActiveChanged(clone, false);
			return original is Component ? map[original] : clone;
		}

		static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map) {
			GameObject go = new GameObject(source.name);
			go._active = source.activeSelf;
			map[source] = go;
			map[source.transform] = go.transform;
			go.transform.localScale = source.transform.localScale;
			foreach (Component c in source._components) {
				if (!(c is Transform)) {
					map[c] = go.Attach((Component)Activator.CreateInstance(c.GetType(), true));
				}
			}
			foreach (Transform child in source.transform._children) {
				CloneTree(child.gameObject, map).transform.parent = go.transform;
			}
			go.transform.localPosition = source.transform.localPosition;
			return go;
		}

		static void CopyFields(Component from, Component to, Dictionary<Object, Object> map) {
			for (Type t = from.GetType(); t != typeof(Component); t = t.BaseType) {
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly && IsSerializable(f.FieldType)) {
						f.SetValue(to, Remap(f.GetValue(from), map));
					}
				}
			}
		}

		static bool IsSerializable(Type t) {
			return t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t.IsArray
				|| (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
				|| (t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t) && t.Namespace?.StartsWith("System") != true);
		}

		static object Remap(object value, Dictionary<Object, Object> map) {
			if (value is Object o) {
				return map.TryGetValue(o, out Object mapped) ? mapped : o;
			}
			if (value is Array array) {
				Array copy = (Array)array.Clone();
				for (int i = 0; i < copy.Length; i++) {
					copy.SetValue(Remap(array.GetValue(i), map), i);
				}
				return copy;
			}
			if (value is IList list && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>)) {
				IList copy = (IList)Activator.CreateInstance(value.GetType());
				foreach (object item in list) {
					copy.Add(Remap(item, map));
				}
				return copy;
			}
			// An instance of a [Serializable] class is returned as is, so the clone shares it with
			// the original, whereas Unity copies such values by serialization.
			return value;
		}

		public static void Destroy(Object obj) {
			if (obj != null) {
				EngineLoop.Doom(obj);
			}
		}

		public static void DontDestroyOnLoad(Object target) {
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null) {
				go._keep = true;
			}
		}
	}

	public class Component : Object {
		internal GameObject _go;

		public GameObject gameObject { get { return _go; } }

		public Transform transform { get { return _go.transform; } }

		public override string name { get { return _go.name; } set { _go.name = value; } }

		public T GetComponent<T>() {
			return _go.GetComponent<T>();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
			return _go.GetComponentsInChildren<T>(includeInactive);
		}
	}

	public class MonoBehaviour : Component {
		internal bool _awoken;
		internal bool _started;

		public Coroutine StartCoroutine(IEnumerator routine) {
			if (!gameObject.activeInHierarchy) {
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			Coroutine coroutine = new Coroutine(this, routine);
			EngineLoop.Add(coroutine);
			coroutine.Step();
			return coroutine;
		}

		public static void print(object message) {
			Debug.Log(message);
		}
	}

	public sealed class WaitForSeconds {
		internal readonly float _seconds;

		public WaitForSeconds(float seconds) {
			_seconds = seconds;
		}
	}

	public sealed class Coroutine {
		readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
		internal readonly MonoBehaviour _owner;
		internal bool IsDone;
		object _wait;
		double _until;
		int _frame = -1;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine) {
			_owner = owner;
			_stack.Push(routine);
		}

		internal void Resume() {
			if (IsDone || _frame == EngineLoop.FrameCount) {
				return;
			}
			if (_owner == null) {
				IsDone = true;
				return;
			}
			if ((_wait is Coroutine c && !c.IsDone) || (_wait is WaitForSeconds && EngineLoop.Now < _until)) {
				return;
			}
			Step();
		}

		internal void Step() {
			_frame = EngineLoop.FrameCount;
			_wait = null;
			try {
				while (_stack.Count > 0 && !IsDone) {
					IEnumerator top = _stack.Peek();
					if (!top.MoveNext()) {
						_stack.Pop();
					} else if (top.Current is IEnumerator nested) {
						_stack.Push(nested);
					} else {
						_wait = top.Current;
						if (_wait is WaitForSeconds w) {
							_until = EngineLoop.Now + w._seconds - 1e-5;
						}
						return;
					}
				}
			} catch {
				IsDone = true;
				throw;
			}
			IsDone = true;
		}
	}
}
