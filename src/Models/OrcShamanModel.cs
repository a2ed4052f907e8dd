/// <summary>
/// Monster whose death calls GameManager's ShamanDied, passing this shaman instance.
/// </summary>
public class OrcShamanModel : MonsterModel {
	protected override void OnDied() {
		GameManager.Instance.ShamanDied(this);
	}
}
