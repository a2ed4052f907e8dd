/// <summary>
/// Hero whose every damage request first triggers GameManager's attack on all, then returns normal
/// damage.
/// </summary>
public class MageModel : HeroModel {
	public override int GetDamage(UnitModel defender) {
		GameManager.Instance.MageAttackAll(this);
		return base.GetDamage(defender);
	}
}
