/// <summary>
/// A monster; it reacts to being found through RevealedBy and reaches DoMonsterDeath when killed.
/// </summary>
public class MonsterModel : UnitModel {
	public bool HasKey;

	public MonsterModel() {
		UnitType = UnitTypeEnum.Monster;
	}

	public override void OnTap() {
		GameManager.Instance.MonsterTapped(this);
	}

	public virtual void RevealedBy(UnitModel hero) {
	}

	protected override void OnDeath(UnitModel killer) {
		GameManager.Instance.DoMonsterDeath(this);
		OnDied();
		HeroModel hero = killer as HeroModel;
		if (hero != null) {
			hero.OnKill(this);
		}
	}

	protected virtual void OnDied() {
	}
}
