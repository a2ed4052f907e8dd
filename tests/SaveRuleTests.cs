/*
 * Checks save rules on the SaveManager singleton: episodes unlock once, side quests pay their
 * reward only when their count first reaches the goal, and quest groups survive a JSON round trip
 * and judge their own completion. The constructor points PlayerPrefs at the test's PrefsFile, so
 * every save these tests make goes to that file.
 */
using System.Linq;
using SimpleJSON;
using UnityEngine;
using Xunit;

public class SaveRuleTests : GameTest {
	SaveManager Save {
		get { return SaveManager.Instance; }
	}

	public SaveRuleTests() {
		// xUnit builds a new instance for each test, so this runs before every test body touches
		// Save.
		PlayerPrefs.FilePath = PrefsFile;
	}

	UnitModel Unit(string key) {
		// Copies the model from Data, so tests can change health or reveal state on their own
		// instance.
		return Data.Instance.ModelByKey(key).Copy();
	}

	[Fact]
	public void AnEpisodeUnlocksOnlyOnce() {
		Assert.True(Save.UnlockLevel(1));
		Assert.False(Save.UnlockLevel(1));
	}

	[Fact]
	public void ASideQuestRewardsOnlyWhenItsCountFirstReachesTheGoal() {
		// Five sailor completions give no reward, and the party stays at its starting size; the
		// sixth reaches the goal and returns true, and the seventh returns false again.
		Assert.False(Save.AddCompletedQuestCountForQuestWithKey("sailor", 5, 1));
		Assert.Equal(Data.Instance.StartingPartySize, Save.GetPartySize());
		Assert.True(Save.AddCompletedQuestCountForQuestWithKey("sailor", 1, 1));
		Assert.False(Save.AddCompletedQuestCountForQuestWithKey("sailor", 1, 1));
		Assert.Equal(Data.Instance.StartingPartySize + 1, Save.GetPartySize());
		Assert.False(Save.AddCompletedQuestCountForQuestWithKey("spider", 50, 0));

		Assert.DoesNotContain("hunter", Save.GetListOfUnlockedHeroNames());
		// Twelve goblin raider completions unlock the hunter hero; the zombie reward shows up as
		// five bonus turns.
		Assert.True(Save.AddCompletedQuestCountForQuestWithKey("goblin raider", 12, 0));
		Assert.Contains("hunter", Save.GetListOfUnlockedHeroNames());
		Assert.True(Save.AddCompletedQuestCountForQuestWithKey("zombie", 10, 1));
		Assert.Equal(5, Save.GetBonusTurns());
	}

	[Fact]
	public void AQuestGroupKeepsItsKindFlagsAndUnitsThroughJson() {
		QuestGroup kill = new KillQuestGroup { IsVictory = true, IsValid = true };
		kill.Units.Add(Unit("zombie"));
		kill.Units.Add(Unit("zombie"));
		QuestGroup rescue = new RescueQuestGroup { IsCompleted = true };
		rescue.Units.Add(Unit("druid"));
		foreach (QuestGroup group in new[] { kill, rescue }) {
			// The group goes through a string and back through the parser, so the test covers
			// parsing as well as the JSON node.
			QuestGroup loaded = QuestGroup.FromJson(JSONNode.Parse(group.AsJson().ToString()));
			Assert.IsType(group.GetType(), loaded);
			Assert.Equal(new[] { group.IsCompleted, group.IsVictory, group.IsValid }, new[] { loaded.IsCompleted, loaded.IsVictory, loaded.IsValid });
			// After loading, the group exposes only its unit ids, which must match the original
			// units in order.
			Assert.Equal(group.Units.Select(u => u.Id), loaded.TempUnitIds);
		}
	}

	[Fact]
	public void KillQuestsNeedEveryUnitDeadAndRescueQuestsEveryHeroRevealed() {
		KillQuestGroup kill = new KillQuestGroup();
		kill.Units.AddRange(new[] { Unit("zombie"), Unit("zombie") });
		kill.Units[0].Health = 0;
		Assert.False(kill.IsCompletionRequirementMet());
		kill.Units[1].Health = 0;
		Assert.True(kill.IsCompletionRequirementMet());
		RescueQuestGroup rescue = new RescueQuestGroup();
		rescue.Units.AddRange(new[] { Unit("druid"), Unit("druid") });
		(rescue.Units[0] as HeroModel).IsRevealed = true;
		Assert.False(rescue.IsCompletionRequirementMet());
		(rescue.Units[1] as HeroModel).IsRevealed = true;
		Assert.True(rescue.IsCompletionRequirementMet());
	}
}
