/// <summary>
/// Monster that hands both its reveal and every tap on it over to GameManager.
/// </summary>
public class SpiderModel : MonsterModel {
	public int AbilityDamageAmount;

	public override void RevealedBy(UnitModel hero) {
		GameManager.Instance.SpiderRevealed(this);
	}

	public override void OnTap() {
		GameManager.Instance.SpiderTapped(this);
	}
}
