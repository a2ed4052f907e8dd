/// <summary>
/// The stairs to the next floor, locked until the key is held.
/// </summary>
public class StairModel : UnitModel {
	public StairModel() {
		Key = "stairs";
		Name = "Stairs";
		SpriteName = "unit_stairs";
		AnimationName = "unit_stairs";
		UnitType = UnitTypeEnum.Prop;
		Health = 1;
		MaxHealth = 1;
	}

	public override void OnReveal() {
		base.OnReveal();
		GameManager.Instance.StairsRevealed(this);
	}

	public override void OnTap() {
		GameManager.Instance.StairsTapped(this);
	}
}
