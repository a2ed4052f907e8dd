// Stand-in for the Unity engine's services: PlayerPrefs kept in a JSON file, Input set by the host, audio that
// logs what it plays, Resources read from disk, Debug to the console and Social recording what it is told.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine {
	public static class PlayerPrefs {
		class Store {
			public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
			public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();
		}

		static Store _store;
		static string _filePath = Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.prefs");

		public static string FilePath { get { return _filePath; } set { _filePath = value; _store = null; } }

		static Store Data {
			get {
				if (_store == null) {
					_store = File.Exists(_filePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(_filePath)) : new Store();
				}
				return _store;
			}
		}

		public static int GetInt(string key, int defaultValue = 0) {
			return Data.Ints.TryGetValue(key, out int value) ? value : defaultValue;
		}

		public static string GetString(string key, string defaultValue = "") {
			return Data.Strings.TryGetValue(key, out string value) ? value : defaultValue;
		}

		public static void SetInt(string key, int value) {
			DeleteKey(key);
			Data.Ints[key] = value;
		}

		public static void SetString(string key, string value) {
			DeleteKey(key);
			Data.Strings[key] = value;
		}

		public static bool HasKey(string key) {
			return Data.Ints.ContainsKey(key) || Data.Strings.ContainsKey(key);
		}

		public static void DeleteKey(string key) {
			Data.Ints.Remove(key);
			Data.Strings.Remove(key);
		}

		public static void Save() {
			string directory = Path.GetDirectoryName(Path.GetFullPath(_filePath));
			Directory.CreateDirectory(directory);
			File.WriteAllText(_filePath, JsonSerializer.Serialize(Data));
		}
	}

	public enum KeyCode {
		Escape
	}

	public static class Input {
		static readonly HashSet<KeyCode> _down = new HashSet<KeyCode>();

		public static bool GetKey(KeyCode key) {
			return _down.Contains(key);
		}

		public static void SetKey(KeyCode key, bool down) {
			if (down) {
				_down.Add(key);
			} else {
				_down.Remove(key);
			}
		}

		internal static void Clear() {
			_down.Clear();
		}
	}

	public class AudioClip : Object {
	}

	public class AudioSource : Component {
		public static readonly List<string> Log = new List<string>();

		public AudioClip clip;
		[SerializeField] float _volume = 1f;

		public float volume { get { return _volume; } set { _volume = Math.Clamp(value, 0f, 1f); } }

		public bool isPlaying { get; private set; }

		/// <summary>
		/// isPlaying stays true until Stop, whereas Unity sets it to false once a clip that does
		/// not loop has played to its end.
		/// </summary>
		public void Play() {
			isPlaying = true;
			Log.Add(clip != null ? clip.name : "music");
		}

		public void Stop() {
			isPlaying = false;
		}

		public void PlayOneShot(AudioClip clip, float volumeScale = 1f) {
			Log.Add(clip != null ? clip.name : "(no clip)");
		}
	}

	public class Mesh : Object {
		Vector3[] _vertices = new Vector3[0];

		public Vector3[] vertices {
			get { return (Vector3[])_vertices.Clone(); }
			set { _vertices = (Vector3[])value.Clone(); }
		}
	}

	public class MeshFilter : Component {
		public Mesh mesh;
	}

	public class TextAsset : Object {
		public TextAsset(string text) {
			this.text = text;
		}

		public string text { get; }
	}

	public static class Resources {
		public static string Root = Path.Combine(AppContext.BaseDirectory, "Resources");

		public static Object Load(string path) {
			string directory = Path.GetDirectoryName(Path.Combine(Root, path));
			string name = Path.GetFileName(path);
			if (!Directory.Exists(directory)) {
				return null;
			}
			foreach (string file in Directory.GetFiles(directory, name + ".*")) {
				if (Path.GetFileNameWithoutExtension(file) == name) {
					// Any matching file is read as text and returned as a TextAsset, so Load<T>
					// for another asset type gives null, whereas Unity loads the kind of asset the
					// file holds.
					return new TextAsset(File.ReadAllText(file)) { name = name };
				}
			}
			return null;
		}

		public static T Load<T>(string path) where T : Object {
			return Load(path) as T;
		}
	}

	public static class Debug {
		public static void Log(object message) {
			Console.Error.WriteLine(message);
		}

		public static void LogError(object message) {
			Log("Error: " + message);
		}
	}

	public static class Social {
		public static readonly List<string> Reports = new List<string>();

		public static void ReportScore(long score, string board, Action<bool> callback) {
			Report("score " + score + " to " + board, callback);
		}

		public static void ReportProgress(string achievementID, double progress, Action<bool> callback) {
			Report("progress " + progress + " on " + achievementID, callback);
		}

		static void Report(string line, Action<bool> callback) {
			Reports.Add(line);
			Console.WriteLine("Social: " + line);
			// The callback always gets true at once, whereas Unity passes the platform's result
			// when the report completes.
			callback?.Invoke(true);
		}
	}
}
