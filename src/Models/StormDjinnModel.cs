/// <summary>
/// Monster that calls GameManager's StormDjinnDamaged each time its OnDamaged hook runs.
/// </summary>
public class StormDjinnModel : MonsterModel {
	protected override void OnDamaged() {
		GameManager.Instance.StormDjinnDamaged(this);
	}
}
