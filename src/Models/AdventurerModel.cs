/// <summary>
/// Hero that passes itself to GameManager whenever a monster is revealed.
/// </summary>
public class AdventurerModel : HeroModel {
	public override void OnMonsterRevealed(MonsterModel monster) {
		GameManager.Instance.AdventurerRevealedMonster(this);
	}
}
