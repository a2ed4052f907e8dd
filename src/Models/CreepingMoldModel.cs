/// <summary>
/// Monster whose bonus damage comes entirely from GameManager's CreepingMoldBonusDamage.
/// </summary>
public class CreepingMoldModel : MonsterModel {
	protected override int BonusDamage() {
		return GameManager.Instance.CreepingMoldBonusDamage();
	}
}
