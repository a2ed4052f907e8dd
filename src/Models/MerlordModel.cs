/// <summary>
/// Monster that reports its reveal to GameManager; GetAmount just returns AbilityDamageAmount.
/// </summary>
public class MerlordModel : MonsterModel {
	public int AbilityDamageAmount;

	public int GetAmount() {
		return AbilityDamageAmount;
	}

	public override void RevealedBy(UnitModel hero) {
		GameManager.Instance.MerlordRevealed(this);
	}
}
