/*
 * Loads the static game data once, on the first access of Instance, and keeps it for the rest of
 * the process. Units are read first: each is created from the type named in its Class entry and
 * filled field by field. Then come the episodes, whose boss and quest types are looked up among
 * those units, then the starting party and the side quests. Lookups by key ignore case and return
 * the first match, or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SimpleJSON;

/// <summary>
/// The game's static data: every unit template, the episodes and the side quests, read once from
/// Resources/data on first use.
/// </summary>
public class Data {
	private static Data _instance;

	public List<UnitModel> AllModels = new List<UnitModel>();
	public List<LevelModel> LevelModels = new List<LevelModel>();
	public List<SideQuestModel> SideQuests = new List<SideQuestModel>();
	public List<string> StartingHeroes;
	public int StartingPartySize;

	public static Data Instance {
		get {
			if (_instance == null) {
				// If the data asset is missing, the cast yields null and reading .text throws.
				_instance = new Data((Resources.Load("data") as TextAsset).text);
			}
			return _instance;
		}
	}

	private Data(string text) {
		JSONNode json = JSONNode.Parse(text);

		JSONNode units = json["Units"];
		for (int i = 0; i < units.Count; i++) {
			// An unknown Class name makes Type.GetType return null, and the instance creation then
			// throws.
			UnitModel model = (UnitModel)Activator.CreateInstance(Type.GetType(units[i]["Class"]));
			model.InitWithJson(units[i]);
			AllModels.Add(model);
		}

		// Levels come after units, because their boss and quest types are resolved with
		// ModelByKey.
		JSONNode levels = json["Levels"];
		for (int i = 0; i < levels.Count; i++) {
			JSONNode l = levels[i];
			LevelModel level = new LevelModel();
			level.Name = l["Name"];
			level.Numeral = l["Numeral"];
			level.SpriteName = l["SpriteName"];
			level.ParticlePrefabName = l["ParticlePrefab"];
			// A key that names no unit leaves BossType null.
			level.BossType = ModelByKey(l["BossType"]);
			level.BossDepth = l["BossDepth"].AsInt;
			level.FloorSpriteName = l["FloorSpriteName"];
			level.FieldBackgroundSpriteName = l["FieldBackgroundSpriteName"];
			level.TileSpriteNames = StringList(l["TileSpriteNames"]);
			level.DoodadSpriteNames = StringList(l["DoodadSpriteNames"]);
			level.QuestTypes = StringList(l["QuestTypes"]).Select(key => ModelByKey(key)).ToList();
			level.AndroidAchievementId = l["AndroidAchievementId"];
			level.iOSAchievementId = l["iOSAchievementId"];
			level.LeaderboardId = l["LeaderboardId"];
			LevelModels.Add(level);
		}

		StartingHeroes = StringList(json["StartingHeroes"]);
		StartingPartySize = json["StartingPartySize"].AsInt;

		JSONNode sideQuests = json["SideQuests"];
		for (int i = 0; i < sideQuests.Count; i++) {
			JSONNode q = sideQuests[i];
			SideQuestModel quest = new SideQuestModel();
			quest.Key = q["Key"];
			quest.Name = q["Name"];
			quest.SpriteName = q["SpriteName"];
			quest.Info = q["Info"];
			quest.Goal = q["Goal"].AsInt;
			// Reward must match a SideQuestReward member name exactly; this Enum.Parse call is
			// case-sensitive and throws otherwise.
			quest.Reward = (SideQuestReward)Enum.Parse(typeof(SideQuestReward), q["Reward"]);
			quest.RewardAmount = q["RewardAmount"].AsInt;
			quest.RewardHeroKey = q["RewardHeroKey"];
			quest.AchievementId = q["AchievementId"];
			SideQuests.Add(quest);
		}
	}

	/// <summary>
	/// Copies each element of a JSON array as a string, keeping the order.
	/// </summary>
	private static List<string> StringList(JSONNode array) {
		List<string> result = new List<string>();
		for (int i = 0; i < array.Count; i++) {
			result.Add(array[i]);
		}
		return result;
	}

	/// <summary>
	/// Returns the shared template itself, not a copy, so changes to the result affect every later
	/// lookup of that key.
	/// </summary>
	public UnitModel ModelByKey(string key) {
		return AllModels.FirstOrDefault(o => string.Equals(o.Key, key, StringComparison.OrdinalIgnoreCase));
	}

	public HeroModel HeroModelByName(string key) {
		return ModelByKey(key) as HeroModel;
	}

	public SideQuestModel SideQuestModelByKey(string key) {
		return SideQuests.FirstOrDefault(o => string.Equals(o.Key, key, StringComparison.OrdinalIgnoreCase));
	}
}
