/// <summary>
/// Monster that passes every tap on it to GameManager's SkeletonTapped method.
/// </summary>
public class SkeletonModel : MonsterModel {
	public override void OnTap() {
		GameManager.Instance.SkeletonTapped(this);
	}
}
