/*
 * Drives whole floors through taps, debug commands and frames to check exploring, stairs and key,
 * quest cards, hero speech, saving and continuing, the dialog stack, the ERASE mesh effect and
 * unit creation. Each test starts a seeded game with Start and feeds input through Do, then reads
 * tiles, party and private GameManager fields. Set writes such fields by reflection so a test can
 * jump straight to a given state. State flattens everything a continue must restore into one
 * string. SaveAndContinue takes it before a pause and restart so it can be compared after, and any
 * field the save drops shows up as a mismatch.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ExtensionMethods;
using UnityEngine;
using Xunit;

/// <summary>
/// Exploring, key and stairs, quest info, hero speech, the save, the dialog stack, mesh sway and
/// units, on seed 1: tiles 0-6 empty, potion on 7, stairs on 8, Ravenous Ooze on 14, Corrosive
/// Slimes on 16 and 21, Hunter (the rescue quest) on 20, tent on 24; party Adventurer (leader),
/// Paladin, Priest.
/// </summary>
public class FloorTests : GameTest {
	void Set(string field, object value) {
		// The named non-public instance field of GameManager is set on the running game; a
		// misspelt name makes GetField return null and SetValue then throws.
		typeof(GameManager).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Game, value);
	}

	List<string> Tutorials {
		// Gives the first content page of every live TutorialDialog that has content, in engine
		// object order.
		get { return EngineLoop.Objects.Select(o => o.GetComponent<TutorialDialog>()).Where(d => d != null && d.Content != null).Select(d => (string)d.Content[0]).ToList(); }
	}

	List<tk2dSprite> Locks(Tile tile) {
		// Inactive children are included, so a hidden lock still counts; a locked stairs tile
		// carries one sprite named unit_lock.
		return tile.Unit.GetComponentsInChildren<tk2dSprite>(true).Where(s => s.CurrentSpriteName == "unit_lock").ToList();
	}

	void Kill(MonsterModel monster) {
		// At 1 health, any leader attack of 1 or more kills the monster in one hit.
		monster.Health = 1;
		Game.Attack(Game.CurrentLeader, monster);
	}

	/// <summary>
	/// What a continue must bring back: tiles, units, locks, party, leader, quests, cards, key,
	/// turns and tallies.
	/// </summary>
	string State() {
		// Per tile: revealed flag, model JSON (empty without a model), unit active, sprite red
		// channel (below 1 when greyed), animator playing, and lock count. After the tiles come
		// party JSON, leader index, quest JSON, card names with done and valid flags, side-quest
		// counts, key, timer text, then the tallies and depth.
		return string.Join("|", Tiles.Select(t => t.IsRevealed + (t.Model == null ? "" : t.Model.ToJson().ToString()) + t.Unit.activeSelf + t.Unit.GetComponent<tk2dSprite>().color.r + t.Unit.GetComponent<tk2dSpriteAnimator>().IsPlaying + Locks(t).Count))
			+ string.Join(",", Party.Select(h => h.ToJson().ToString())) + Party.IndexOf(Game.CurrentLeader)
			+ string.Join(",", Get<List<QuestGroup>>("_quests").Select(q => q.AsJson().ToString()))
			+ string.Join(",", Game.QuestCards.Select(c => c.GetModel().Name + c.DoneMark.activeSelf + c.IsValid))
			+ string.Join(",", Get<Dictionary<string, int>>("_sideQuestsCompleted")) + Game._haveKey + Game.TimerText.text
			+ string.Join(",", TurnsLeft, Get<int>("_heroesRescued"), Get<int>("_monstersKilled"), Get<int>("_questsCompleted"), Game.GetCurrentDepth());
	}

	string SaveAndContinue() {
		// Pausing writes the save, and State is taken before the restart so it describes the saved
		// game.
		Do("pause");
		string saved = State();
		Start(0, true);
		// Start(0, true) continues from the save, and the continue key is gone once loaded.
		Assert.False(PlayerPrefs.HasKey("continue"));
		return saved;
	}

	[Fact]
	public void TappingAFoggedTileRevealsItForATurnWithAStep() {
		Start();
		// Clearing the log first means the step sound found below came from this tap.
		AudioSource.Log.Clear();
		Do("tile 0");
		Assert.True(Tiles[0].IsRevealed);
		Assert.False(Tiles[0].Fog.activeSelf);
		Assert.Equal(Constants.TURNS_GIVEN - 1, TurnsLeft);
		Assert.Contains(AudioSource.Log, s => s.StartsWith("SoundStep"));
	}

	[Fact]
	public void EachRevealShowsWhatItFindsAndItsTutorialOnce() {
		Start(0, false, 1, Constants.TUTORIAL_MONSTER_DISCOVERED, Constants.TUTORIAL_HERO_DISCOVERED, Constants.TUTORIAL_STAIRS_DISCOVERED, Constants.TUTORIAL_CAMPSITE, Constants.TUTORIAL_CHANGE_LEADER, Constants.TUTORIAL_VIEW_QUEST_INFO, Constants.TUTORIAL_COMPLETE);
		UnitModel leader = Game.CurrentLeader;
		SpiderModel spider = Place<SpiderModel>(0, "spider");
		Place<SpiderModel>(1, "spider");
		Place<HeroModel>(2, "druid");
		// The second spider shows no tutorial because the monster tutorial was already seen; the
		// stairs and the tent each bring their own.
		string[] pages = { Constants.TUTORIAL_MONSTER_DISCOVERED_CONTENT1, null, Constants.TUTORIAL_HERO_DISCOVERED_CONTENT1, Constants.TUTORIAL_STAIRS_DISCOVERED_CONTENT1, Constants.TUTORIAL_CAMPSITE_CONTENT1 };
		int[] tiles = { 0, 1, 2, 8, 24 };
		for (int i = 0; i < tiles.Length; i++) {
			Do("tile " + tiles[i]);
			Assert.Equal(pages[i] == null ? new string[0] : new[] { pages[i] }, Tutorials);
			ReadTutorials();
		}
		Assert.Equal(Constants.TURNS_GIVEN - 3, TurnsLeft);
		// Two spider reveals each cost the leader AbilityDamageAmount.
		Assert.Equal(leader.MaxHealth - 2 * spider.AbilityDamageAmount, leader.Health);
		Assert.Equal(1, Get<int>("_heroesRescued"));
		// The stairs are still locked after their reveal, so one lock sprite remains.
		Assert.Single(Locks(Tiles[8]));
		int next = 3;
		foreach (string page in new[] { Constants.TUTORIAL_CHANGE_LEADER_CONTENT1, Constants.TUTORIAL_VIEW_QUEST_INFO_CONTENT1, Constants.TUTORIAL_COMPLETE_CONTENT1 }) {
			// _timeRemaining becomes 86, 71 and 56 (131 − 15 × 3, 4, 5) before tiles 3, 4 and 5
			// are tapped, and each tap shows the next tutorial: change leader, quest info,
			// complete.
			Set("_timeRemaining", 131 - 15 * next);
			Do("tile " + next++);
			Assert.Equal(new[] { page }, Tutorials);
			ReadTutorials();
		}
	}

	[Fact]
	public void ADialogShownInTheLastFrameHasStartedBeforeTheScreenOrATap() {
		// Starts the program directly and runs 5 s so the opening tutorials appear. It then reads
		// them, reveals the ooze on 14 and a slime on 16, makes the paladin leader and attacks
		// three times.
		Program.Start(0, false, 1, PrefsFile);
		Run(5f);
		foreach (string command in "NextButton,OkButton,tile 14,NextButton,NextButton,tile 16,party 1,MakeLeaderButton,tile 14,AttackButton,AttackButton,AttackButton".Split(',')) {
			Do(command);
		}
		// The tutorial raised by the last attack must already show its first page and advance on
		// NextButton.
		Assert.StartsWith("Stairs are locked", Dialogs<TutorialDialog>().Single().ContentText.text);
		Do("NextButton");
		Assert.StartsWith("Some enemies will drop keys", Dialogs<TutorialDialog>().Single().ContentText.text);
	}

	[Fact]
	public void TheLastMonsterDropsTheKeyThatUnlocksTheStairsToTheNextFloor() {
		Start();
		// The first tap reveals the stairs. A click on the revealed, still locked stairs then
		// plays DoorLocked and opens a NoKeyDialog.
		Do("tile 8");
		Tiles[8].GetComponent<tk2dUIItem>().SimulateClick();
		Run(0.5f);
		Assert.Contains("DoorLocked", AudioSource.Log);
		Assert.Single(Dialogs<NoKeyDialog>());
		// With every other monster dead, the last one's death always drops the key.
		Tiles[16].Model.Health = 0;
		Tiles[21].Model.Health = 0;
		Kill((MonsterModel)Tiles[14].Model);
		// Two seconds of frames let the key reach the party, the door sound play and the lock
		// sprite fade to alpha 0.
		Run(2f);
		Assert.True(Game._haveKey);
		Assert.Contains("DoorOpened", AudioSource.Log);
		Assert.Equal(0f, Locks(Tiles[8]).Single().color.a);
		List<QuestGroup> quests = Get<List<QuestGroup>>("_quests");
		// Tapping the open stairs descends: depth 1, a new quest list, 25 fogged tiles and the key
		// spent.
		Do("tile 8");
		Assert.Equal(1, Game.GetCurrentDepth());
		Assert.NotSame(quests, Get<List<QuestGroup>>("_quests"));
		Assert.Equal(25, Tiles.Count);
		Assert.All(Tiles, t => Assert.False(t.IsRevealed));
		Assert.False(Game._haveKey);
	}

	[Fact]
	public void TheBossFloorHasNoStairsAndItsMonstersDropNoKey() {
		Start();
		Do("send DebugLastFloor");
		// DebugLastFloor jumps to the episode's BossDepth, a floor with no stairs.
		Assert.Equal(Data.Instance.LevelModels[0].BossDepth, Game.GetCurrentDepth());
		Assert.DoesNotContain(Tiles, t => t.Model is StairModel);
		List<MonsterModel> monsters = Tiles.Select(t => t.Model).OfType<MonsterModel>().ToList();
		// Every monster is dead before the last kill, the case where a normal floor drops the key;
		// here no key follows and no unit_key sprite exists.
		monsters.ForEach(m => m.Health = 0);
		Kill(monsters[0]);
		Run(2f);
		Assert.False(Game._haveKey);
		Assert.DoesNotContain(EngineLoop.Objects, o => o.GetComponent<tk2dSprite>() != null && o.GetComponent<tk2dSprite>().CurrentSpriteName == "unit_key");
	}

	[Fact]
	public void AQuestCardShowsItsUnitFormationAndReward() {
		Start();
		UnitModel unit = Game.QuestCards[1].GetModel();
		Do("quest 1");
		QuestInfoDialog info = Dialogs<QuestInfoDialog>().Single();
		Assert.Equal(unit.Name, info.NameText.text);
		// Pattern cells equal to 1 print as # and all others as ., in Pattern order once the line
		// breaks are removed.
		Assert.Equal(string.Concat(unit.Pattern.Select(p => p == 1 ? '#' : '.')), info.FormationText.text.Replace("\n", ""));
		Assert.Contains(Constants.QUEST_COMPLETE.ToString(), info.RewardText.text);
	}

	[Fact]
	public void ATappedHeroSpeaksAboveItselfKeptOnScreen() {
		Start();
		// Druids on tiles 0, 2 and 4 are each tapped twice, once to reveal and once to speak. The
		// bubble sits 50 up and 25 lower in z, shifted 92 right for tile 0 and 92 left for tile 4
		// so it stays on screen.
		int[] shift = { 92, 0, -92 };
		for (int i = 0; i < 3; i++) {
			HeroModel hero = Place<HeroModel>(2 * i, "druid");
			Do("tile " + 2 * i);
			Do("tile " + 2 * i);
			Vector3 p = Tiles[2 * i].transform.position;
			Assert.Equal("HERO_SPEECH".Localized(), HeroSpeech.Instance.MessageText.text);
			Assert.Equal(new Vector3(p.x + shift[i], p.y + 50, p.z - 25), HeroSpeech.Instance.transform.position);
			hero.SetRescued(true);
		}
		Run(1f);
		// A second after the last rescue, tapping tile 4 leaves the bubble's text empty.
		Do("tile 4");
		Assert.Equal("", HeroSpeech.Instance.MessageText.text);
	}

	[Fact]
	public void ContinuingRestoresTheFloorPartyQuestsAndTallies() {
		Start();
		// Reveals the stairs, ooze and hunter, lets the hunter join and reveals tile 0. The ooze
		// is then killed, tile 1 revealed, the paladin hurt and the lead given to the priest, so
		// the save covers four heroes, a kill, locked stairs and a changed leader.
		foreach (string command in new[] { "tile 8", "tile 14", "tile 20", "JoinButton", "tile 0" }) {
			Do(command);
		}
		Kill((MonsterModel)Tiles[14].Model);
		Do("tile 1");
		Party[1].Health -= 3;
		Game.MakeLeader(Party[2]);
		Assert.Equal(4, Party.Count);
		Assert.Equal(1, Get<int>("_monstersKilled"));
		Assert.Single(Locks(Tiles[8]));
		Assert.Equal(SaveAndContinue(), State());
	}

	[Fact]
	public void ASaveOnTheBossFloorContinuesThere() {
		Start();
		Do("send DebugLastFloor");
		Do("tile 0");
		// The boss floor's depth and its victory quest must come back as well.
		Assert.Equal(SaveAndContinue(), State());
		Assert.Equal(Data.Instance.LevelModels[0].BossDepth, Game.GetCurrentDepth());
		Assert.Contains(Get<List<QuestGroup>>("_quests"), q => q.IsVictory);
	}

	[Fact]
	public void AVolatileSlimeBlastThatKillsAHeroStillFinishesTheReveal() {
		Start();
		VolatileSlimeModel slime = Place<VolatileSlimeModel>(0, "volatile slime");
		UnitModel paladin = Party[1], priest = Party[2];
		Game.MakeLeader(paladin);
		// The adventurer at 1 dies to the slime's blast on reveal. The reveal still completes and
		// costs one turn, and the other two each lose AbilityDamageAmount.
		Party[0].Health = 1;
		Do("tile 0");
		Assert.True(Tiles[0].IsRevealed);
		Assert.Equal(Constants.TURNS_GIVEN - 1, TurnsLeft);
		Assert.Equal(new[] { paladin, priest }, Party);
		Assert.Equal(paladin.MaxHealth - slime.AbilityDamageAmount, paladin.Health);
		Assert.Equal(priest.MaxHealth - slime.AbilityDamageAmount, priest.Health);
	}

	[Fact]
	public void OnlyTheTopDialogShowsAndDestroyingItBringsBackTheOneBelow() {
		Start();
		List<BaseDialog> dialogs = new[] { PrefabManager.Instance.GoalDialog, PrefabManager.Instance.UnlockDialog, PrefabManager.Instance.MenuDialog }.Select(p => (UnityEngine.Object.Instantiate(p) as GameObject).GetComponent<BaseDialog>()).ToList();
		DialogManager.Instance.AddDialog(dialogs[0]);
		DialogManager.Instance.AddDialog(dialogs[1]);
		Run(0.1f);
		// Only the top dialog counts as shown, so each check expects exactly one.
		DialogManager.Instance.AddDialog(dialogs[2]);
		Run(1f);
		Assert.Equal(new[] { dialogs[2] }, Dialogs<BaseDialog>());
		// DismissCurrentDialog(true) removes the menu's object from the engine and brings back the
		// unlock dialog below it.
		DialogManager.Instance.DismissCurrentDialog(true);
		Run(1f);
		Assert.Equal(new[] { dialogs[1] }, Dialogs<BaseDialog>());
		Assert.DoesNotContain(dialogs[2].gameObject, EngineLoop.Objects);
		DialogManager.Instance.DismissCurrentDialog(true);
		Run(0.1f);
		// A dialog added after a dismissal goes on top of the same stack, and dismissing it
		// returns to the goal dialog at the bottom.
		BaseDialog added = (UnityEngine.Object.Instantiate(PrefabManager.Instance.MenuDialog) as GameObject).GetComponent<BaseDialog>();
		DialogManager.Instance.AddDialog(added);
		Run(1f);
		Assert.Equal(new[] { added }, Dialogs<BaseDialog>());
		DialogManager.Instance.DismissCurrentDialog(true);
		Run(1f);
		Assert.Equal(new[] { dialogs[0] }, Dialogs<BaseDialog>());
		// Dismissing the last dialog leaves none shown.
		DialogManager.Instance.DismissCurrentDialog();
		Run(1f);
		Assert.Empty(Dialogs<BaseDialog>());
	}

	[Fact]
	public void EraseSwaysVerticesZeroAndTwoAlongASine() {
		Mesh mesh = new Mesh { vertices = new Vector3[4] };
		GameObject o = new GameObject("Mesh");
		o.AddComponent<MeshFilter>().mesh = mesh;
		o.AddComponent<ERASE>();
		float peak = 0;
		// 63 frames of 0.05 s cover 3.15 s, just past π. The bounds accept one rise to a peak near
		// 90 and a return near 0, with vertices 0 and 2 moving together and vertex 1 left at zero.
		for (int i = 0; i < 63; i++) {
			EngineLoop.Frame(0.05f);
			peak = Mathf.Max(peak, mesh.vertices[0].y);
			Assert.Equal(mesh.vertices[0], mesh.vertices[2]);
		}
		Assert.InRange(peak, 85f, 95f);
		Assert.InRange(mesh.vertices[0].y, -5f, 5f);
		Assert.Equal(Vector3.zero, mesh.vertices[1]);
	}

	[Fact]
	public void CreateUnitWithBehaviorGivesANewUnitCarryingIt() {
		Start();
		// The result is a new unit object carrying an Archer component rather than the prefab; a
		// type that is not a unit behavior gives null.
		Unit unit = Unit.CreateUnitWithBehavior(typeof(Archer));
		Assert.IsType<Archer>(unit);
		Assert.NotSame(PrefabManager.Instance.Unit, unit.gameObject);
		Assert.Null(Unit.CreateUnitWithBehavior(typeof(tk2dSpriteAnimator)));
	}
}
