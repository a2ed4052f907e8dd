/*
 * Starts a new run and checks that the goal dialog names the first level's boss. It then checks
 * the first floor: 25 hidden tiles, one stair, one tent, two potions, three quests and a
 * three-hero party led by its first member, with the tutorial dialog blocking tile taps.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class StartTests : GameTest {
	[Fact]
	public void NewRunShowsTheGoalThenBuildsTheFirstFloor() {
		Program.Start(0, false, 3, PrefsFile);
		Run(0.5f);
		Assert.Contains(Data.Instance.LevelModels[0].BossType.Name, Dialogs<GoalDialog>().Single().GoalText.text);
		Run(5f);
		Assert.Equal(25, Tiles.Count);
		Assert.All(Tiles, t => Assert.False(t.IsRevealed));
		Assert.Equal(3, Get<System.Collections.Generic.List<QuestGroup>>("_quests").Count);
		Assert.Single(Tiles, t => t.Model is StairModel);
		Assert.Single(Tiles, t => t.Model is TentModel);
		Assert.Equal(2, Tiles.Count(t => t.Model is PotionModel));
		Assert.Equal(3, Party.Count);
		Assert.Same(Party[0], Game.CurrentLeader);
		Assert.Equal("Tap tiles to explore", Dialogs<TutorialDialog>().Single().ContentText.text);
		Assert.StartsWith("A dialog is open", Do("tile 0"));
		Assert.False(Tiles[0].IsRevealed);
	}
}
