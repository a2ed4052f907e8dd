/// <summary>
/// Monster whose bonus damage GameManager computes from this stalker instance.
/// </summary>
public class FungalStalkerModel : MonsterModel {
	protected override int BonusDamage() {
		return GameManager.Instance.FungalStalkerBonusDamage(this);
	}
}
