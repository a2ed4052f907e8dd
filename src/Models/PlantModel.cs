/// <summary>
/// Monster that hands itself to GameManager's PlantRevealed when it is revealed.
/// </summary>
public class PlantModel : MonsterModel {
	public override void RevealedBy(UnitModel hero) {
		GameManager.Instance.PlantRevealed(this);
	}
}
