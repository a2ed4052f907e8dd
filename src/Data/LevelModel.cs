using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// One episode: its look, its quest units, its boss and the floor the boss waits on.
/// </summary>
public class LevelModel {
	public string Name;
	public string Numeral;
	public string SpriteName;
	public string ParticlePrefabName;
	public UnitModel BossType;
	public int BossDepth;
	public string FloorSpriteName;
	public string FieldBackgroundSpriteName;
	public List<string> TileSpriteNames;
	public List<string> DoodadSpriteNames;
	public List<UnitModel> QuestTypes;
	public string AndroidAchievementId;
	public string iOSAchievementId;
	public string LeaderboardId;

	/// <summary>
	/// Looked up in the current scene's PrefabManager each time, since every scene load brings a
	/// new one.
	/// </summary>
	public GameObject ParticlePrefab {
		get {
			return PrefabManager.Instance.Particles.FirstOrDefault(o => o.name == ParticlePrefabName);
		}
	}
}
