/// <summary>
/// The campsite; one rest spends it.
/// </summary>
public class TentModel : UnitModel {
	public bool IsExhausted;

	public TentModel() {
		Key = "tent";
		Name = "Tent";
		SpriteName = "unit_tent";
		AnimationName = "unit_tent";
		UnitType = UnitTypeEnum.Prop;
		Health = 1;
		MaxHealth = 1;
	}

	public override void OnTap() {
		if (!IsExhausted) {
			GameManager.Instance.TentTapped(this);
		}
	}
}
