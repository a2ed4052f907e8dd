/// <summary>
/// Monster whose bonus damage is GameManager's goblin raider attack for it.
/// </summary>
public class GoblinRaiderModel : MonsterModel {
	protected override int BonusDamage() {
		return GameManager.Instance.GetGoblinRaiderAttack(this);
	}
}
