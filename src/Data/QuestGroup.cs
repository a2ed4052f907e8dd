using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// The units placed on a floor for one quest card. A save keeps only the unit ids; the loader
/// relinks Units from TempUnitIds.
/// </summary>
public abstract class QuestGroup {
	public UnitModel BaseUnit;
	public List<UnitModel> Units = new List<UnitModel>();
	public List<string> TempUnitIds = new List<string>();
	public bool IsCompleted;
	public bool IsVictory;
	public bool IsValid;

	public abstract bool IsCompletionRequirementMet();

	public JSONNode AsJson() {
		JSONNode json = JSONNode.Parse("{}");
		json["kind"] = this is RescueQuestGroup ? "rescue" : "kill";
		json["IsCompleted"].AsBool = IsCompleted;
		json["IsVictory"].AsBool = IsVictory;
		json["IsValid"].AsBool = IsValid;
		for (int i = 0; i < Units.Count; i++) {
			json["unitIds"][i] = Units[i].Id;
		}
		return json;
	}

	public static QuestGroup FromJson(JSONNode json) {
		string kind = json["kind"];
		QuestGroup group;
		if (kind == "rescue") {
			group = new RescueQuestGroup();
		} else {
			group = new KillQuestGroup();
		}
		group.IsCompleted = json["IsCompleted"].AsBool;
		group.IsVictory = json["IsVictory"].AsBool;
		group.IsValid = json["IsValid"].AsBool;
		for (int i = 0; i < json["unitIds"].Count; i++) {
			group.TempUnitIds.Add(json["unitIds"][i]);
		}
		return group;
	}
}
