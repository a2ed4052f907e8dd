/// <summary>
/// A monster whose reveal, by any hero, goes to GameManager.VolatileSlimeRevealed.
/// </summary>
public class VolatileSlimeModel : MonsterModel {
	public int AbilityDamageAmount;

	public override void RevealedBy(UnitModel hero) {
		GameManager.Instance.VolatileSlimeRevealed(this);
	}
}
