/// <summary>
/// Monster that passes every tap on it to GameManager's GhostTapped method.
/// </summary>
public class GhostModel : MonsterModel {
	public int AbilityAmount;

	public override void OnTap() {
		GameManager.Instance.GhostTapped(this);
	}
}
