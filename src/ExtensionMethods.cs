/*
 * Small helpers the game calls on strings, sprites, text meshes and objects: localization, sprite
 * and text updates, animation, positioning, sound and shuffling. Localized parses the strings
 * table on its first call and keeps it in a static field for all later calls.
 */
using System.Collections.Generic;
using System.Reflection;
using SimpleJSON;
using UnityEngine;

namespace ExtensionMethods {
	public static class Extensions {
		static JSONNode _strings;

		/// <summary>
		/// Looks the key up in the string table, then among the Constants texts of that name; an
		/// unknown key comes back as it is.
		/// </summary>
		public static string Localized(this string key, params object[] args) {
			if (_strings == null) {
				_strings = JSONNode.Parse(Resources.Load<TextAsset>("strings").text);
			}
			string text = _strings[key];
			if (string.IsNullOrEmpty(text)) {
				FieldInfo field = typeof(Constants).GetField(key);
				text = (field != null ? field.GetValue(null) as string : null) ?? key;
			}
			// Arguments are formatted in only when some are given, so text containing braces is
			// returned untouched when called without arguments.
			return args.Length > 0 ? string.Format(text, args) : text;
		}

		public static void SwitchSprite(this tk2dBaseSprite sprite, string spriteName) {
			sprite.SetSprite(spriteName);
		}

		public static void SetText(this tk2dTextMesh textMesh, string text) {
			textMesh.text = text;
			textMesh.Commit();
		}

		public static void PlayAnimation(this GameObject obj, string clipName) {
			obj.GetComponent<tk2dSpriteAnimator>().Play(clipName);
		}

		public static void PutInFrontOf(this GameObject obj, GameObject target) {
			Vector3 p = target.transform.position;
			// Takes the target's x and y, one unit lower on z.
			obj.transform.position = new Vector3(p.x, p.y, p.z - 1f);
		}

		public static void Adjust(this GameObject obj, float dx, float dy) {
			Vector3 p = obj.transform.position;
			obj.transform.position = new Vector3(p.x + dx, p.y + dy, p.z);
		}

		public static void PlaySound(this MonoBehaviour behaviour, AudioClip clip, float volume) {
			// Sound stays on unless the sound pref is stored as 0.
			if (PlayerPrefs.GetInt(Constants.PREF_SOUND, 1) == 0) {
				return;
			}
			behaviour.GetComponent<AudioSource>().PlayOneShot(clip, volume);
		}

		public static void Shuffle<T>(this List<T> list) {
			// Walks from the end and swaps each item with a random index from 0 to i. For three
			// items, i is 2 and then 1. It uses Unity's random state, so a fixed seed gives the
			// same order.
			for (int i = list.Count - 1; i > 0; i--) {
				int j = UnityEngine.Random.Range(0, i + 1);
				T swap = list[i];
				list[i] = list[j];
				list[j] = swap;
			}
		}
	}
}
