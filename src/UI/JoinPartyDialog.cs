using ExtensionMethods;

/// <summary>
/// Offers a rescued hero a place in the party; with a full party a tap on a member replaces it
/// (GameManager does that), so the join button is hidden.
/// </summary>
public class JoinPartyDialog : BaseDialog {
	public tk2dTextMesh NameText;
	public tk2dTextMesh MessageText;
	public tk2dSprite Portrait;
	public tk2dUIItem JoinButton;
	public tk2dUIItem DismissButton;

	UnitModel _hero;

	void Start() {
		JoinButton.OnClick += () => {
			GameManager.Instance.HeroJoined(_hero);
			Dismiss();
		};
		DismissButton.OnClick += () => Dismiss();
	}

	public void Setup(UnitModel hero, bool partyFull) {
		_hero = hero;
		NameText.SetText(hero.Name);
		MessageText.SetText(partyFull ? "Your party is full: tap a hero to replace, or dismiss" : hero.Name + " wants to join your party!");
		Portrait.SwitchSprite(hero.SpriteName);
		JoinButton.gameObject.SetActive(!partyFull);
	}

	public UnitModel GetModel() {
		return _hero.Copy();
	}
}
