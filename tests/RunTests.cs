/*
 * Follows whole runs to their end: a boss victory with unlock and score, defeat by running out of
 * turns or by a wiped party, side-quest unlocks carried to the next run, the options menu, debug
 * commands and music. Begin can first save a pref to the prefs file so the game reads it on start.
 * EmptyTile finds a fogged tile with no model. EndDialog expects exactly one defeat or victory
 * dialog.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class RunTests : GameTest {
	void Begin(int seed, int episode = 0, string pref = null) {
		if (pref != null) {
			PlayerPrefs.FilePath = PrefsFile;
			PlayerPrefs.SetInt(pref, 1);
			PlayerPrefs.Save();
		}
		Start(episode, false, seed);
	}

	int EmptyTile() {
		return Tiles.FindIndex(t => t.Model == null && !t.IsRevealed);
	}

	DialogDefeat EndDialog() {
		return Dialogs<DialogDefeat>().Single();
	}

	[Fact]
	public void KillingTheBossWinsUnlocksThenStartsTheNextEpisode() {
		Begin(5);
		Do("send DebugLastFloor");
		int boss = TileWith(m => m.Key == "goblin warlord");
		Tiles[boss].Model.Health = 1;
		Do("tile " + boss);
		Do("tile " + boss);
		Do("AttackButton");
		Assert.Equal("New episode unlocked!", Dialogs<UnlockDialog>().Single().NameText.text);
		Do("OkButton");
		Assert.True(EndDialog().IsVictory);
		// Score for one kill: (MONSTER_KILLED + TURN_REMAINING × turns left) × 1.5, truncated to
		// int.
		int score = (int)((Constants.MONSTER_KILLED + Constants.TURN_REMAINING * TurnsLeft) * 1.5f);
		Assert.Equal("Score: " + score, EndDialog().ScoreText.text);
		Assert.Contains("score " + score + " to leaderboard_episode_1", Social.Reports);
		// Retry after this victory starts episode 1, the one just unlocked.
		Do("RetryButton");
		Assert.Equal(1, Get<int>("_currentEpisodeNumber"));
		Assert.Empty(Dialogs<DialogDefeat>());
	}

	[Fact]
	public void OutOfTurnsOrHeroesLosesThenRetryOrMainMenu() {
		Begin(2, 1);
		// DebugDefeat leaves one turn; revealing the ice elemental uses it up and ends the run
		// with score 0 and a single report.
		Do("send DebugDefeat");
		Assert.Equal("1", Game.TimerText.text);
		int ice = EmptyTile();
		Place<MonsterModel>(ice, "ice elemental");
		Do("tile " + ice);
		Assert.Single(EngineLoop.Objects, o => o.name == "DefeatDialog(Clone)");
		Assert.Single(Social.Reports, r => r.StartsWith("score"));
		Assert.Equal("You ran out of turns.", EndDialog().MessageText.text);
		Assert.Equal("Score: 0", EndDialog().ScoreText.text);
		// Retry restarts the same episode with full turns; after 2 s, OkButton closes the dialog
		// shown on start.
		Do("RetryButton");
		Assert.Empty(Dialogs<DialogDefeat>());
		Assert.Equal(1, Get<int>("_currentEpisodeNumber"));
		Assert.Equal(Constants.TURNS_GIVEN, TurnsLeft);
		Run(2f);
		Do("OkButton");
		int slime = EmptyTile();
		// A volatile slime dealing 99 wipes the party, and pausing after that defeat writes no
		// continue.
		Place<VolatileSlimeModel>(slime, "volatile slime").AbilityDamageAmount = 99;
		Do("tile " + slime);
		Assert.Equal("Your whole party has perished.", EndDialog().MessageText.text);
		Do("pause");
		Assert.False(PlayerPrefs.HasKey("continue"));
		Do("MainMenuButton");
		Assert.False(Program.Running);
	}

	[Fact]
	public void ASideQuestReachingItsGoalUnlocksItsRewardForTheNextRun() {
		PlayerPrefs.FilePath = PrefsFile;
		// The progress recorded here returns false. It is saved before Begin so the run starts
		// with it.
		Assert.False(SaveManager.Instance.AddCompletedQuestCountForQuestWithKey("druid", 4, 0));
		PlayerPrefs.Save();
		Begin(3);
		int druid = EmptyTile();
		Place<DruidModel>(druid, "druid");
		Do("send DebugDefeat");
		// Revealing the druid brings the Circle of Life unlock and a 100 progress report. In the
		// next run every hero's maximum is 2 above its data.
		Do("tile " + druid);
		Assert.Equal("Circle of Life", Dialogs<UnlockDialog>().Single().NameText.text);
		Assert.Contains("progress 100 on achievement_circle_of_life", Social.Reports);
		Begin(3);
		Assert.All(Party, h => Assert.Equal(Data.Instance.ModelByKey(h.Key).MaxHealth + 2, h.MaxHealth));
	}

	[Fact]
	public void OptionsToggleSoundAndMusicResumeAndLeave() {
		Start(0, false, 4, Constants.TUTORIAL_TAP_TO_EXPLORE);
		AudioSource music = Game.GetComponent<AudioSource>();
		// Escape does nothing while the opening tutorial shows; once it is read and closed, escape
		// opens the options.
		Do("escape");
		Assert.Empty(Dialogs<OptionsDialog>());
		ReadTutorials();
		Do("OkButton");
		Do("escape");
		Assert.False(music.isPlaying);
		Do("MusicButton");
		Assert.True(music.isPlaying);
		Assert.Equal(1, PlayerPrefs.GetInt(Constants.PREF_MUSIC));
		Do("MusicButton");
		Assert.False(music.isPlaying);
		Do("SoundButton");
		// Sound off is stored as 0; with a default of 1, an unset pref fails the check.
		Assert.Equal(0, PlayerPrefs.GetInt(Constants.PREF_SOUND, 1));
		Do("ResumeButton");
		Assert.Empty(Dialogs<OptionsDialog>());
		Do("options");
		Do("MainMenuButton");
		Assert.False(Program.Running);
	}

	[Fact]
	public void DebugCommandsSetTurnsHealAndGoToTheBossFloor() {
		Begin(6);
		Do("tile " + EmptyTile());
		Do("send DebugSetTurns");
		Assert.Equal(99, TurnsLeft);
		Assert.Equal("99", Game.TimerText.text);
		Party[0].Health = 1;
		Do("send DebugHealAll");
		Assert.Equal(Party[0].MaxHealth, Party[0].Health);
		Do("send DebugLastFloor");
		Assert.Equal(Data.Instance.LevelModels[0].BossDepth, Game.GetCurrentDepth());
		Assert.Contains(Game.QuestCards, c => c.GetModel().Name == "Goblin Warlord");
	}

	[Fact]
	public void DebugVictoryThenWipeAndRestart() {
		Begin(7);
		Do("send DebugVictory");
		Do("OkButton");
		Assert.True(EndDialog().IsVictory);
		Do("send DebugWipeAndRestart");
		Assert.False(Program.Running);
		Assert.True(SaveManager.Instance.UnlockLevel(1));
	}

	[Fact]
	public void MusicPlaysWhenItsPrefIsOnAndStops() {
		Begin(8, 0, Constants.PREF_MUSIC);
		AudioSource music = Game.GetComponent<AudioSource>();
		// With PREF_MUSIC saved before Start, music plays at once, and StartMusic(false) stops it.
		Assert.True(music.isPlaying);
		Game.StartMusic(false);
		Assert.False(music.isPlaying);
	}
}
