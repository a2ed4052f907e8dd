using UnityEngine;

/// <summary>
/// Carries the menu's choice of episode, and whether to continue the saved run, into the game
/// scene. Only the first one lives; a copy made by a later scene load removes itself.
/// </summary>
public class PersistentStorage : MonoBehaviour {
	private static PersistentStorage _instance;

	public class GameParameters {
		public int Episode;
		public bool Continue;
	}

	public GameParameters Parameters = new GameParameters();

	public static PersistentStorage Instance {
		get {
			return _instance;
		}
	}

	void Awake() {
		if (_instance != null && _instance != this) {
			Destroy(gameObject);
			return;
		}
		_instance = this;
		DontDestroyOnLoad(gameObject);
	}
}
