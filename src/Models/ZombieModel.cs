/// <summary>
/// A monster whose death, after DoMonsterDeath, is reported to GameManager.ZombieDied.
/// </summary>
public class ZombieModel : MonsterModel {
	public int AbilityDamageAmount;

	protected override void OnDied() {
		GameManager.Instance.ZombieDied(this);
	}
}
