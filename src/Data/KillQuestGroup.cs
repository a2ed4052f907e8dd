using System.Linq;

/// <summary>
/// Done when every monster of the group is dead.
/// </summary>
public class KillQuestGroup : QuestGroup {
	public override bool IsCompletionRequirementMet() {
		return Units.All(o => o.Health <= 0);
	}
}
