using UnityEngine;

/// <summary>
/// Base of the game's behaviours: scene changes and the font and placement for the language
/// that ships.
/// </summary>
public class SuperBehavior : MonoBehaviour {
	public void NavigateTo(int scene) {
		Application.LoadLevel(scene);
	}

	public tk2dFontData GetDarkFontForCurrentLanguage() {
		return PrefabManager.Instance.DarkFont;
	}

	/// <summary>
	/// Layouts are made for English, the only language that ships, so English text keeps its place.
	/// </summary>
	public void AdjustPlacementForLanguage(tk2dTextMesh textMesh) {
	}
}
