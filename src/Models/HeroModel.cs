/// <summary>
/// A hero, waiting on the floor to be rescued or in the party.
/// </summary>
public class HeroModel : UnitModel {
	public bool IsRevealed;
	public bool IsRescued;

	public HeroModel() {
		UnitType = UnitTypeEnum.Hero;
	}

	public override void OnReveal() {
		IsRevealed = true;
		base.OnReveal();
		GameManager.Instance.HeroRevealed(this);
	}

	public override void OnTap() {
		if (!IsRescued) {
			GameManager.Instance.HeroTapped(this);
		}
	}

	public void SetRescued(bool rescued) {
		IsRescued = rescued;
	}

	public virtual void OnRescue() {
	}

	public virtual void OnMonsterRevealed(MonsterModel monster) {
	}

	public virtual void OnKill(MonsterModel monster) {
	}

	protected override void OnDeath(UnitModel killer) {
		// The hero fighting a battle is taken out by the battle's aftermath instead.
		if (GameManager.Instance._battleDialog != null && this == GameManager.Instance.CurrentLeader) {
			return;
		}
		GameManager.Instance.DoHeroDeath(this);
	}
}
