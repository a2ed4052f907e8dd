/*
 * On Start, writes the game's objective into MessageText, wires OkButton to Dismiss and shows the
 * dialog.
 */
using ExtensionMethods;

public class ObjectiveDialog : BaseDialog {
	public tk2dTextMesh MessageText;
	public tk2dUIItem OkButton;

	void Start() {
		MessageText.SetText("Explore each floor, find the key to the stairs and defeat the boss");
		OkButton.OnClick += () => Dismiss();
		ShowItself();
	}
}
