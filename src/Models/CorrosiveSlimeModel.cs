/// <summary>
/// Monster whose death calls GameManager's CorrosiveSlimeKilled with this slime.
/// </summary>
public class CorrosiveSlimeModel : MonsterModel {
	protected override void OnDied() {
		GameManager.Instance.CorrosiveSlimeKilled(this);
	}
}
