using UnityEngine;

/// <summary>
/// Reports achievements and scores to the platform's social service.
/// </summary>
public static class SocialWrapper {
	/// <summary>
	/// With an empty id the side quest's own achievement is reported.
	/// </summary>
	public static void UnlockAchievement(string id, SideQuestModel sideQuest) {
		if (string.IsNullOrEmpty(id)) {
			id = sideQuest.AchievementId;
		}
		Social.ReportProgress(id, 100.0, success => {});
	}

	public static void PostScore(int score, LevelModel level) {
		Social.ReportScore(score, level.LeaderboardId, success => {});
	}
}
