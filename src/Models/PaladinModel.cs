/// <summary>
/// Hero that reports its death to GameManager before the base death handling runs.
/// </summary>
public class PaladinModel : HeroModel {
	protected override void OnDeath(UnitModel killer) {
		GameManager.Instance.PaladinDeath(this);
		base.OnDeath(killer);
	}
}
