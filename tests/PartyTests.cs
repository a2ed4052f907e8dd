/*
 * Plays party management through taps on tiles, party panels and dialog buttons: battles, deaths
 * and handover of the lead, choosing a leader, rescues that join or replace a member, potions and
 * camping. StartBattle and RevealRescue set up a fight or a finished rescue on the seeded floor.
 * Greyed reads a tile's sprite to tell a spent or dead unit. Quests and tallies are read from the
 * game's private fields through Get.
 */
using System.Collections.Generic;
using System.Linq;
using ExtensionMethods;
using UnityEngine;
using Xunit;

/// <summary>
/// Battle, change of leader, rescue, potion and camp, on seed 1 with fresh data (the episode's quest
/// list is shuffled in place): quests Corrosive Slime, Ravenous Ooze and Hunter; party Adventurer
/// (leader), Paladin, Priest.
/// </summary>
public class PartyTests : GameTest {
	List<QuestGroup> Quests {
		get { return Get<List<QuestGroup>>("_quests"); }
	}

	int EmptyTile {
		// First tile with no model, revealed or not; -1 when every tile holds a unit.
		get { return Tiles.FindIndex(t => t.Model == null); }
	}

	bool Greyed(int tile) {
		// Spent or dead units are tinted, so a red channel below 1 marks them.
		return Tiles[tile].Unit.GetComponent<tk2dSprite>().color.r < 1f;
	}

	MonsterModel StartBattle(int health, int attack) {
		int tile = EmptyTile;
		// The ooze is revealed by the first tap. Its stats are set only after that tap, so the
		// reveal cannot alter them, and the second tap opens the battle.
		MonsterModel monster = Place<MonsterModel>(tile, "ravenous ooze");
		Do("tile " + tile);
		monster.Health = health;
		monster.Attack = attack;
		Do("tile " + tile);
		return monster;
	}

	string RevealRescue() {
		// Single fails unless exactly one rescue quest exists. Tapping each of its units reveals
		// them all, which completes the rescue.
		RescueQuestGroup quest = Quests.OfType<RescueQuestGroup>().Single();
		foreach (UnitModel hero in quest.Units) {
			Do("tile " + TileWith(m => m == hero));
		}
		return quest.BaseUnit.Name;
	}

	[Fact]
	public void BattleKillsTheMonsterThenChecksQuestsAndTeaches() {
		Start(0, false, 1, Constants.TUTORIAL_BATTLE_COMPLETE);
		KillQuestGroup quest = Quests.OfType<KillQuestGroup>().First(q => q.BaseUnit.Key == "ravenous ooze");
		// Every other ooze of the kill quest is set dead, so this kill completes the quest.
		quest.Units.Skip(1).ToList().ForEach(u => u.Health = 0);
		UnitModel ooze = quest.Units[0];
		int tile = TileWith(m => m == ooze);
		Do("tile " + tile);
		UnitModel leader = Game.CurrentLeader;
		// With health one above the leader's attack, the first exchange leaves the ooze at 1 and
		// costs the leader 1; the second kills it with no counter-hit.
		ooze.Health = leader.Attack + 1;
		ooze.Attack = 1;
		Do("tile " + tile);
		BattleDialog battle = Dialogs<BattleDialog>().Single();
		Assert.Contains(leader.Name, battle.HeroText.text);
		Assert.Contains(ooze.Name, battle.MonsterText.text);
		Do("AttackButton");
		Assert.Equal(1, ooze.Health);
		Assert.Equal(leader.MaxHealth - 1, leader.Health);
		Do("AttackButton");
		Assert.Empty(Dialogs<BattleDialog>());
		Assert.Equal(leader.MaxHealth - 1, leader.Health);
		Assert.True(Greyed(tile));
		Assert.Equal(1, Get<int>("_monstersKilled"));
		Assert.True(Game.QuestCards[Quests.IndexOf(quest)].DoneMark.activeSelf);
		Assert.Equal(Constants.TUTORIAL_BATTLE_COMPLETE_CONTENT1, Dialogs<TutorialDialog>().Single().ContentText.text);
		Do("tile " + tile);
		Assert.Empty(Dialogs<BattleDialog>());
	}

	[Fact]
	public void FallenHeroGivesWayAndTheLastOneEndsInOneDefeat() {
		Start();
		List<UnitModel> heroes = Party.ToList();
		// A 100/100 ooze kills each fighter in one exchange. The next hero takes over at full
		// health and the battle goes on, and the third exchange ends the run with exactly one
		// defeat dialog.
		StartBattle(100, 100);
		Do("AttackButton");
		Assert.Equal(0, heroes[0].Health);
		Assert.Same(heroes[1], Game.CurrentLeader);
		Assert.Equal(heroes[1].MaxHealth, heroes[1].Health);
		Assert.DoesNotContain(heroes[0], Party);
		Assert.Contains(heroes[1].Name, Dialogs<BattleDialog>().Single().HeroText.text);
		Assert.Empty(Dialogs<DialogDefeat>());
		Do("AttackButton");
		Do("AttackButton");
		Assert.Empty(Party);
		Assert.Empty(Dialogs<BattleDialog>());
		Assert.Single(EngineLoop.Objects, o => o.name == "DefeatDialog(Clone)");
		Assert.Equal("DEFEAT_PERISHED".Localized(), Dialogs<DialogDefeat>().Single().Message);
	}

	[Fact]
	public void MakeLeaderMovesTheLeaderMark() {
		Start();
		Do("party 0");
		// The current leader's own panel offers no MakeLeaderButton.
		Assert.False(Dialogs<DialogChooseLeader>().Single().MakeLeaderButton.gameObject.activeSelf);
		Do("CloseButton");
		Do("party 1");
		Assert.Equal(Party[1].Name, Dialogs<DialogChooseLeader>().Single().NameText.text);
		Do("MakeLeaderButton");
		Assert.Same(Party[1], Game.CurrentLeader);
		Assert.True(Game.PartyMemberInfo[1].LeaderMark.activeSelf);
		Assert.False(Game.PartyMemberInfo[0].LeaderMark.activeSelf);
		Assert.Empty(Dialogs<DialogChooseLeader>());
	}

	[Fact]
	public void InBattleATapSwapsTheFighterUnlessTheExchangeIsLocked() {
		Start();
		StartBattle(100, 1);
		// Before any exchange, a party tap swaps the fighter at once without the chooser dialog.
		Do("party 1");
		Assert.Same(Party[1], Game.CurrentLeader);
		Assert.Empty(Dialogs<DialogChooseLeader>());
		BattleDialog battle = Dialogs<BattleDialog>().Single();
		Assert.Contains(Party[1].Name, battle.HeroText.text);
		battle.AttackButton.SimulateClick();
		// After one exchange the swap is locked: the paladin still fights and took the ooze's 1,
		// and the priest is untouched.
		Do("party 2");
		Assert.Same(Party[1], Game.CurrentLeader);
		Assert.Equal(Party[1].MaxHealth - 1, Party[1].Health);
		Assert.Equal(Party[2].MaxHealth, Party[2].Health);
	}

	[Fact]
	public void RescuedGroupJoinsTheParty() {
		Start();
		string name = RevealRescue();
		Assert.True(Game.QuestCards[Quests.FindIndex(q => q is RescueQuestGroup)].DoneMark.activeSelf);
		Assert.True(Dialogs<JoinPartyDialog>().Single().JoinButton.gameObject.activeSelf);
		// The rescued hero takes the fourth panel, which becomes active.
		Do("JoinButton");
		Assert.Equal(4, Party.Count);
		Assert.Equal(name, Game.PartyMemberInfo[3].DataModel.Name);
		Assert.True(Game.PartyMemberInfo[3].gameObject.activeSelf);
		Assert.Empty(Dialogs<JoinPartyDialog>());
	}

	[Fact]
	public void AHeroJoiningInAFallenHerosSlotTakesOnePotionPerTap() {
		Start();
		// The priest leads and dies to the 100/100 ooze; the ooze is then made harmless and killed
		// so the battle ends.
		Do("party 2");
		Do("MakeLeaderButton");
		MonsterModel monster = StartBattle(100, 100);
		Do("AttackButton");
		monster.Health = 1;
		monster.Attack = 0;
		Do("AttackButton");
		string name = RevealRescue();
		Do("JoinButton");
		// The rescued hero fills panel 2, the fallen priest's slot.
		UnitModel hero = Game.PartyMemberInfo[2].DataModel;
		Assert.Equal(name, hero.Name);
		int attack = hero.Attack;
		int tile = EmptyTile;
		Place<PotionModel>(tile, "strength potion");
		// The first tap reveals the strength potion and the second opens the potion dialog.
		// Tapping panel 2 then gives the potion to the new hero, raising its attack by 1.
		Do("tile " + tile);
		Do("tile " + tile);
		Do("party 2");
		Assert.Equal(attack + 1, hero.Attack);
	}

	[Fact]
	public void FullPartyReplacesTheTappedMemberAndDismissLetsTheHeroGo() {
		Start();
		// The mage joins directly and fills all four slots, so the join dialog hides JoinButton
		// and a party tap replaces that member instead.
		Game.HeroJoined(Data.Instance.ModelByKey("mage"));
		string name = RevealRescue();
		Assert.False(Dialogs<JoinPartyDialog>().Single().JoinButton.gameObject.activeSelf);
		Do("party 0");
		// Tapping panel 0 replaces the leader: the rescued hero takes slot 0, the lead and panel
		// 0's model.
		Assert.Equal(new[] { name, "Paladin", "Priest", "Mage" }, Party.Select(h => h.Name));
		Assert.Same(Party[0], Game.CurrentLeader);
		Assert.Same(Party[0], Game.PartyMemberInfo[0].DataModel);
		Assert.Empty(Dialogs<JoinPartyDialog>());

		Start();
		RevealRescue();
		// DismissButton lets the hero go. The party stays at three, and panel taps open the leader
		// chooser again.
		Do("DismissButton");
		Assert.Empty(Dialogs<JoinPartyDialog>());
		Assert.Equal(3, Party.Count);
		Do("party 1");
		Assert.Single(Dialogs<DialogChooseLeader>());
	}

	[Fact]
	public void PotionGoesToTheTappedHeroOnce() {
		Start();
		int tile = EmptyTile;
		PotionModel potion = Place<PotionModel>(tile, "vitality potion");
		UnitModel hero = Party[1];
		Do("tile " + tile);
		hero.Health = 2;
		Do("tile " + tile);
		// Cancel leaves the potion unused (Health 1) and ready for another tap.
		Do("CancelButton");
		Assert.Empty(Dialogs<PotionDialog>());
		Assert.Equal(1, potion.Health);
		Do("tile " + tile);
		Assert.Single(Dialogs<PotionDialog>());
		Do("party 1");
		// 2 + 3 = 5, and the hero's maximum is now 3 above its data template's.
		Assert.Equal(5, hero.Health);
		Assert.Equal(hero.MaxHealth - 3, Data.Instance.ModelByKey(hero.Key).MaxHealth);
		Assert.True(Greyed(tile));
		Assert.Empty(Dialogs<PotionDialog>());
		// A used potion is greyed and opens no dialog.
		Do("tile " + tile);
		Assert.Empty(Dialogs<PotionDialog>());
	}

	[Fact]
	public void CampHealsThePartyForTenTurnsAndCancelLeavesAll() {
		Start();
		int tile = TileWith(m => m is TentModel);
		Do("tile " + tile);
		Party[0].Health = 1;
		Party[2].Health = 3;
		int turns = TurnsLeft;
		Do("tile " + tile);
		// Cancel leaves health and turns as they were.
		Do("CancelButton");
		Assert.Empty(Dialogs<CampDialog>());
		Assert.Equal(1, Party[0].Health);
		Assert.Equal(turns, TurnsLeft);
		Do("tile " + tile);
		int other = Tiles.FindIndex(t => !t.IsRevealed && t.Model == null);
		Do("RestButton");
		// While the party rests, a tap on another fogged tile answers with the resting message and
		// reveals nothing.
		Assert.StartsWith("The party is resting", Do("tile " + other));
		Assert.False(Tiles[other].IsRevealed);
		Run(4f);
		// After 4 s the rest has healed everyone, spent TIME_TO_CAMP turns and hidden the tent,
		// and a continue keeps the tent hidden.
		Assert.All(Party, h => Assert.Equal(h.MaxHealth, h.Health));
		Assert.Equal(turns - Constants.TIME_TO_CAMP, TurnsLeft);
		Assert.False(Tiles[tile].Unit.activeSelf);
		Do("tile " + other);
		Assert.True(Tiles[other].IsRevealed);
		Do("tile " + tile);
		Assert.Empty(Dialogs<CampDialog>());
		Do("pause");
		Start(0, true);
		Assert.False(Tiles[tile].Unit.activeSelf);
	}
}
