/// <summary>
/// Hero whose bonus damage is GameManager's count of monsters it has killed.
/// </summary>
public class HunterModel : HeroModel {
	protected override int BonusDamage() {
		return GameManager.Instance.GetMonstersKilledForHunter(this);
	}
}
