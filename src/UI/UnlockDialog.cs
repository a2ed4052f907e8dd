/*
 * Shows a side quest's name, info and sprite, all set by SetModel, with OkButton wired to Dismiss.
 */
using ExtensionMethods;

public class UnlockDialog : BaseDialog {
	public tk2dTextMesh NameText;
	public tk2dTextMesh InfoText;
	public tk2dSprite Icon;
	public tk2dUIItem OkButton;

	void Start() {
		OkButton.OnClick += () => Dismiss();
	}

	public void SetModel(SideQuestModel sideQuest) {
		NameText.SetText(sideQuest.Name);
		InfoText.SetText(sideQuest.Info);
		Icon.SwitchSprite(sideQuest.SpriteName);
	}
}
