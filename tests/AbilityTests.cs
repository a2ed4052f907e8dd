/*
 * Pins down the special abilities of heroes and monsters on a seeded episode-0 floor that Begin
 * empties, so each test places exactly the units it needs. Units go onto tiles with Place and are
 * revealed by a tap through Reveal. Fights go either straight through Game.Attack or through the
 * battle dialog, by tapping a revealed monster and pressing AttackButton. Checks read party health
 * in order through Health, along with the turn counter and the game's tallies through Get. A hero
 * who dies leaves Party, so later arrays are shorter. Expected numbers start from the full maxima
 * seen here: paladin 12, adventurer 10, priest 8.
 */
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using UnityEngine;
using Xunit;

public class AbilityTests : GameTest {
	/// <summary>
	/// A new run of episode 0 on an emptied floor, the key already held, with these three heroes,
	/// the first leading.
	/// </summary>
	void Begin(params string[] heroes) {
		Start(0, false, 7);
		// Removing every tile's model leaves an empty floor, so nothing reacts to a reveal except
		// what a test places.
		foreach (Tile tile in Tiles) {
			tile.SetModel(null);
		}
		Game._haveKey = true;
		for (int i = 0; i < heroes.Length; i++) {
			// Each hero is a fresh Copy from the data, bound by SetDataModel to the panel in the
			// same slot.
			Party[i] = Data.Instance.ModelByKey(heroes[i]).Copy();
			Game.PartyMemberInfo[i].SetDataModel(Party[i]);
		}
		// MakeLeader runs once all slots are filled, so the first hero named leads.
		Game.MakeLeader(Party[0]);
	}

	T Reveal<T>(int tile, string key) where T : UnitModel {
		// The unit is placed unrevealed and its tile is then tapped, so the reveal runs through
		// the same path as a player's tap and any on-reveal effect fires.
		T unit = Place<T>(tile, key);
		Do("tile " + tile);
		return unit;
	}

	int[] Health() {
		// Only heroes still in the party are listed, in party order; a fallen hero drops out and
		// the array shrinks.
		return Party.Select(h => h.Health).ToArray();
	}

	[Fact]
	public void JsonRoundTripKeepsEachKindsState() {
		HeroModel hero = (HeroModel)Data.Instance.ModelByKey("priest").Copy();
		PotionModel potion = (PotionModel)Data.Instance.ModelByKey("vitality potion").Copy();
		// Drinking the vitality potion lifts the priest's maximum from 8 to 11 and spends the
		// potion, leaving its Health at 0; both must survive the round trip.
		potion.UseOn(hero);
		hero.SetRescued(true);
		hero.IsRevealed = true;
		hero.Health = 2;
		hero.Attack = 5;
		MonsterModel monster = (MonsterModel)Data.Instance.ModelByKey("lich").Copy();
		monster.HasKey = true;
		monster.Health = 0;
		TentModel tent = new TentModel();
		tent.IsExhausted = true;
		List<UnitModel> back = new List<UnitModel>();
		foreach (UnitModel unit in new UnitModel[] { hero, monster, potion, tent }) {
			// Each copy starts from the template of the same key and is then overwritten from the
			// JSON text, so only what ToJson writes can come back; type and Id must match the
			// original.
			UnitModel copy = Data.Instance.ModelByKey(unit.Key).Copy();
			copy.InitWithJson(JSONNode.Parse(unit.ToJson().ToString()));
			Assert.IsType(unit.GetType(), copy);
			Assert.Equal(unit.Id, copy.Id);
			back.Add(copy);
		}
		HeroModel h = (HeroModel)back[0];
		Assert.True(h.IsRescued && h.IsRevealed);
		// 2 and 5 were set by hand, and 11 is the priest's 8 plus the potion's 3.
		Assert.Equal(new[] { 2, 11, 5 }, new[] { h.Health, h.MaxHealth, h.Attack });
		Assert.True(((MonsterModel)back[1]).HasKey);
		Assert.Equal(0, back[1].Health);
		Assert.Equal(0, back[2].Health);
		Assert.True(((TentModel)back[3]).IsExhausted);
	}

	[Fact]
	public void EachDeathIsCountedOnce() {
		Begin("adventurer", "paladin", "priest");
		UnitModel adventurer = Party[0], paladin = Party[1], priest = Party[2];
		MonsterModel skeleton = Reveal<MonsterModel>(0, "skeleton");
		adventurer.Health = 2;
		priest.Health = 1;
		paladin.Health = 1;
		// Two skeleton hits finish the paladin at 1, who leaves Party; the two survivors then read
		// 7 and 6.
		Game.Attack(skeleton, paladin);
		Game.Attack(skeleton, paladin);
		Assert.Equal(new[] { 7, 6 }, Health());
		Assert.DoesNotContain(paladin, Party);

		// Of these two attacks on the skeleton, at most one may count: the kill tally and the
		// skeleton side-quest count both end at 1.
		Game.Attack(adventurer, skeleton);
		Game.Attack(adventurer, skeleton);
		Assert.Equal(1, Get<int>("_monstersKilled"));
		Assert.Equal(1, Get<Dictionary<string, int>>("_sideQuestsCompleted")["skeleton"]);

		Reveal<MonsterModel>(1, "orc shaman");
		// With the priest at 0 and the adventurer at 1, this battle ends the run; however many
		// heroes fall together, exactly one score report may be sent.
		adventurer.Health = 1;
		priest.Health = 0;
		Do("tile 1");
		Do("AttackButton");
		Assert.Single(Social.Reports, r => r.StartsWith("score"));
	}

	[Fact]
	public void AFighterFelledByADyingMonstersBlastLeavesThePartyToo() {
		Begin("adventurer", "priest", "hunter");
		UnitModel hunter = Party[2];
		// The zombie has 1 health, so the leader's attack kills it. Its death takes 1 from every
		// hero (12/10/8 to 11/9/7 in DyingMonstersStrikeBack), which fells both heroes at 1 and
		// leaves the hunter alone and leading.
		Reveal<ZombieModel>(0, "zombie").Health = 1;
		Party[0].Health = 1;
		Party[1].Health = 1;
		Do("tile 0");
		Do("AttackButton");
		Assert.Equal(new[] { hunter }, Party);
		Assert.Same(hunter, Game.CurrentLeader);
	}

	[Fact]
	public void AHeroFelledBesideTheFighterLeavesTheLeaderInPlace() {
		Begin("adventurer", "priest", "paladin");
		UnitModel paladin = Party[2];
		// The paladin is made leader through its panel and MakeLeaderButton, as a player would do
		// it.
		Do("party 2");
		Do("MakeLeaderButton");
		Reveal<ZombieModel>(0, "zombie").Health = 1;
		Party[1].Health = 1;
		Do("tile 0");
		Do("AttackButton");
		// Only the priest falls to the zombie's death blast. The paladin keeps the lead, and the
		// mark stays on panel 2 even though the paladin is now second in Party.
		Assert.Equal(2, Party.Count);
		Assert.Same(paladin, Game.CurrentLeader);
		Assert.True(Game.PartyMemberInfo[2].LeaderMark.activeSelf);
	}

	[Fact]
	public void RevealedMonstersActOnTheParty() {
		Begin("paladin", "adventurer", "priest");
		int turns = TurnsLeft;
		// Siren: the leading paladin keeps 12, while the adventurer and priest (10 + 8 = 18) lose
		// 2 between them.
		Reveal<MonsterModel>(0, "siren");
		Assert.Equal(12, Party[0].Health);
		Assert.Equal(2, 18 - Party[1].Health - Party[2].Health);
		Game.DebugHealAll();
		Party[2].Health = 5;
		// Merlord takes the priest from 5 to 3 and leaves the others full: {12, 10, 3}.
		Reveal<MonsterModel>(1, "merlord");
		Assert.Equal(new[] { 12, 10, 3 }, Health());
		Game.DebugHealAll();
		Reveal<MonsterModel>(2, "frost totem");
		// The frost totem removes 4 of the full 30 in all, at least 2 of them from the paladin.
		Assert.Equal(4, 30 - Health().Sum());
		Assert.True(Party[0].Health <= 10);
		Game.DebugHealAll();
		Reveal<MonsterModel>(3, "ice elemental");
		// Five turns are gone over the four reveals made since the count was taken.
		Assert.Equal(turns - 5, TurnsLeft);
		// No heal follows from here on, starting at 12/10/8. The snowclops takes 2 from the
		// paladin, the spider 1 more, and the volatile slime 1 from each hero; the mummy then
		// lowers the paladin's maximum from 12 to 11.
		Reveal<MonsterModel>(4, "snowclops");
		Assert.Equal(new[] { 10, 10, 8 }, Health());
		Reveal<MonsterModel>(5, "spider");
		Assert.Equal(new[] { 9, 10, 8 }, Health());
		Reveal<MonsterModel>(6, "volatile slime");
		Assert.Equal(new[] { 8, 9, 7 }, Health());
		Reveal<MonsterModel>(7, "mummy");
		Assert.Equal(11, Party[0].MaxHealth);

		// Once the siren and merlord are killed, the ooze reveals with 8 health and a maximum of
		// 8.
		Tiles[0].Model.TakeDamage(null, 99);
		Tiles[1].Model.TakeDamage(null, 99);
		MonsterModel ooze = Reveal<MonsterModel>(8, "ravenous ooze");
		Assert.Equal(new[] { 8, 8 }, new[] { ooze.Health, ooze.MaxHealth });

		UnitModel paladin = Party[0];
		paladin.Health = 5;
		// A plant revealed while the leader has 5 leaves it at 5, but one revealed at 4 removes
		// the leader from the party and the lead passes on.
		Reveal<MonsterModel>(9, "plant");
		Assert.Equal(5, paladin.Health);
		paladin.Health = 4;
		Reveal<MonsterModel>(10, "plant");
		Assert.DoesNotContain(paladin, Party);
		Assert.NotSame(paladin, Game.CurrentLeader);
	}

	[Fact]
	public void HitLichAndDjinnHurtTheWholeParty() {
		Begin("paladin", "adventurer", "priest");
		UnitModel paladin = Party[0], adventurer = Party[1], priest = Party[2];
		MonsterModel lich = Reveal<MonsterModel>(0, "lich");
		// The priest's maximum is cut to 1. The lich's hit lowers every hero's maximum by one
		// (paladin 12 to 11, adventurer 10 to 9), which drops the priest to 0 and removes it.
		priest.MaxHealth = 1;
		Game.Attack(paladin, lich);
		Assert.Equal(new[] { 11, 9 }, Party.Select(h => h.MaxHealth));
		Assert.DoesNotContain(priest, Party);

		MonsterModel djinn = Reveal<MonsterModel>(1, "storm djinn");
		// Hitting the djinn costs every hero health: the adventurer at 1 dies and the paladin ends
		// at 10.
		adventurer.Health = 1;
		Game.Attack(paladin, djinn);
		Assert.Equal(10, paladin.Health);
		Assert.Equal(new[] { paladin }, Party);
	}

	[Fact]
	public void DyingMonstersStrikeBack() {
		Begin("paladin", "adventurer", "priest");
		UnitModel paladin = Party[0];
		// Each monster is revealed, set to 1 health and killed by the paladin, so only its death
		// effect changes the party.
		string[] keys = { "zombie", "corrosive slime", "corrosive slime", "orc shaman", "orc shaman" };
		for (int i = 0; i < keys.Length; i++) {
			// Before the last orc shaman the other two heroes are set to 0, leaving the paladin as
			// the only one standing.
			if (i == 4) {
				Party[1].Health = 0;
				Party[2].Health = 0;
			}
			UnitModel m = Reveal<MonsterModel>(i, keys[i]);
			m.Health = 1;
			Game.Attack(paladin, m);
			if (i == 0) {
				// Zombie: 1 off everyone, so 12/10/8 becomes 11/9/7.
				Assert.Equal(new[] { 11, 9, 7 }, Health());
			} else if (i < 3) {
				// Each corrosive slime's death leaves the paladin's attack at 1.
				Assert.Equal(1, paladin.Attack);
			} else if (i == 3) {
				// An orc shaman's death deals 4 in all, spread over exactly two heroes.
				Assert.Equal(4, 27 - Health().Sum());
				Assert.Equal(2, Health().Where((h, n) => h != new[] { 11, 9, 7 }[n]).Count());
				Game.DebugHealAll();
			}
		}
		// After the heal back to 12, the final shaman leaves the paladin at 10.
		Assert.Equal(10, paladin.Health);
	}

	[Fact]
	public void BonusDamageCountsTheFloor() {
		Begin("hunter", "paladin", "priest");
		UnitModel hunter = Party[0];
		// Three goblin raiders are placed but not revealed. While all three live, each deals 3 to
		// the hunter and the hunter deals 3 back.
		List<MonsterModel> goblins = new[] { 0, 1, 2 }.Select(i => Place<MonsterModel>(i, "goblin raider")).ToList();
		Assert.Equal(3, goblins[0].GetDamage(hunter));
		Assert.Equal(3, hunter.GetDamage(goblins[0]));
		// With one goblin dead, a goblin's damage falls to 2 and the hunter's rises to 4.
		goblins[1].Health = 0;
		Assert.Equal(2, goblins[0].GetDamage(hunter));
		Assert.Equal(4, hunter.GetDamage(goblins[0]));

		MonsterModel stalker = Reveal<MonsterModel>(12, "fungal stalker");
		// Revealing tiles 6 and 7 leaves the fungal stalker's damage at 3; the creeping mold on 24
		// also deals 3.
		Do("tile 6");
		Do("tile 7");
		Assert.Equal(3, stalker.GetDamage(hunter));
		MonsterModel mold = Reveal<MonsterModel>(24, "creeping mold");
		Assert.Equal(3, mold.GetDamage(hunter));

		// Two ghosts leave the hunter's 3 against the mold unchanged, and after the skeleton king
		// is revealed a goblin deals 3 again.
		Reveal<MonsterModel>(20, "ghost");
		Reveal<MonsterModel>(21, "ghost");
		Assert.Equal(3, hunter.GetDamage(mold));
		Reveal<MonsterModel>(22, "skeleton king");
		Assert.Equal(3, goblins[0].GetDamage(hunter));
	}

	[Fact]
	public void TappedMonstersStartABattleOnlyWhileAlive() {
		Begin("paladin", "adventurer", "priest");
		foreach (int i in new[] { 0, 1, 2 }) {
			UnitModel m = Reveal<MonsterModel>(i, new[] { "skeleton", "ghost", "spider" }[i]);
			// The first tap after the reveal opens the battle; once the monster at 1 health is
			// killed, a further tap must not open one.
			Do("tile " + i);
			Assert.Single(Dialogs<BattleDialog>());
			m.Health = 1;
			Do("AttackButton");
			Assert.Empty(Dialogs<BattleDialog>());
			Do("tile " + i);
			Assert.Empty(Dialogs<BattleDialog>());
		}
	}

	[Fact]
	public void LeadersExploreAndFightWithTheirAbilities() {
		Begin("adventurer", "priest", "druid");
		UnitModel adventurer = Party[0], priest = Party[1], druid = Party[2];
		int turns = TurnsLeft;
		// With the adventurer leading, revealing the skeleton leaves the turns unchanged, while
		// the empty tile 1 costs one turn.
		MonsterModel skeleton = Reveal<MonsterModel>(0, "skeleton");
		Assert.Equal(turns, TurnsLeft);
		Do("tile 1");
		Assert.Equal(turns - 1, TurnsLeft);

		Game.MakeLeader(priest);
		// Priest leading: exploring empty tile 2 takes the adventurer from 1 to 4, the priest
		// stays at its full 8, and the druid stays at 5.
		adventurer.Health = 1;
		druid.Health = 5;
		Do("tile 2");
		Assert.Equal(new[] { 4, 8, 5 }, Health());

		Game.MakeLeader(druid);
		// Druid leading: killing the skeleton raises the adventurer from 4 to 7 and the priest
		// from 2 to 5, while the druid stays at 5.
		priest.Health = 2;
		skeleton.Health = 1;
		Game.Attack(druid, skeleton);
		Assert.Equal(new[] { 7, 5, 5 }, Health());
	}

	[Fact]
	public void PirateFindsPotionsMageHitsAllAndSailorsFillTheParty() {
		Begin("pirate", "mage", "sailor");
		UnitModel pirate = Party[0], mage = Party[1];
		// The health potion on tile 3 stays fogged until the pirate's kill reveals it.
		PotionModel potion = Place<PotionModel>(3, "health potion");
		MonsterModel skeleton = Reveal<MonsterModel>(0, "skeleton");
		skeleton.Health = 1;
		Game.Attack(pirate, skeleton);
		Assert.True(Tiles[3].IsRevealed);

		Game.MakeLeader(mage);
		MonsterModel goblin = Reveal<MonsterModel>(5, "goblin raider");
		MonsterModel stalker = Reveal<MonsterModel>(6, "fungal stalker");
		MonsterModel hidden = Place<MonsterModel>(9, "skeleton king");
		// The mage's hit on the goblin raider also reaches the revealed stalker and the unrevealed
		// skeleton king, so all three healths are read.
		Game.Attack(mage, goblin);
		Assert.Equal(new[] { 1, 4, 10 }, new[] { goblin.Health, stalker.Health, hidden.Health });

		// The pirate dies, leaving two heroes. The quest list is then replaced by one rescue quest
		// for the sailor on tile 10, and quest card 0 shows it.
		pirate.TakeDamage(null, 99);
		HeroModel sailor = Place<HeroModel>(10, "sailor");
		List<QuestGroup> quests = Get<List<QuestGroup>>("_quests");
		quests.Clear();
		RescueQuestGroup rescue = new RescueQuestGroup();
		rescue.BaseUnit = sailor.Copy();
		rescue.Units.Add(sailor);
		quests.Add(rescue);
		Game.QuestCards[0].SetModel(sailor.Copy());
		Do("tile 10");
		// Revealing the sailor brings the party back to three, with a SeamanModel in slot 2 and a
		// JoinPartyDialog showing.
		Assert.Equal(3, Party.Count);
		Assert.IsType<SeamanModel>(Party[2]);
		Assert.Single(Dialogs<JoinPartyDialog>());
	}
}
