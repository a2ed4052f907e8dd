/// <summary>
/// Hero that asks GameManager to heal its allies whenever a tile is explored.
/// </summary>
public class PriestModel : HeroModel {
	public int AbilityAmount;

	public override void OnTileExplored() {
		GameManager.Instance.PriestHealAllies(this);
	}
}
