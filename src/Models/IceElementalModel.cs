/// <summary>
/// Monster that reports its reveal to GameManager's IceElementalRevealed, passing itself.
/// </summary>
public class IceElementalModel : MonsterModel {
	public override void RevealedBy(UnitModel hero) {
		GameManager.Instance.IceElementalRevealed(this);
	}
}
