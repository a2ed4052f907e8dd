/*
 * Shows which boss to defeat; the OK button dismisses the dialog.
 */
using ExtensionMethods;

public class GoalDialog : BaseDialog {
	public tk2dTextMesh GoalText;
	public tk2dUIItem OkButton;

	void Start() {
		OkButton.OnClick += () => Dismiss();
	}

	public void SetModel(UnitModel boss) {
		GoalText.SetText("Defeat the " + boss.Name);
	}
}
