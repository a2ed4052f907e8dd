/// <summary>
/// Hero that reports every kill to GameManager, without passing which monster.
/// </summary>
public class PirateModel : HeroModel {
	public override void OnKill(MonsterModel monster) {
		GameManager.Instance.PirateKilledEnemy(this);
	}
}
