// Stand-in for the Unity engine's GameObject and Transform: components, activation and the parent/child tree
// (translation only: no rotation, scale does not affect children's positions).
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public sealed class GameObject : Object {
		internal readonly List<Component> _components = new List<Component>();
		internal bool _active = true;
		internal bool _keep;

		public Transform transform { get; }

		public GameObject(string name) {
			this.name = name;
			transform = (Transform)Attach(new Transform());
			EngineLoop.Register(this);
		}

		public GameObject gameObject { get { return this; } }

		public bool activeSelf { get { return _active; } }

		public bool activeInHierarchy { get { return _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

		public void SetActive(bool value) {
			if (_active != value) {
				bool was = activeInHierarchy;
				_active = value;
				EngineLoop.ActiveChanged(this, was);
			}
		}

		internal Component Attach(Component c) {
			c._go = this;
			_components.Add(c);
			return c;
		}

		public Component AddComponent(Type componentType) {
			Component c = Attach((Component)Activator.CreateInstance(componentType, true));
			if (c is MonoBehaviour mb && activeInHierarchy) {
				EngineLoop.Awake(mb);
			}
			return c;
		}

		public T AddComponent<T>() where T : Component {
			return (T)AddComponent(typeof(T));
		}

		public T GetComponent<T>() {
			foreach (Component c in _components) {
				if (c is T found) {
					return found;
				}
			}
			return default(T);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
			var result = new List<T>();
			Collect(this, includeInactive, result);
			return result.ToArray();
		}

		static void Collect<T>(GameObject go, bool includeInactive, List<T> result) {
			if (!includeInactive && !go.activeInHierarchy) {
				return;
			}
			foreach (Component c in go._components) {
				if (c is T found) {
					result.Add(found);
				}
			}
			foreach (Transform child in go.transform._children) {
				Collect(child.gameObject, includeInactive, result);
			}
		}

		/// <summary>
		/// If no component defines methodName nothing happens, whereas Unity's SendMessage by
		/// default requires a receiver and logs an error.
		/// </summary>
		public void SendMessage(string methodName) {
			if (activeInHierarchy) {
				foreach (Component c in _components.ToArray()) {
					if (c is MonoBehaviour mb) {
						EngineLoop.Call(mb, methodName);
					}
				}
			}
		}
	}

	public class Transform : Component {
		internal readonly List<Transform> _children = new List<Transform>();
		Transform _parent;

		public Vector3 localPosition;
		public Vector3 localScale = Vector3.one;

		internal Transform() {
		}

		public Vector3 position {
			get { return _parent == null ? localPosition : _parent.position + localPosition; }
			set { localPosition = _parent == null ? value : value - _parent.position; }
		}

		public Transform parent {
			get { return _parent; }
			set {
				Vector3 world = position;
				bool was = gameObject.activeInHierarchy;
				_parent?._children.Remove(this);
				_parent = value;
				value?._children.Add(this);
				position = world;
				EngineLoop.ActiveChanged(gameObject, was);
			}
		}

		public int childCount { get { return _children.Count; } }

		internal void Detach() {
			_parent?._children.Remove(this);
			_parent = null;
		}

		public Transform GetChild(int index) {
			return _children[index];
		}
	}
}
