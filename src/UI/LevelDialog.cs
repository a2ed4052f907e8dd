using ExtensionMethods;

/// <summary>
/// The floor's intro; Level counts from one and the floor after NumLevels is the boss floor.
/// </summary>
public class LevelDialog : BaseDialog {
	public tk2dTextMesh LevelText;
	public int Level;
	public int NumLevels;

	void Start() {
		LevelText.SetText(Level > NumLevels ? "Boss floor" : "Floor " + Level + " of " + NumLevels);
		ShowItself(1.5f);
	}
}
