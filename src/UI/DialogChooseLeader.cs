/*
 * Shows one hero's name, stats and portrait and offers to make that hero the leader. On closing,
 * it asks GameManager to move the party sprites back.
 */
using ExtensionMethods;

public class DialogChooseLeader : BaseDialog {
	public tk2dTextMesh NameText;
	public tk2dTextMesh StatsText;
	public tk2dSprite Portrait;
	public tk2dUIItem MakeLeaderButton;
	public tk2dUIItem CloseButton;

	UnitModel _model;

	void Start() {
		MakeLeaderButton.OnClick += () => {
			GameManager.Instance.MakeLeader(_model);
			Dismiss();
		};
		CloseButton.OnClick += () => Dismiss();
		ShowItself();
	}

	public void PopulateWithUnitModel(UnitModel hero, bool isLeader) {
		_model = hero;
		NameText.SetText(hero.Name);
		StatsText.SetText("Health " + hero.Health + "/" + hero.MaxHealth + "  Attack " + hero.Attack);
		Portrait.SwitchSprite(hero.SpriteName);
		// The make-leader button is hidden when this hero already leads.
		MakeLeaderButton.gameObject.SetActive(!isLeader);
	}

	public override void OnDismissed() {
		// The base dismissal runs before the party sprites are moved back.
		base.OnDismissed();
		GameManager.Instance.MovePartySpritesBack();
	}
}
