/*
 * Builds the game scene in code when the engine loads it. Register ties Build to the game scene
 * id. Build creates an inactive root, a PrefabManager whose fields point at placeholder templates,
 * the speech bubble, and a GameManager wired to the field, timer, party slots and quest cards.
 * Prefab and Scripted add the requested components, and Fill then gives each script a named child
 * for every unset GameObject or tk2d field. The prefab holder stays inactive, so the templates
 * never run; only their clones do.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Does the editor's part: builds the game scene and its prefabs as blank placeholders carrying the
/// components and children their scripts use. Prefabs sit under an inactive holder, so only their
/// clones wake.
/// </summary>
public static class SceneBuilder {
	/// <summary>
	/// Root of the built scene; Child and Scripted hang objects under it.
	/// </summary>
	static GameObject _scene;
	/// <summary>
	/// Inactive holder whose children serve only as templates.
	/// </summary>
	static GameObject _prefabs;

	public static void Register() {
		Application.RegisterScene(Constants.SCENE_GAME, Build);
	}

	public static void Build() {
		_scene = new GameObject("Scene");
		// The root stays inactive while it is wired, so scripts wake only after all their fields
		// are set, when the last line activates it.
		_scene.SetActive(false);
		_prefabs = Child(_scene, "Prefabs");
		_prefabs.SetActive(false);

		PrefabManager prefabs = Child(_scene, "PrefabManager").AddComponent<PrefabManager>();
		// Every public AudioClip field gets a blank clip named after the field.
		foreach (FieldInfo field in typeof(PrefabManager).GetFields()) {
			if (field.FieldType == typeof(AudioClip)) {
				field.SetValue(prefabs, new AudioClip { name = field.Name });
			}
		}
		prefabs.DarkFont = new tk2dFontData { name = "DarkFont" };
		prefabs.Tile = Prefab("Tile", typeof(Tile), typeof(HighlightButton), typeof(tk2dUIItem), typeof(tk2dSprite));
		Tile tile = prefabs.Tile.GetComponent<Tile>();
		// Fill has already made the Tile script's Fog, Unit and Doodad children; each now gets a
		// sprite. Unit also gets an animator, because PlayAnimation looks one up.
		foreach (GameObject sprite in new[] { tile.Fog, tile.Unit, tile.Doodad }) {
			sprite.AddComponent<tk2dSprite>();
		}
		tile.Unit.AddComponent<tk2dSpriteAnimator>();
		prefabs.Unit = Prefab("Unit", typeof(tk2dSprite));
		prefabs.DialogManager = Prefab("DialogManager", typeof(DialogManager));
		prefabs.BattleDialog = Prefab("BattleDialog", typeof(BattleDialog));
		prefabs.CampDialog = Prefab("CampDialog", typeof(CampDialog));
		prefabs.ChooseLeaderDialog = Prefab("ChooseLeaderDialog", typeof(DialogChooseLeader));
		prefabs.DefeatDialog = Prefab("DefeatDialog", typeof(DialogDefeat));
		// The victory template carries DialogDefeat too, the same script as the defeat dialog.
		prefabs.VictoryDialog = Prefab("VictoryDialog", typeof(DialogDefeat));
		prefabs.GoalDialog = Prefab("GoalDialog", typeof(GoalDialog));
		prefabs.JoinPartyDialog = Prefab("JoinPartyDialog", typeof(JoinPartyDialog));
		prefabs.LevelDialog = Prefab("LevelDialog", typeof(LevelDialog));
		// The MenuDialog slot holds a template carrying OptionsDialog.
		prefabs.MenuDialog = Prefab("OptionsDialog", typeof(OptionsDialog));
		prefabs.NoKeyDialog = Prefab("NoKeyDialog", typeof(NoKeyDialog));
		prefabs.ObjectiveDialog = Prefab("ObjectiveDialog", typeof(ObjectiveDialog));
		prefabs.PotionDialog = Prefab("PotionDialog", typeof(PotionDialog));
		prefabs.QuestInfoDialog = Prefab("QuestInfoDialog", typeof(QuestInfoDialog));
		prefabs.TutorialDialog = Prefab("TutorialDialog", typeof(TutorialDialog));
		prefabs.UnlockDialog = Prefab("UnlockDialog", typeof(UnlockDialog));
		prefabs.UiSprite = Prefab("UiSprite", typeof(tk2dSprite));
		prefabs.UnitSprite = Prefab("UnitSprite", typeof(tk2dSprite));
		prefabs.ExplodingHighlightSprite = Prefab("ExplodingHighlightSprite", typeof(tk2dSprite));
		prefabs.FullScreenBlack = Prefab("FullScreenBlack", typeof(tk2dSprite));
		prefabs.BouncingGoText = Prefab("BouncingGoText", typeof(tk2dTextMesh));
		prefabs.DiagramHeroFormation = Prefab("DiagramHeroFormation", typeof(tk2dSprite));
		prefabs.DiagramMonsterFormation = Prefab("DiagramMonsterFormation", typeof(tk2dSprite));
		prefabs.Particles = new List<GameObject>();
		// One particle template per episode, in episode order, named after that episode's particle
		// prefab.
		foreach (LevelModel level in Data.Instance.LevelModels) {
			prefabs.Particles.Add(Prefab(level.ParticlePrefabName));
		}

		// The speech bubble gets its MessageText child from Fill.
		Fill(Child(_scene, "HeroSpeech").AddComponent<HeroSpeech>());

		GameObject game = Child(_scene, "GameManager");
		game.AddComponent<AudioSource>().clip = new AudioClip { name = "music" };
		GameManager manager = game.AddComponent<GameManager>();
		manager.FieldBackground = Child(_scene, "FieldBackground");
		manager.TimerText = Child(_scene, "TimerText").AddComponent<tk2dTextMesh>();
		manager.PartyMemberInfo = new List<PartyMember>();
		// Four party slots and three quest cards: these are the ranges that Command's party and
		// quest indexes run over.
		for (int i = 0; i < 4; i++) {
			manager.PartyMemberInfo.Add(Scripted<PartyMember>("PartyMember" + i));
		}
		manager.QuestCards = new List<QuestCard>();
		for (int i = 0; i < 3; i++) {
			manager.QuestCards.Add(Scripted<QuestCard>("QuestCard" + i));
		}
		manager.Background = Child(_scene, "Background").AddComponent<tk2dSprite>();
		manager.OptionButton = Child(_scene, "OptionButton").AddComponent<tk2dUIItem>();
		manager.ClockEmpty = Child(_scene, "ClockEmpty").AddComponent<tk2dClippedSprite>();
		manager.QuestsHeader = Child(_scene, "QuestsHeader").AddComponent<tk2dTextMesh>();

		_scene.SetActive(true);
	}

	/// <summary>
	/// The new child is itself active, so it wakes along with its parent.
	/// </summary>
	static GameObject Child(GameObject parent, string name) {
		GameObject child = new GameObject(name);
		child.transform.parent = parent.transform;
		return child;
	}

	/// <summary>
	/// Makes a clickable scene object under the root. Its tk2dUIItem is what Command's
	/// SimulateClick acts on.
	/// </summary>
	static T Scripted<T>(string name) where T : Component {
		GameObject o = Child(_scene, name);
		o.AddComponent<tk2dUIItem>();
		o.AddComponent<tk2dSprite>();
		T script = o.AddComponent<T>();
		Fill(script);
		return script;
	}

	/// <summary>
	/// Makes a template under the inactive holder, adding each listed component and filling it in
	/// turn.
	/// </summary>
	static GameObject Prefab(string name, params Type[] components) {
		GameObject o = Child(_prefabs, name);
		foreach (Type type in components) {
			Fill(o.AddComponent(type));
		}
		return o;
	}

	/// <summary>
	/// Gives each unset public tk2d or GameObject field of a script a child named after the field.
	/// </summary>
	static void Fill(Component script) {
		foreach (FieldInfo field in script.GetType().GetFields()) {
			// A field counts if it is a GameObject, or a Component whose type name starts with
			// tk2d. For example, a tk2dTextMesh field counts but an AudioSource field does not.
			bool isPart = field.FieldType == typeof(GameObject) || (typeof(Component).IsAssignableFrom(field.FieldType) && field.FieldType.Name.StartsWith("tk2d"));
			// Fields that already hold an object are left as they are.
			if (!isPart || field.GetValue(script) as UnityEngine.Object != null) {
				continue;
			}
			GameObject child = Child(script.gameObject, field.Name);
			// A GameObject field gets the child itself; a component field gets a new component of
			// the field's exact type, added on that child.
			field.SetValue(script, field.FieldType == typeof(GameObject) ? child : (object)child.AddComponent(field.FieldType));
		}
	}
}
