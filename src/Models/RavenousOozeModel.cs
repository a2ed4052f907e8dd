/// <summary>
/// On reveal, raises max health by GameManager's bonus, then heals that same amount.
/// </summary>
public class RavenousOozeModel : MonsterModel {
	public override void RevealedBy(UnitModel hero) {
		int bonus = GameManager.Instance.RavenousOozeBonusHealth();
		ModifyMaxHp(bonus);
		Heal(bonus);
	}
}
