/// <summary>
/// Monster whose reveal calls GameManager's MummyRevealed without passing itself along.
/// </summary>
public class MummyModel : MonsterModel {
	public override void RevealedBy(UnitModel hero) {
		GameManager.Instance.MummyRevealed();
	}
}
