/// <summary>
/// What a side quest gives once its goal is reached.
/// </summary>
public enum SideQuestReward {
	Hero,
	PartySlot,
	Turns,
	Life,
	Attack
}

/// <summary>
/// A goal of Goal kills or rescues of the units with Key, counted over all runs. Also carries the
/// text of an episode unlock, where only Name, SpriteName and Info are set.
/// </summary>
public class SideQuestModel {
	public string Key;
	public string Name;
	public string SpriteName;
	public string Info;
	public int Goal;
	public SideQuestReward Reward;
	public int RewardAmount;
	public string RewardHeroKey;
	public string AchievementId;
}
