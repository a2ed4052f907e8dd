/*
 * Holds the game's shared settings as static readonly fields: a version label, preference and
 * progress key names, named whole-number amounts, scene numbers, a float multiplier, and tutorial
 * step keys, each followed by the text shown for that step. Nothing is computed here; other code
 * reads these by name. Because the fields are readonly rather than const, their values are read at
 * run time instead of being copied into calling code when it compiles.
 */
using UnityEngine;

public class Constants {
	/// <summary>
	/// Empty public constructor; all data lives in static fields, so an instance carries no state
	/// of its own.
	/// </summary>
	public Constants () {}

    public static readonly string VERSION = "v1.1.3";
    
    /// <summary>
    /// Each key string is spelled exactly like its field name, so renaming a field leaves the
    /// stored key unchanged unless the string is edited too.
    /// </summary>
    public static readonly string PREF_SOUND = "PREF_SOUND";
    public static readonly string PREF_MUSIC = "PREF_MUSIC";
    public static readonly string LAST_EPISODE = "LAST_EPISODE";
    /// <summary>
    /// Plain whole-number amounts whose units are not given here.
    /// </summary>
    public static readonly int QUEST_COMPLETE = 500;
    public static readonly int MONSTER_KILLED = 50;
    public static readonly int HERO_RESCUED = 30;
    public static readonly int TURN_REMAINING = 1000;
    public static readonly int SCENE_MAIN_MENU = 1;
    public static readonly int SCENE_GAME = 2;
    public static readonly int TIME_TO_CAMP = 10;
    /// <summary>
    /// The only float among the numbers; multiplying an int by it gives a float, for example 500 *
    /// 1.5f = 750f, which needs an explicit cast to be stored as an int.
    /// </summary>
    public static readonly float VICTORY_MULTIPLIER = 1.5f;
    public static readonly int TURNS_GIVEN = 99;
    
    /// <summary>
    /// Tutorial steps follow one pattern: a key field whose value repeats its name, then CONTENT1,
    /// CONTENT2 and so on, holding that step's text in order.
    /// </summary>
    public static readonly string TUTORIAL_TAP_TO_EXPLORE = "TUTORIAL_TAP_TO_EXPLORE";
    public static readonly string TUTORIAL_TAP_TO_EXPLORE_CONTENT1 = "Tap tiles to explore";
    
    public static readonly string TUTORIAL_MONSTER_DISCOVERED = "TUTORIAL_MONSTER_DISCOVERED";
    /// <summary>
    /// Longer steps split their text across numbered CONTENT fields; this step has two, the
    /// battle-complete step three, and the campsite step one.
    /// </summary>
    public static readonly string TUTORIAL_MONSTER_DISCOVERED_CONTENT1 = "You discovered a monster!  Monsters appear in certain 'formations', indicated by a small grid icon on the monster's portrait.";
    public static readonly string TUTORIAL_MONSTER_DISCOVERED_CONTENT2 = "Understanding the formation will help you find other monsters in the group.  Tap a monster to begin combat";
    
    public static readonly string TUTORIAL_HERO_DISCOVERED = "TUTORIAL_HERO_DISCOVERED";
    public static readonly string TUTORIAL_HERO_DISCOVERED_CONTENT1 = "You rescued a hero!  Imprisoned heroes appear in certain 'formations' indicated by a small grid icon on the hero's portrait.  ";
    public static readonly string TUTORIAL_HERO_DISCOVERED_CONTENT2 = "Save all the heroes in a group and they'll join your Adventuring Company";
    
    public static readonly string TUTORIAL_STAIRS_DISCOVERED = "TUTORIAL_STAIRS_DISCOVERED";
    public static readonly string TUTORIAL_STAIRS_DISCOVERED_CONTENT1 = "Stairs are locked until you find the key.  Kill enemies until you find the enemy with the key";
    
    public static readonly string TUTORIAL_KEY_DISCOVERED = "TUTORIAL_KEY_DISCOVERED";
    public static readonly string TUTORIAL_KEY_DISCOVERED_CONTENT1 = "You've found the key!  Now that the stairs are unlocked, you can proceed to the next floor.";
    
    public static readonly string TUTORIAL_BATTLE_COMPLETE = "TUTORIAL_BATTLE_COMPLETE";
    public static readonly string TUTORIAL_BATTLE_COMPLETE_CONTENT1 = "Some enemies will drop keys, which are required to unlock the stairs on each floor";
    public static readonly string TUTORIAL_BATTLE_COMPLETE_CONTENT2 = "Experiment using different heroes in battle and take advantage of their unique abilities";
    public static readonly string TUTORIAL_BATTLE_COMPLETE_CONTENT3 = "You can rest at campsites to recover the health of wounded heroes";
    
    public static readonly string TUTORIAL_CHANGE_LEADER = "TUTORIAL_CHANGE_LEADER";
    public static readonly string TUTORIAL_CHANGE_LEADER_CONTENT1 = "At any time, tap a hero on the bottom to set that party as a leader.";
    public static readonly string TUTORIAL_CHANGE_LEADER_CONTENT2 = "Each hero has a different ability that only applies when they are the leader of the party";
    
    public static readonly string TUTORIAL_VIEW_QUEST_INFO = "TUTORIAL_VIEW_QUEST_INFO";
    public static readonly string TUTORIAL_VIEW_QUEST_INFO_CONTENT1 = "Tapping quests at the top of the screen will show you more information about that quest";
    public static readonly string TUTORIAL_VIEW_QUEST_INFO_CONTENT2 = "You can review the hero/monster formation and the reward for completion";
        
    public static readonly string TUTORIAL_PARTY_FULL = "TUTORIAL_PARTY_FULL";
    /// <summary>
    /// The party limit of 4 is written into this text as a literal, not read from any field here.
    /// </summary>
    public static readonly string TUTORIAL_PARTY_FULL_CONTENT1 = "You've rescued a hero, but the party is full!  A party's maximum capacity is 4 heroes";
    public static readonly string TUTORIAL_PARTY_FULL_CONTENT2 = "You can either dismiss the new hero, or replace one of the other heroes in your party";
    
    public static readonly string TUTORIAL_CAMPSITE = "TUTORIAL_CAMPSITE";
    public static readonly string TUTORIAL_CAMPSITE_CONTENT1 = "You've discovered a campsite!  Resting at a campsite will fully restore the health of your party, but will cost you several turns";

    /// <summary>
    /// Last tutorial key in the class; its two CONTENT fields end the tutorial text.
    /// </summary>
    public static readonly string TUTORIAL_COMPLETE = "TUTORIAL_COMPLETE";
    public static readonly string TUTORIAL_COMPLETE_CONTENT1 = "Continue exploring and fighting until you discover the boss of this dungeon";
    public static readonly string TUTORIAL_COMPLETE_CONTENT2 = "Keep an eye on the health of your heroes and the number of turns you have remaining.  Good luck!";
}
