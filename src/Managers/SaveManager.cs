/*
 * Keeps progress between runs in PlayerPrefs: one flag per unlocked episode index and one counter
 * per lowercased unit key. Side quest rewards are never stored; each getter recomputes them by
 * filtering Data.Instance.SideQuests for counters at or above their goal and summing the reward
 * amounts. UnlockLevel and AddCompletedQuestCountForQuestWithKey only set values, which reach disk
 * when Save or WipeSave calls PlayerPrefs.Save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Progress kept between runs in PlayerPrefs: unlocked episodes and the kills and rescues counted
/// per unit key. A side quest's reward holds once its count reaches the goal.
/// </summary>
public class SaveManager {
	private static SaveManager _instance;

	private const string UnlockedLevelPrefix = "SAVE_LEVEL_UNLOCKED_";
	private const string QuestCountPrefix = "SAVE_QUEST_COUNT_";
	private const int MaxPartySize = 4;

	public static SaveManager Instance {
		get {
			if (_instance == null) {
				_instance = new SaveManager();
			}
			return _instance;
		}
	}

	/// <summary>
	/// Lowercasing makes "Goblin" and "goblin" share one counter.
	/// </summary>
	private static string QuestCountKey(string key) {
		return QuestCountPrefix + key.ToLower();
	}

	private List<SideQuestModel> CompletedSideQuests() {
		// A counter never written reads as 0 here.
		return Data.Instance.SideQuests.Where(o => PlayerPrefs.GetInt(QuestCountKey(o.Key)) >= o.Goal).ToList();
	}

	private int RewardTotal(SideQuestReward reward) {
		return CompletedSideQuests().Where(o => o.Reward == reward).Sum(o => o.RewardAmount);
	}

	public List<string> GetListOfUnlockedHeroNames() {
		// A new list, so adding rewarded heroes leaves Data's StartingHeroes as it was; a hero
		// already present is not added twice.
		List<string> result = new List<string>(Data.Instance.StartingHeroes);
		foreach (SideQuestModel quest in CompletedSideQuests()) {
			if (quest.Reward == SideQuestReward.Hero && !result.Contains(quest.RewardHeroKey)) {
				result.Add(quest.RewardHeroKey);
			}
		}
		return result;
	}

	public int GetPartySize() {
		// With a starting size of 2 and PartySlot rewards of 1 and 2, the sum 5 is capped to 4.
		return Math.Min(MaxPartySize, Data.Instance.StartingPartySize + RewardTotal(SideQuestReward.PartySlot));
	}

	public int GetBonusTurns() {
		return RewardTotal(SideQuestReward.Turns);
	}

	public int GetBonusLife() {
		return RewardTotal(SideQuestReward.Life);
	}

	public int GetBonusAttack() {
		return RewardTotal(SideQuestReward.Attack);
	}

	public bool UnlockLevel(int index) {
		string key = UnlockedLevelPrefix + index;
		// True only the first time an index is unlocked.
		if (PlayerPrefs.HasKey(key)) {
			return false;
		}
		PlayerPrefs.SetInt(key, 1);
		return true;
	}

	/// <summary>
	/// True only for the call that brings the count of the side quest with this key to its goal.
	/// </summary>
	public bool AddCompletedQuestCountForQuestWithKey(string key, int count, int episode) {
		int before = PlayerPrefs.GetInt(QuestCountKey(key));
		int after = before + count;
		PlayerPrefs.SetInt(QuestCountKey(key), after);
		SideQuestModel quest = Data.Instance.SideQuestModelByKey(key);
		// With Goal 10: before 8, count 3 gives 11 and true; the next call starts at 11 and gives
		// false.
		return quest != null && before < quest.Goal && after >= quest.Goal;
	}

	public void Save() {
		PlayerPrefs.Save();
	}

	public void WipeSave() {
		// Deletes episode flags below LevelModels.Count and counters for keys in AllModels.
		for (int i = 0; i < Data.Instance.LevelModels.Count; i++) {
			PlayerPrefs.DeleteKey(UnlockedLevelPrefix + i);
		}
		foreach (UnitModel model in Data.Instance.AllModels) {
			PlayerPrefs.DeleteKey(QuestCountKey(model.Key));
		}
		PlayerPrefs.DeleteKey("continue");
		PlayerPrefs.Save();
	}
}
