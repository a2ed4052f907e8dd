public class RavenousOozeModel : MonsterModel {
	public override void RevealedBy(UnitModel hero) {
		int bonus = GameManager.Instance.RavenousOozeBonusHealth();
		MaxHealth += bonus;
		Health += bonus;
	}
}
