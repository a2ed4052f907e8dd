/// <summary>
/// Monster that reports its reveal to GameManager together with the hero that revealed it.
/// </summary>
public class SirenModel : MonsterModel {
	public override void RevealedBy(UnitModel hero) {
		GameManager.Instance.SirenRevealed(this, hero);
	}
}
