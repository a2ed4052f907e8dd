// Stand-in for the HOTween tweening library: moves a float, Vector3 or Color field or property of a target to an
// end value over a duration on the engine's frame loop (linear for every ease), then calls OnComplete.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Holoville.HOTween {
	/// <summary>
	/// HOTween's EaseType has many values; this stub defines only one.
	/// </summary>
	public enum EaseType {
		EaseInOutQuint
	}

	public static class TweenDelegate {
		public delegate void TweenCallback();
	}

	public class TweenParms {
		internal readonly List<KeyValuePair<string, object>> _props = new List<KeyValuePair<string, object>>();
		internal TweenDelegate.TweenCallback _onComplete;

		public TweenParms Prop(string propName, object endVal) {
			_props.Add(new KeyValuePair<string, object>(propName, endVal));
			return this;
		}

		public TweenParms OnComplete(TweenDelegate.TweenCallback function) {
			_onComplete = function;
			return this;
		}
	}

	public class Tweener {
		readonly object _target;
		readonly float _duration;
		readonly TweenParms _parms;
		readonly List<MemberInfo> _members = new List<MemberInfo>();
		List<object> _from;
		float _elapsed;

		public EaseType easeType;

		internal Tweener(object target, float duration, TweenParms parms) {
			_target = target;
			_duration = duration;
			_parms = parms;
			Type type = target.GetType();
			foreach (KeyValuePair<string, object> prop in parms._props) {
				MemberInfo member = (MemberInfo)type.GetProperty(prop.Key) ?? type.GetField(prop.Key);
				if (member == null) {
					throw new ArgumentException(type.Name + " has no field or property " + prop.Key);
				}
				_members.Add(member);
			}
		}

		internal bool Step(float deltaTime) {
			if (_target is UnityEngine.Object o && o == null) {
				return false;
			}
			_elapsed += deltaTime;
			if (_from == null) {
				_from = _members.ConvertAll(Get);
			}
			float k = _duration <= 0 ? 1 : Math.Clamp(_elapsed / _duration, 0f, 1f);
			for (int i = 0; i < _members.Count; i++) {
				Set(_members[i], Lerp(_from[i], _parms._props[i].Value, k));
			}
			if (k < 1) {
				return true;
			}
			_parms._onComplete?.Invoke();
			return false;
		}

		object Get(MemberInfo member) {
			return member is PropertyInfo p ? p.GetValue(_target) : ((FieldInfo)member).GetValue(_target);
		}

		void Set(MemberInfo member, object value) {
			if (member is PropertyInfo p) {
				p.SetValue(_target, value);
			} else {
				((FieldInfo)member).SetValue(_target, value);
			}
		}

		/// <summary>
		/// Only float, Vector3 and Color are tweened here, and any other type throws; HOTween also
		/// tweens types such as int, Vector2 and Quaternion.
		/// </summary>
		static object Lerp(object from, object to, float k) {
			switch (from) {
				case float f:
					return f + (Convert.ToSingle(to) - f) * k;
				case Vector3 v:
					return v + ((Vector3)to - v) * k;
				case Color c:
					Color e = (Color)to;
					return new Color(c.r + (e.r - c.r) * k, c.g + (e.g - c.g) * k, c.b + (e.b - c.b) * k, c.a + (e.a - c.a) * k);
				default:
					throw new NotSupportedException("Cannot tween a " + from?.GetType().Name);
			}
		}
	}

	public static class HOTween {
		static readonly List<Tweener> _tweens = new List<Tweener>();

		public static Tweener To(object target, float duration, TweenParms parms) {
			Tweener tweener = new Tweener(target, duration, parms);
			_tweens.Add(tweener);
			return tweener;
		}

		internal static void Step(float deltaTime) {
			foreach (Tweener tweener in _tweens.ToArray()) {
				if (!tweener.Step(deltaTime)) {
					_tweens.Remove(tweener);
				}
			}
		}

		internal static void Clear() {
			_tweens.Clear();
		}
	}
}
