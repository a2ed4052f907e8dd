/// <summary>
/// Monster that hands itself to GameManager's TotemRevealed when it is revealed.
/// </summary>
public class FrostTotemModel : MonsterModel {
	public override void RevealedBy(UnitModel hero) {
		GameManager.Instance.TotemRevealed(this);
	}
}
