/*
 * Ends a run. Setup gives the episode index, SetScore fills the result lines, and Start writes the
 * title and wires the buttons. Retry records the same episode on defeat, or NextEpisodeIndex on
 * victory, in PersistentStorage with continue off. Both Retry and the menu button then raise
 * Navigating with the scene to load, and nothing happens if no handler is attached.
 */
using System;
using ExtensionMethods;

/// <summary>
/// The end of a run, lost or won (the victory prefab carries this too, with IsVictory set).
/// </summary>
public class DialogDefeat : BaseDialog {
	public tk2dTextMesh TitleText;
	public tk2dTextMesh MessageText;
	public tk2dTextMesh ScoreText;
	public tk2dTextMesh StatsText;
	public tk2dUIItem RetryButton;
	public tk2dUIItem MainMenuButton;

	public event EventHandler<NavigationArgs> Navigating;
	public bool IsVictory;
	public int NextEpisodeIndex;

	int _episode;

	public string Message {
		get { return MessageText.text; }
		set { MessageText.SetText(value); }
	}

	void Start() {
		// Setup must run before Start, otherwise the title names episode 0.
		LevelModel episode = Data.Instance.LevelModels[_episode];
		TitleText.SetText((IsVictory ? "Victory! " : "Defeat! ") + "EPISODE_NUM_NAME".Localized(episode.Numeral, episode.Name));
		RetryButton.OnClick += () => StartEpisode(IsVictory ? NextEpisodeIndex : _episode);
		MainMenuButton.OnClick += () => Navigate(Constants.SCENE_MAIN_MENU);
	}

	public void Setup(int episode) {
		_episode = episode;
	}

	public void SetScore(int score, int heroes, int monsters, int quests, int turns) {
		ScoreText.SetText("Score: " + score);
		StatsText.SetText("Heroes rescued: " + heroes + "\nMonsters killed: " + monsters + "\nQuests completed: " + quests + "\nTurns left: " + turns);
	}

	public void HideRetry() {
		RetryButton.gameObject.SetActive(false);
	}

	void StartEpisode(int episode) {
		// Without a storage object, the episode choice is not recorded, but Navigating is still
		// raised.
		if (PersistentStorage.Instance != null) {
			PersistentStorage.Instance.Parameters.Episode = episode;
			PersistentStorage.Instance.Parameters.Continue = false;
		}
		Navigate(Constants.SCENE_GAME);
	}

	void Navigate(int scene) {
		if (Navigating != null) {
			Navigating(this, new NavigationArgs { Scene = scene });
		}
	}
}
