/*
 * Holds references to every template, clip and font the game spawns or plays; these are set on the
 * object before it wakes. Awake stores the component in a static field, so Instance is null until
 * Awake runs and afterwards refers to the PrefabManager that woke last.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The scene object that holds every prefab, clip and font the game instantiates or plays.
/// </summary>
public class PrefabManager : MonoBehaviour {
	private static PrefabManager _instance;

	public static PrefabManager Instance {
		get {
			return _instance;
		}
	}

	public GameObject BattleDialog;
	public GameObject BouncingGoText;
	public GameObject CampDialog;
	public GameObject ChooseLeaderDialog;
	public GameObject DefeatDialog;
	public GameObject VictoryDialog;
	public GameObject DiagramHeroFormation;
	public GameObject DiagramMonsterFormation;
	public GameObject DialogManager;
	public GameObject ExplodingHighlightSprite;
	public GameObject FullScreenBlack;
	public GameObject GoalDialog;
	public GameObject JoinPartyDialog;
	public GameObject LevelDialog;
	public GameObject MenuDialog;
	public GameObject NoKeyDialog;
	public GameObject ObjectiveDialog;
	public GameObject PotionDialog;
	public GameObject QuestInfoDialog;
	public GameObject Tile;
	public GameObject TutorialDialog;
	public GameObject UiSprite;
	public GameObject Unit;
	public GameObject UnitSprite;
	public GameObject UnlockDialog;

	/// <summary>
	/// Clips the game plays; SceneBuilder fills each one with a blank clip named after its field.
	/// </summary>
	public AudioClip DefeatSting;
	public AudioClip DoorLocked;
	public AudioClip DoorOpened;
	public AudioClip Mage;
	public AudioClip SoundImpactWet;
	public AudioClip SoundQuestComplete;
	public AudioClip SoundStep1;
	public AudioClip SoundStep2;
	public AudioClip SoundStep3;
	public AudioClip SoundStep4;
	public AudioClip VictoryString;

	public tk2dFontData DarkFont;
	/// <summary>
	/// One particle template per episode, in the same order as Data's episode list.
	/// </summary>
	public List<GameObject> Particles;

	void Awake() {
		_instance = this;
	}
}
