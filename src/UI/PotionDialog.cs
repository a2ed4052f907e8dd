/*
 * Keeps the potion given to SetModel, shows a prompt naming it and returns it from GetModel; on
 * dismissal it also moves the party sprites back.
 */
using ExtensionMethods;

public class PotionDialog : BaseDialog {
	public tk2dTextMesh MessageText;
	public tk2dUIItem CancelButton;

	PotionModel _potion;

	void Start() {
		CancelButton.OnClick += () => Dismiss(true);
	}

	public void SetModel(PotionModel potion) {
		_potion = potion;
		MessageText.SetText("Tap a hero to use the " + potion.Name);
	}

	public PotionModel GetModel() {
		return _potion;
	}

	public override void OnDismissed() {
		base.OnDismissed();
		GameManager.Instance.MovePartySpritesBack();
	}
}
