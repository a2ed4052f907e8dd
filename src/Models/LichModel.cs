/// <summary>
/// Monster that calls GameManager's LichDamaged each time its OnDamaged hook runs.
/// </summary>
public class LichModel : MonsterModel {
	public int AbilityAmount;

	protected override void OnDamaged() {
		GameManager.Instance.LichDamaged(this);
	}
}
