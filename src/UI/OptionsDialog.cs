/*
 * Toggles sound and music settings stored as 1/0 ints in PlayerPrefs, saving and relabeling after
 * each tap; the other buttons dismiss the dialog or open the main menu.
 */
using ExtensionMethods;
using UnityEngine;

public class OptionsDialog : BaseDialog {
	public tk2dTextMesh SoundText;
	public tk2dTextMesh MusicText;
	public tk2dUIItem SoundButton;
	public tk2dUIItem MusicButton;
	public tk2dUIItem ResumeButton;
	public tk2dUIItem MainMenuButton;

	void Start() {
		SoundButton.OnClick += () => Toggle(Constants.PREF_SOUND, 1);
		MusicButton.OnClick += () => GameManager.Instance.StartMusic(Toggle(Constants.PREF_MUSIC, 0));
		ResumeButton.OnClick += () => Dismiss();
		MainMenuButton.OnClick += () => GameManager.Instance.NavigateTo(Constants.SCENE_MAIN_MENU);
		UpdateUi();
	}

	bool Toggle(string key, int defaultValue) {
		// A missing key counts as defaultValue, so the first music tap stores 1 and passes true to
		// StartMusic.
		bool on = PlayerPrefs.GetInt(key, defaultValue) == 0;
		PlayerPrefs.SetInt(key, on ? 1 : 0);
		PlayerPrefs.Save();
		UpdateUi();
		return on;
	}

	void UpdateUi() {
		SoundText.SetText("Sound: " + (PlayerPrefs.GetInt(Constants.PREF_SOUND, 1) == 1 ? "on" : "off"));
		MusicText.SetText("Music: " + (PlayerPrefs.GetInt(Constants.PREF_MUSIC, 0) == 1 ? "on" : "off"));
	}
}
