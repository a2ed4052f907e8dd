/// <summary>
/// Monster that reports its reveal to GameManager and also carries an AbilityDamageAmount value.
/// </summary>
public class SnowclopsModel : MonsterModel {
	public int AbilityDamageAmount;

	public override void RevealedBy(UnitModel hero) {
		GameManager.Instance.SnowclopsRevealed(this);
	}
}
