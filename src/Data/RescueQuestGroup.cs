using System.Linq;

/// <summary>
/// Done when every hero of the group has been revealed.
/// </summary>
public class RescueQuestGroup : QuestGroup {
	public override bool IsCompletionRequirementMet() {
		return Units.All(o => (o as HeroModel).IsRevealed);
	}
}
