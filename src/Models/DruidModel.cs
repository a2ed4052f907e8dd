/// <summary>
/// Hero that reports every kill to GameManager, without passing the monster.
/// </summary>
public class DruidModel : HeroModel {
	public override void OnKill(MonsterModel monster) {
		GameManager.Instance.DruidKilledEnemy(this);
	}
}
