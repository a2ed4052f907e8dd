/*
 * Runs one dungeon run: each floor is a 5x5 grid of tiles, played by a party of heroes against a
 * turn counter, with three quest cards. Start either begins a fresh run through the Reset
 * coroutine (CreateNewFloor, then CreateQuests, then GenerateUnits) or rebuilds the run from the
 * JSON that SaveStateAsJson writes to PlayerPrefs under "continue" on pause and quit. Tiles,
 * dialogs and unit models call back through the static Instance into the public hooks. These
 * change the shared _party, _tiles, _quests and counters, then check quest completion and the
 * defeat conditions. The dialog fields double as mode flags that tap handling and coroutines read.
 * GameEnd closes the run: it pushes side-quest counts and the score outward, marks the run over
 * and deletes the resume save.
 */
using ExtensionMethods;
using Holoville.HOTween;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SimpleJSON;

public class GameManager : BaseManager {

	/// <summary>
	/// Assigned near the end of Start, after the load branch, so it is still unset while
	/// LoadFromTemporarySave runs.
	/// </summary>
	private static GameManager		_instance;

	public GameObject				FieldBackground;
	public tk2dTextMesh				TimerText;

	public List<PartyMember>		PartyMemberInfo;
	public List<QuestCard>			QuestCards;

	public tk2dBaseSprite			Background;
	public tk2dUIItem				OptionButton;

	public tk2dClippedSprite		ClockEmpty;
	public tk2dTextMesh				QuestsHeader;

	public DialogChooseLeader		_dialogChooseLeader;
	public BattleDialog				_battleDialog;
	public CampDialog				_campDialog;
	public JoinPartyDialog			_joinPartyDialog;
	public ObjectiveDialog			_objectiveDialog;
	public PotionDialog				_potionDialog;

	/// <summary>
	/// Turns left. Each revealed tile costs one, camping costs TIME_TO_CAMP, an ice elemental costs
	/// one, and an adventurer adds one. CheckTimeDefeatCondition ends the run at zero or below.
	/// </summary>
	private int						_timeRemaining;
	/// <summary>
	/// Zero-based floor index. ShowLevel displays it plus one, and a value equal to the episode's
	/// BossDepth marks the boss floor, which has no stairs or key.
	/// </summary>
	private int						_currentLevel;

	/// <summary>
	/// Living heroes in slot order at creation and load. DoHeroDeath removes dead heroes, while
	/// their PartyMember slots keep the dead model until reused.
	/// </summary>
	public List<UnitModel>			_party;
	/// <summary>
	/// One QuestGroup per quest card, index-aligned with QuestCards: quest i is shown on card i.
	/// </summary>
	private List<QuestGroup>		_quests;

	public UnitModel				CurrentLeader;
	/// <summary>
	/// Together with _heroesRescued and _monstersKilled, feeds CalculateScore and the end dialogs.
	/// </summary>
	private int						_questsCompleted;
	private int						_heroesRescued;
	private int						_monstersKilled;

	private int						_currentEpisodeNumber;
	private LevelModel				_currentEpisode;

	/// <summary>
	/// Set when an end dialog navigates away; Update then fades the music out each frame.
	/// </summary>
	private bool					_isNavigating;
	/// <summary>
	/// Set only by GameEnd. Afterwards SaveStateAsJson stores nothing and the out-of-turns defeat
	/// cannot fire again.
	/// </summary>
	private bool					_isGameOver;

	/// <summary>
	/// The 25 tile objects in row-major order from the top-left, so the tile at column x and row y
	/// sits at index x + 5 * y.
	/// </summary>
	private List<GameObject>		_tiles;

	/// <summary>
	/// Lower-case unit key mapped to how many of that unit were killed or rescued this run. GameEnd
	/// hands the counts to SaveManager for unlocks.
	/// </summary>
	private Dictionary<string, int>	_sideQuestsCompleted;
	/// <summary>
	/// Whether the stairs on the current floor are unlocked. CreateNewFloor clears it for every
	/// floor.
	/// </summary>
	public bool						_haveKey;
	/// <summary>
	/// Objects scaled up by the entrance animation at the start of Reset.
	/// </summary>
	private List<GameObject>		_elements;

	// -------------------------------------------------------------------------------
	// Instance
	// -------------------------------------------------------------------------------
	public static GameManager Instance {
		// Null until some GameManager's Start has run.
		get {
			return _instance;
		}
	}

	// -------------------------------------------------------------------------------
	// StartMusic
	// -------------------------------------------------------------------------------
	public void StartMusic(bool start = true) {
		// Both branches use the AudioSource on this object, which holds the background music.
		if (start) {
			gameObject.GetComponent<AudioSource>().Play();
		} else {
			gameObject.GetComponent<AudioSource>().Stop();
		}
	}

	// -------------------------------------------------------------------------------
	// Start
	// -------------------------------------------------------------------------------
	void Start() {
		// Three cases: a new run of the chosen episode, a resumed run, or a scene launched without
		// PersistentStorage, which falls back to episode 0.
		if (PersistentStorage.Instance != null && !PersistentStorage.Instance.Parameters.Continue) {
			_currentEpisodeNumber = PersistentStorage.Instance.Parameters.Episode;
			_currentEpisode = Data.Instance.LevelModels[_currentEpisodeNumber];

		} else if (PersistentStorage.Instance != null && PersistentStorage.Instance.Parameters.Continue) {
			// LoadFromTemporarySave already runs Init and UpdateUi, so the fresh-start reset at
			// the end of Start is skipped for this branch.
			LoadFromTemporarySave();
			// The stored save is dropped once it has been read; SaveStateAsJson writes a new one
			// on the next pause or quit.
			PlayerPrefs.DeleteKey("continue");
			
		} else {
			_currentEpisodeNumber = 0;
			_currentEpisode = Data.Instance.LevelModels[0];
		}

		_instance = this;
		// The quests header font and placement depend on the active language; the helpers come
		// from BaseManager.
		QuestsHeader.font = GetDarkFontForCurrentLanguage();
		QuestsHeader.SetText("QUESTS".Localized());
		AdjustPlacementForLanguage(QuestsHeader);

		// Each tap on the options button builds a new options dialog and queues it with
		// DialogManager.
		OptionButton.OnClickUIItem += (obj) => {
			DialogManager.Instance.AddDialog((Instantiate(PrefabManager.Instance.MenuDialog) as GameObject).GetComponent<OptionsDialog>());
		};
		
		// Each episode brings its own particle prefab, spawned once per scene start.
		Instantiate(_currentEpisode.ParticlePrefab);

		// Mirrors the branches above: any start that is not a resume runs the Reset coroutine.
		if (PersistentStorage.Instance == null || !PersistentStorage.Instance.Parameters.Continue) {
			DoAsyncReset();
		}
	}

	// -------------------------------------------------------------------------------
	// LoadFromTemporarySave
	// -------------------------------------------------------------------------------
	protected void LoadFromTemporarySave() {
		// Reads the JSON shape written by SaveStateAsJson; each key matches the field it restores.
		string s = PlayerPrefs.GetString("continue");
		print(s);
		JSONNode saveData = JSONNode.Parse(s);

		// Fresh lists, so nothing from the scene's initial state mixes with the restored run.
		_party = new List<UnitModel>();
		_quests = new List<QuestGroup>();
		_tiles = new List<GameObject>();

		_timeRemaining = saveData["_timeRemaining"].AsInt;
		_currentEpisodeNumber = saveData["_currentEpisodeNumber"].AsInt;
		_currentLevel = saveData["_currentLevel"].AsInt;
		_haveKey = saveData["_haveKey"].AsBool;
		_heroesRescued = saveData["_heroesRescued"].AsInt;
		_monstersKilled = saveData["_monstersKilled"].AsInt;
		_questsCompleted = saveData["_questsCompleted"].AsInt;
		// The episode model is looked up again from the saved number, not stored in the save.
		_currentEpisode = Data.Instance.LevelModels[_currentEpisodeNumber];

		_sideQuestsCompleted = new Dictionary<string, int>();

		// Every slot is hidden first and then re-enabled one per saved hero, so slot i always
		// shows hero i.
		foreach (PartyMember member in PartyMemberInfo) {
			member.gameObject.SetActive(false);
		}
		for (int i = 0; i < saveData["_party"].Count; i++) {
			// The saved "Key" selects the base hero from Data. A copy of that hero is then
			// overwritten with the saved stats, so shared Data models stay untouched.
			UnitModel model = Data.Instance.HeroModelByName(saveData["_party"][i]["Key"]).Copy();
			model.InitWithJson(saveData["_party"][i]);
			_party.Add(model);
			PartyMemberInfo[i].gameObject.SetActive(true);
			PartyMemberInfo[i].SetDataModel(model);
			// Slots are subscribed here without the remove-then-add used elsewhere, because a
			// resumed scene starts with no handlers.
			PartyMemberInfo[i].gameObject.GetComponent<tk2dUIItem>().OnClickUIItem += new Action<tk2dUIItem>(HandleOnClickUIItem);
		}
		// A full party of four keeps the slot positions from the scene. Smaller parties are
		// re-centred.
		CenterPartyMembers(_party.Count < 4);
		int leaderIndex = saveData["_partyLeaderIndex"].AsInt;
		// The leader is restored by position in _party, which matches the order heroes were saved
		// in.
		MakeLeader(_party[leaderIndex]);

		// Same layout as CreateNewFloor. x runs -100, -50, 0, 50, 100; the next step gives 150 >
		// 130, so the row wraps, y drops 50 and z moves one unit nearer.
		int startX = -100;
		int startY = 96;
		int x = startX;
		int y = startY;
		int z = -5;
		for (int yy = 0; yy < 5; yy++) {
			for (int xx = 0; xx < 5; xx++) {
				GameObject tileObject = Instantiate(PrefabManager.Instance.Tile) as GameObject;
				tileObject.GetComponent<Tile>().SetupWithDoodadSpriteNames(_currentEpisode.DoodadSpriteNames);
				tileObject.GetComponent<Tile>().ChooseFromTileSprites(_currentEpisode.TileSpriteNames);
				tileObject.GetComponent<tk2dBaseSprite>().SwitchSprite(_currentEpisode.FloorSpriteName);
				
				_tiles.Add(tileObject);
				tileObject.transform.parent = FieldBackground.transform;
				tileObject.transform.position = new Vector3(x, y, z);

				Tile tile = tileObject.GetComponent<Tile>();
				// xx + yy * 5 is the row-major index SaveStateAsJson used, so each saved entry
				// returns to the tile it came from.
				tile.IsRevealed = saveData["_tiles"][xx + yy * 5]["revealed"].AsBool;
				JSONNode modelJson = saveData["_tiles"][xx + yy * 5]["model"];
				// Tiles saved without a model give no Key here and stay empty.
				if (!string.IsNullOrEmpty(modelJson["Key"])) {
					print("attempting to load " + modelJson["Key"]);
					string key = modelJson["Key"];
					// The base model is matched by Key, ignoring case, across all models; First
					// throws if no model has that key.
					UnitModel modelBase = Data.Instance.AllModels.Where(o => o.Key.ToLower().Equals(key.ToLower())).ToList().First().Copy();
					modelBase.InitWithJson(modelJson);
					tile.SetModel(modelBase);

					// Effect objects are only visuals and are not saved, so they are recreated for
					// every restored unit.
					if (modelBase.EffectsPrefab != null) {
						GameObject obj = Instantiate(modelBase.EffectsPrefab) as GameObject;
						obj.PutInFrontOf(tile.Unit);
						modelBase.ModifyEffectsObject(obj);
					}

					// Units saved dead are put back into their dead state on the tile instead of
					// being removed.
					if (modelBase.Health <= 0) {
						tile.UnitDied();
					}
				}

				// Refreshes the tile after its revealed flag and model are both in place.
				tile.UpdateUi();
				
				x += 50;
				if (x > 130) {
					y -= 50;
					x = startX;
					z -= 1;
				}
			}
		}

		// The lock on the stairs is only drawn, not saved, so it is rebuilt here. A boss floor has
		// no stairs, so no lock is drawn there.
		if (!_haveKey && _currentLevel != _currentEpisode.BossDepth) {
			UnitModel stairModel = _tiles.Where(o => o.GetComponent<Tile>().Model != null && o.GetComponent<Tile>().Model.Key.ToLower().Equals("stairs")).ToList().First().GetComponent<Tile>().Model;
			tk2dSprite sprite = (Instantiate(PrefabManager.Instance.UnitSprite) as GameObject).GetComponent<tk2dSprite>();
			Tile tile = TileWithModel(stairModel);
			sprite.transform.parent = tile.Unit.transform;
			sprite.SwitchSprite("unit_lock");
			sprite.gameObject.PutInFrontOf(tile.Unit.gameObject);
		}
		// The side-quest dictionary was saved as an array of key/value pairs and is rebuilt here.
		JSONNode sideQuests = saveData["_sideQuestsCompleted"];
		for (int i=0; i < sideQuests.Count; i++) {
			string key = sideQuests[i]["key"];
			int value = sideQuests[i]["value"].AsInt;
			_sideQuestsCompleted[key] = value;
			print("kv = " + key + " " + value); 
		}

		// Quest units are linked by Id to the models just placed on the tiles. Quest checks then
		// see the same objects the tiles hold, not separate copies.
		for (int i = 0; i < saveData["_quests"].Count; i++) {
			JSONNode json = saveData["_quests"][i];
			QuestGroup quest = QuestGroup.FromJson(json);
			foreach (string id in quest.TempUnitIds) {
				quest.Units.Add(_tiles.Where(o => o.GetComponent<Tile>().Model != null && o.GetComponent<Tile>().Model.Id.Equals(id) ).ToList().First().GetComponent<Tile>().Model);
			}
			_quests.Add(quest);
		}
		

		// Indexes _quests by card, so the save must hold at least as many quests as there are
		// cards.
		for (int i = 0; i < QuestCards.Count; i++) {
			// A quest with no units had no room for its formation; its card is left as it is.
			if (_quests[i].Units == null || _quests[i].Units.Count == 0) {
				continue;
			}
			if (_quests[i].IsCompleted) {
				QuestCards[i].CompleteQuest(true);
			} else {
				QuestCards[i].CompleteQuest(false);
			}
			// BaseUnit and the card model are rebuilt from a copy of the first unit, since the
			// quest's own units are live tile models.
			_quests[i].BaseUnit = _quests[i].Units[0].Copy();
			QuestCards[i].SetModel(_quests[i].Units[0].Copy());
			// Removing before adding leaves exactly one handler on the card, even if one was
			// already attached.
			QuestCards[i].gameObject.GetComponent<tk2dUIItem>().OnClickUIItem -= new Action<tk2dUIItem>(HandleQuestCardTap);
			QuestCards[i].gameObject.GetComponent<tk2dUIItem>().OnClickUIItem += new Action<tk2dUIItem>(HandleQuestCardTap);
		}

		// Init starts music and sets the background, which Reset would otherwise have done.
		Init();
		UpdateUi();
	}

	// -------------------------------------------------------------------------------
	// OnApplicationPause
	// -------------------------------------------------------------------------------
	private void OnApplicationPause(bool paused) {
		// Runs on both pause and resume, since the flag is not checked, so the latest state is
		// written either way.
		SaveStateAsJson();
		PlayerPrefs.Save();
	}
	
	// -------------------------------------------------------------------------------
	// OnApplicationQuit
	// -------------------------------------------------------------------------------
	void OnApplicationQuit() {
		// The same save as on pause, for a normal quit.
		SaveStateAsJson();
		PlayerPrefs.Save();
	}
	
	// -------------------------------------------------------------------------------
	// SaveStateAsJson
	// -------------------------------------------------------------------------------
	public void SaveStateAsJson() {
		// SimpleJSON creates nested objects and arrays as keys and indexes are assigned, so the
		// whole tree is built from an empty object.
		JSONNode json = JSONNode.Parse("{}");
		json["_currentLevel"].AsInt = _currentLevel;
		json["_currentEpisodeNumber"].AsInt = _currentEpisodeNumber;
		json["_timeRemaining"].AsInt = _timeRemaining;
		json["_haveKey"].AsBool = _haveKey;
		json["_heroesRescued"].AsInt = _heroesRescued;
		json["_questsCompleted"].AsInt = _questsCompleted;
		json["_monstersKilled"].AsInt = _monstersKilled;

		// Before Reset has built a party, or once the run has ended, there is nothing worth
		// resuming, so only the counters are set and nothing is stored.
		if (_party == null || _isGameOver) {
			return;
		}

		// Heroes are saved in _party order, which LoadFromTemporarySave maps back onto slots 0, 1,
		// 2 and so on.
		int partyIndex = 0;
		foreach (UnitModel model in _party) {
			json["_party"][partyIndex] = model.ToJson();
			partyIndex++;
		}

		// Saved as an index, because model references cannot be stored. LoadFromTemporarySave
		// reads it back with _party[leaderIndex].
		int leaderIndex = _party.IndexOf(CurrentLeader);
		json["_partyLeaderIndex"].AsInt = leaderIndex;

		int tileIndex = 0;
		// Entries follow _tiles order, so entry i belongs to grid index i on load.
		foreach (GameObject o in _tiles) {
			Tile tile = o.GetComponent<Tile>();
			if (tile.Model != null) {
				json["_tiles"][tileIndex]["model"] = tile.Model.ToJson();
			} else {
				// Empty tiles still take an entry, which keeps the array aligned with the 25 grid
				// positions.
				json["_tiles"][tileIndex]["model"] = string.Empty;
			}

			json["_tiles"][tileIndex]["revealed"].AsBool = tile.IsRevealed;
			tileIndex++;
		}

		int questIndex = 0;
		foreach (QuestGroup quest in _quests) {
			json["_quests"][questIndex] = quest.AsJson();
			questIndex++;
		}

		int sideQuestIndex = 0;
		// Written as an array of pairs because LoadFromTemporarySave reads them back as [i]["key"]
		// and [i]["value"].
		foreach (string key in _sideQuestsCompleted.Keys) {
			json["_sideQuestsCompleted"][sideQuestIndex]["key"] = key;
			json["_sideQuestsCompleted"][sideQuestIndex]["value"].AsInt = _sideQuestsCompleted[key];
			sideQuestIndex++;
		}

		print(json.ToString());
		// The whole run is kept as a single PlayerPrefs string under "continue", the key Start and
		// GameEnd delete.
		PlayerPrefs.SetString("continue", json.ToString());
		
		PlayerPrefs.Save();
	}

	// -------------------------------------------------------------------------------
	// DoAsyncReset
	// -------------------------------------------------------------------------------
	public void DoAsyncReset() {
		// Lets callers that are not coroutines start Reset.
		StartCoroutine(Reset());
	}

	// -------------------------------------------------------------------------------
	// ShowBurstOnSprite
	// -------------------------------------------------------------------------------
	public void ShowBurstOnSprite(UnitModel model, string burstSpriteName, float amount = 2f) {
		// Finds the tile holding this exact model and bursts over its unit sprite. TileWithModel
		// throws if the model is on no tile.
		Tile tile = TileWithModel(model);
		ShowBurstOnSprite(tile.Unit, burstSpriteName, amount);
	}

	// -------------------------------------------------------------------------------
	// ShowBurstOnSprite
	// -------------------------------------------------------------------------------
	public void ShowBurstOnSprite(GameObject target, string burstSpriteName, float amount = 2f) {
		// Spawns a UI sprite in front of target. Over 0.2 s it scales to amount and fades to
		// transparent; for example, TileRevealed passes 1.5 to grow the circle to 1.5x over the
		// clock.
		tk2dSprite burstSprite = (Instantiate(PrefabManager.Instance.UiSprite) as GameObject).GetComponent<tk2dSprite>();
		burstSprite.SwitchSprite(burstSpriteName);
		burstSprite.gameObject.PutInFrontOf(target);

		HOTween.To(burstSprite.gameObject.transform, 0.2f, new TweenParms().Prop("localScale", new Vector3(amount, amount, 1)).OnComplete(() => {
		}));

		// The fade's completion destroys the sprite, so each burst cleans itself up after 0.2 s.
		HOTween.To(burstSprite, 0.2f, new TweenParms().Prop("color", new Color(1, 1, 1, 0)).OnComplete(() => {
			Destroy(burstSprite.gameObject);
		}));
	}

	// -------------------------------------------------------------------------------
	// ShowObjective
	// -------------------------------------------------------------------------------
	IEnumerator ShowObjective() {
		// The coroutine waits until the field is cleared or the dialog is destroyed; Unity's
		// overloaded null check treats a destroyed object as null.
		_objectiveDialog = (Instantiate(PrefabManager.Instance.ObjectiveDialog) as GameObject).GetComponent<ObjectiveDialog>();
		
		while (_objectiveDialog != null) {
			yield return null;
		}
	}

	// -------------------------------------------------------------------------------
	// StartShowTutorialWithContent
	// -------------------------------------------------------------------------------
	IEnumerator StartShowTutorialWithContent(string tutorialKey, params object[] content) {
		// Each tutorial appears once per device. The key's presence in PlayerPrefs is the only
		// record that it was seen.
		if (PlayerPrefs.HasKey(tutorialKey)) {
			yield break;
		}
		// Marked before the dialog is built, so a tutorial that is interrupted will not show
		// again.
		PlayerPrefs.SetInt(tutorialKey, 1);

		TutorialDialog dialog = (Instantiate(PrefabManager.Instance.TutorialDialog) as GameObject).GetComponent<TutorialDialog>();
		dialog.Content = new List<object>();
		// The dialog takes a mix of localized strings and diagram prefabs, in display order.
		foreach (object o in content) {
			dialog.Content.Add(o);
		}
		DialogManager.Instance.AddDialog(dialog);
	}

	// -------------------------------------------------------------------------------
	// Init
	// -------------------------------------------------------------------------------
	private void Init() {
		// GetInt returns 0 for a missing key, so music stays off until the preference has been set
		// to 1.
		if (PlayerPrefs.GetInt(Constants.PREF_MUSIC) == 1) {
			gameObject.GetComponent<AudioSource>().Play();
		}
		// The field background sprite is chosen by name from the current episode.
		Background.spriteId = Background.GetSpriteIdByName(_currentEpisode.FieldBackgroundSpriteName);
	}

	// -------------------------------------------------------------------------------
	// Reset
	// -------------------------------------------------------------------------------
	public IEnumerator Reset() {
		// Init runs first so the music and background are ready before the goal dialog appears.
		Init();
		_questsCompleted = 0;
		_heroesRescued = 0;
		_monstersKilled = 0;
		_elements = new List<GameObject>();
		_currentLevel = 0;
		// Bonus turns from SaveManager are added on top of the base allowance. UpdateUi still
		// divides by TURNS_GIVEN alone, so the clock can start above its usual fill.
		_timeRemaining = Constants.TURNS_GIVEN + SaveManager.Instance.GetBonusTurns();
		_quests = new List<QuestGroup>();
		_party = new List<UnitModel>();
		_haveKey = false;
		TimerText.SetText(_timeRemaining + string.Empty);
		_sideQuestsCompleted = new Dictionary<string, int>();
		UpdateUi();

		// The goal dialog shows the episode's boss and stays up for two seconds before the floor
		// is built.
		GoalDialog goalDialog = (Instantiate(PrefabManager.Instance.GoalDialog) as GameObject).GetComponent<GoalDialog>();
		goalDialog.SetModel(_currentEpisode.BossType);
		DialogManager.Instance.AddDialog(goalDialog);
		yield return new WaitForSeconds(2f);

		// The floor and its quests are built before the party, so the tiles' entrance animation
		// begins first.
		CreateNewFloor();

		
		// Every slot is shrunk to zero and queued for the entrance animation, then hidden. The
		// loop below re-enables only the slots that receive a hero.
		foreach (PartyMember member in PartyMemberInfo) {
			_elements.Add(member.gameObject);
			member.gameObject.transform.localScale = Vector3.zero;
		}
		foreach (PartyMember member in PartyMemberInfo) {
			member.gameObject.SetActive(false);
		}

		// Ordering by a random key shuffles the unlocked hero names.
		var ordered = SaveManager.Instance.GetListOfUnlockedHeroNames().OrderBy(o => UnityEngine.Random.Range(0,999)).ToList();
		// When the party size exceeds the number of unlocked heroes, the extra slots pick from the
		// list at random. For example, with 2 heroes unlocked and size 3, slots 0 and 1 differ and
		// slot 2 repeats one of them.
		for (int i = 0; i < SaveManager.Instance.GetPartySize(); i++) {
			PartyMemberInfo[i].gameObject.SetActive(true);
			string key = string.Empty;
			if (i < ordered.Count) {
				key = ordered[i];
			} else {
				key = ordered[UnityEngine.Random.Range(0, ordered.Count)];
			}
			// Each hero is a copy of the Data model, with bonus life added to both Health and
			// MaxHealth and bonus attack added to Attack.
			UnitModel model = Data.Instance.ModelByKey(key).Copy();
			model.Health += SaveManager.Instance.GetBonusLife();
			model.MaxHealth += SaveManager.Instance.GetBonusLife();
			model.Attack += SaveManager.Instance.GetBonusAttack();
			_party.Add(model);
			PartyMemberInfo[i].SetDataModel(model);
			PartyMemberInfo[i].gameObject.GetComponent<tk2dUIItem>().OnClickUIItem += new Action<tk2dUIItem>(HandleOnClickUIItem);
		}
		// The first slot's hero always starts as leader.
		MakeLeader(_party[0]);
		CenterPartyMembers(true);
		// Waits for the staggered pop-in of the party slots, then pauses 1.4 s more before the
		// first tutorial.
		yield return StartCoroutine(StartDramaticEntrance(_elements));
		yield return new WaitForSeconds(1.4f);

		yield return StartCoroutine(StartShowTutorialWithContent(Constants.TUTORIAL_TAP_TO_EXPLORE, "TUTORIAL_TAP_TO_EXPLORE_CONTENT1".Localized()));

		yield return null;
	}

	// -------------------------------------------------------------------------------
	// CenterPartyMembers
	// -------------------------------------------------------------------------------
	private void CenterPartyMembers(bool requiresCenter) {
		// Callers pass false to keep the scene's slot positions, as a full party does on load.
		if (!requiresCenter) {
			return;
		}

		// The row is centred on x = 0 with 60 units between slots. With 3 heroes, startX = -60,
		// giving -60, 0 and 60.
		int startX = (_party.Count - 1) * -30;
		int startY = -175;
		int incrementor = 60;
		for(int i = 0; i < _party.Count; i++) {
			// Slot i is moved for party index i, so this relies on _party and the active slots
			// sharing the same order.
			PartyMember member = PartyMemberInfo[i];
			member.gameObject.transform.position = new Vector3(startX, startY, member.transform.position.z);
			startX += incrementor;
		}
	}

	// -------------------------------------------------------------------------------
	// UnitRevealed
	// -------------------------------------------------------------------------------
	public void UnitRevealed(UnitModel model) {
		// Revealing a monster notifies both the current leader and the monster. The other unit
		// types only trigger their one-time tutorials, matched by lower-case key.
		if (model.UnitType == UnitTypeEnum.Monster) {
			// this also tells monsters that info about this particular hero
			(CurrentLeader as HeroModel).OnMonsterRevealed(model as MonsterModel);
			(model as MonsterModel).RevealedBy(CurrentLeader);
			StartCoroutine(StartShowTutorialWithContent(Constants.TUTORIAL_MONSTER_DISCOVERED, "TUTORIAL_MONSTER_DISCOVERED_CONTENT1".Localized(), PrefabManager.Instance.DiagramMonsterFormation, "TUTORIAL_MONSTER_DISCOVERED_CONTENT2".Localized()));

		} else if (model.UnitType == UnitTypeEnum.Hero) {
			StartCoroutine(StartShowTutorialWithContent(Constants.TUTORIAL_HERO_DISCOVERED, "TUTORIAL_HERO_DISCOVERED_CONTENT1".Localized(), PrefabManager.Instance.DiagramHeroFormation, "TUTORIAL_HERO_DISCOVERED_CONTENT2".Localized()));
		} else if (model.Key.ToLower().Equals("stairs")) {
			StartCoroutine(StartShowTutorialWithContent(Constants.TUTORIAL_STAIRS_DISCOVERED, "TUTORIAL_STAIRS_DISCOVERED_CONTENT1".Localized()));
		} else if (model.Key.ToLower().Equals("tent")) {
			StartCoroutine(StartShowTutorialWithContent(Constants.TUTORIAL_CAMPSITE, "TUTORIAL_CAMPSITE_CONTENT1".Localized()));
		}

		// Effects are placed on the unit's tile object after ModifyEffectsObject has adjusted
		// them.
		if (model.EffectsPrefab != null) {
			GameObject obj = Instantiate(model.EffectsPrefab) as GameObject;
			model.ModifyEffectsObject(obj);
			obj.PutInFrontOf(TileWithModel(model).gameObject);
		}
	}

	// -------------------------------------------------------------------------------
	// PossibleUnlockedHeroQuests
	// -------------------------------------------------------------------------------
	private List<UnitModel> PossibleUnlockedHeroQuests() {
		// Copies of every unlocked hero, used as the pool for special rescue quests.
		List<UnitModel> result = new List<UnitModel>();
		
		foreach (string key in SaveManager.Instance.GetListOfUnlockedHeroNames()) {
			UnitModel model = Data.Instance.HeroModelByName(key).Copy();
			result.Add(model);
		}
		
		return result;
	}

	// -------------------------------------------------------------------------------
	// CreateQuests
	// -------------------------------------------------------------------------------
	private void CreateQuests() {
		// Replaces all quests. CreateNewFloor runs this for every floor before GenerateUnits reads
		// the quests.
		_quests = new List<QuestGroup>();

		LevelModel currentEpisode = Data.Instance.LevelModels[_currentEpisodeNumber];
		// The shuffled order is assigned back to the episode's LevelModel in Data, so it stays
		// shuffled there too.
		currentEpisode.QuestTypes = currentEpisode.QuestTypes.OrderBy(o => UnityEngine.Random.Range(0, 999)).ToList();

		// find monsters for 1 & 2
		List<UnitModel> monsters = currentEpisode.QuestTypes.Where(o => o.UnitType == UnitTypeEnum.Monster).ToList();
		
		// find a hero for 3
		List<UnitModel> heroes = currentEpisode.QuestTypes.Where(o => o.UnitType == UnitTypeEnum.Hero).ToList();
		
		// 3 could be a basic quest, or a special unlocked quest
		List<UnitModel> heroUnlocks = PossibleUnlockedHeroQuests();
		// The special pool also contains the basic heroes, so the special branch can still pick a
		// basic hero.
		heroUnlocks.AddRange(heroes);
		
		// we're allowing roughly 50% chance of seeing a special quest
		int roll = UnityEngine.Random.Range(0, 100);
		// Range(0, 100) gives 0 to 99, and 51 to 99 passes, so the special pool is used 49 times
		// in 100.
		if (roll > 50) {
			heroes = heroUnlocks;
		}

		heroes = heroes.OrderBy(o => UnityEngine.Random.Range(0, 999)).ToList();

		List<UnitModel> randomQuests = new List<UnitModel>();
		randomQuests.Add(monsters[0].Copy());
		randomQuests.Add(monsters[1].Copy());
		
		UnitModel heroQuest = heroes[0].Copy();
		
		randomQuests.Add(heroQuest);
		
		// Shuffles which card slot each of the three quests lands in.
		randomQuests = randomQuests.OrderBy(o => UnityEngine.Random.Range(0, 999)).ToList();
		// On the boss floor the first quest, after the shuffle, is replaced by the episode's
		// BossType model itself, not a copy.
		if (_currentEpisode.BossDepth == _currentLevel) {
			randomQuests[0] = currentEpisode.BossType;
		}
		// Reads randomQuests[i] for every card, so there can be at most three cards.
		for (int i = 0; i < QuestCards.Count; i++) {
			QuestCards[i].SetModel(randomQuests[i]);
			QuestCards[i].gameObject.GetComponent<tk2dUIItem>().OnClickUIItem -= new Action<tk2dUIItem>(HandleQuestCardTap);
			QuestCards[i].gameObject.GetComponent<tk2dUIItem>().OnClickUIItem += new Action<tk2dUIItem>(HandleQuestCardTap);
			QuestGroup group = null;
			if (randomQuests[i].UnitType == UnitTypeEnum.Monster) {
				group = new KillQuestGroup();
				// A kill quest whose unit shares the boss's name, ignoring case, is the one that
				// wins the episode when completed.
				if (_currentEpisode.BossType.Name.ToLower().Equals(randomQuests[i].Name.ToLower())) {
					group.IsVictory = true;
				}
			} else if (randomQuests[i].UnitType == UnitTypeEnum.Hero) {
				group = new RescueQuestGroup();
			}

			// The quest keeps its own copy as BaseUnit; GenerateUnits copies it again for each
			// tile it fills.
			group.BaseUnit = randomQuests[i].Copy();
			_quests.Add(group);

		}
	}

	// -------------------------------------------------------------------------------
	// HandleQuestCardTap
	// -------------------------------------------------------------------------------
	void HandleQuestCardTap (tk2dUIItem obj)
	{
		// Opens an info dialog for whichever unit the tapped card shows.
		QuestCard card = obj.gameObject.GetComponent<QuestCard>();
		UnitModel model = card.GetModel();
		QuestInfoDialog qid = (Instantiate(PrefabManager.Instance.QuestInfoDialog) as GameObject).GetComponent<QuestInfoDialog>();
		qid.SetModel(model);
	}

	// -------------------------------------------------------------------------------
	// CreateNewFloor
	// -------------------------------------------------------------------------------
	private void CreateNewFloor() {
		// All cards are reset to not completed before the new floor's quests are assigned.
		foreach (QuestCard card in QuestCards) {
			card.CompleteQuest(false);
		}

		// Null only before the first floor. Later calls destroy the previous floor's tiles along
		// with anything parented to them.
		if (_tiles != null) {
			foreach (GameObject o in _tiles) {
				Destroy(o);
			}
		}

		// The key never carries over to a new floor.
		_haveKey = false;
		_tiles = new List<GameObject>();

		int startX = -100;
		int startY = 96;
		int x = startX;
		int y = startY;
		int z = -5;
		for (int yy = 0; yy < 5; yy++) {
			for (int xx = 0; xx < 5; xx++) {
				GameObject tileObject = Instantiate(PrefabManager.Instance.Tile) as GameObject;
				tileObject.GetComponent<Tile>().SetupWithDoodadSpriteNames(_currentEpisode.DoodadSpriteNames);
				tileObject.GetComponent<Tile>().ChooseFromTileSprites(_currentEpisode.TileSpriteNames);
				tileObject.GetComponent<tk2dBaseSprite>().SwitchSprite(_currentEpisode.FloorSpriteName);

				_tiles.Add(tileObject);
				tileObject.transform.parent = FieldBackground.transform;
				tileObject.transform.position = new Vector3(x, y, z);
				// Tiles start at zero scale and are grown by StartDramaticEntrance at the end of
				// this method.
				tileObject.transform.localScale = Vector3.zero;

				x += 50;
				if (x > 130) {
					y -= 50;
					x = startX;
					z -= 1;
				}
			}
		}

		// Quests must exist before GenerateUnits, which places each quest's BaseUnit formation.
		CreateQuests();
		GenerateUnits();

		// Only active cards count for centring, with 90 units between cards. Three cards start at
		// -(3 - 1) * 45 = -90, giving -90, 0 and 90.
		int displayCount = QuestCards.Where(o => o.gameObject.activeSelf == true).ToList().Count;
		int cstartX = (displayCount - 1) * -45;
		foreach (QuestCard card in QuestCards) {
            card.gameObject.transform.position = new Vector3(cstartX, 158, card.Z());
			cstartX += 90;
		}

		// _currentLevel is zero-based, so the first floor is shown as 1.
		ShowLevel(_currentLevel + 1);

		StartCoroutine(StartDramaticEntrance(_tiles));
	}

	// -------------------------------------------------------------------------------
	// GenerateUnits
	// -------------------------------------------------------------------------------
	private void GenerateUnits() {
		// place the three quest formations on free positions
		for (int i = 0; i < 3; i++) {
			// Three formations, one for each quest in _quests order, matching cards 0 to 2.
			int startTile = UnityEngine.Random.Range(0,  _tiles.Count);

			print("tile " + startTile);

			UnitModel unit = _quests[i].BaseUnit;

			// Legal top-left corners are shuffled and the first is used, so formations take random
			// free spots. Earlier formations already occupy tiles.
			List<Vector2> coords = ValidFormationPositions(unit);
            coords.Shuffle();
			// A formation that cannot fit marks its quest completed. CheckCompletedQuests then
			// never completes it, and it cannot hold the key.
			if (coords.Count == 0) {
				print("no valid position");
				_quests[i].IsCompleted = true;
				QuestCards[i].SetInvalid();
				
			} else {
				QuestCards[i].SetValid();
				Vector2 startCoord = coords.First();
				_quests[i].IsValid = true;
				// Pattern is a 4x4 mask read row by row. A cell (x, y) of a formation at corner
				// (sx, sy) goes to tile (sx + x) + 5 * (sy + y); corner (1, 2) and cell (2, 1)
				// give tile 3 + 5 * 3 = 18.
				for (int y = 0; y < 4; y++) {
					for (int x = 0; x < 4; x++) {
						if (unit.Pattern[x + y * 4] == 1) {
							// Each filled cell gets its own copy, so formation members take damage
							// and die separately.
							UnitModel model = unit.Copy();
							Tile formationTile = _tiles[((int)startCoord.x + x) + 5 * (y + (int)startCoord.y)].GetComponent<Tile>();
							formationTile.Model = model;
							formationTile.Unit.GetComponent<tk2dSprite>().SwitchSprite(model.SpriteName);
							_quests[i].Units.Add(model);
						}
					}
				}
			}
		}

		Tile stairTile = GetRandomUnoccupiedTile();

		// put stairs
		if (_currentEpisode.BossDepth != _currentLevel) {
			stairTile.Model = new StairModel();
			stairTile.SetModel(new StairModel());
			
			// Needs at least one unfinished monster quest; otherwise Range(0, 0) returns 0 and the
			// indexer below throws.
			List<QuestGroup> monsterQuests = _quests.Where(o => o.BaseUnit.UnitType == UnitTypeEnum.Monster && !o.IsCompleted).ToList();
			QuestGroup monsterQuest = monsterQuests[UnityEngine.Random.Range(0, monsterQuests.Count)];
			UnitModel monster = monsterQuest.Units[UnityEngine.Random.Range(0, monsterQuest.Units.Count)];
			(monster as MonsterModel).HasKey = true;
		}


		// put camp
		Tile tentTile = GetRandomUnoccupiedTile();
		// Every floor gets one campsite on a random empty tile.
		tentTile.SetModel(new TentModel());

		// put potions
		List<UnitModel> potions = Data.Instance.AllModels.Where(o => o.UnitType == UnitTypeEnum.Potion).ToList();
		// Two potions per floor. A roll of 0 to 69 gives a common potion (70%), 70 to 79 a rare
		// one (10%) and 80 to 99 an epic one (20%).
		for (int i = 0; i < 2; i++) {
			List<UnitModel> potionSet = new List<UnitModel>();
			
			int roll = UnityEngine.Random.Range(0, 100);
			if (roll < 70) {
				potionSet = potions.Where(o => (o as PotionModel).Rarity == PotionRarity.Common).ToList();
			} else if (roll < 80) {
				potionSet = potions.Where(o => (o as PotionModel).Rarity == PotionRarity.Rare).ToList();
			} else {
				potionSet = potions.Where(o => (o as PotionModel).Rarity == PotionRarity.Epic).ToList();
			}

			// A copy of a random potion from the chosen rarity; the rarity must have at least one
			// potion.
			UnitModel originalPot = potionSet[UnityEngine.Random.Range(0, potionSet.Count)].Copy();

			Tile potionTile = GetRandomUnoccupiedTile();
			potionTile.SetModel(originalPot);
		}
	}

	// -------------------------------------------------------------------------------
	// PotionTapped
	// -------------------------------------------------------------------------------
	public void PotionTapped(PotionModel potion) {
		// While _potionDialog is set, tapping a party member uses the potion on that hero (see
		// HandleOnClickUIItem).
		_potionDialog = (Instantiate(PrefabManager.Instance.PotionDialog) as GameObject).GetComponent<PotionDialog>();
		_potionDialog.SetModel(potion);
		DialogManager.Instance.AddDialog(_potionDialog.GetComponent<BaseDialog>());
		// The dialog's Exiting event clears the field again, which ends potion mode.
		_potionDialog.Exiting += new EventHandler<EventArgs>(PotionDialogExiting);
		// Brings the party slots to z = -100 so they stay tappable over the dialog.
		MovePartySpritesForward();
	}

	// -------------------------------------------------------------------------------
	// PotionDialogExiting
	// -------------------------------------------------------------------------------
	void PotionDialogExiting (object sender, EventArgs e)
	{
		// Unsubscribes before clearing so no handler is left on the dialog.
		_potionDialog.Exiting -= new EventHandler<EventArgs>(PotionDialogExiting);
		_potionDialog = null;
	}

	// -------------------------------------------------------------------------------
	// DropKey
	// -------------------------------------------------------------------------------
	public void DropKey(UnitModel model) {
		// Runs as a coroutine so the animation can wait for the battle to finish.
		StartCoroutine(StartKeyAnimation(model));
	}

	// -------------------------------------------------------------------------------
	// StartKeyAnimation
	// -------------------------------------------------------------------------------
	private IEnumerator StartKeyAnimation(UnitModel model) {

		// The key only appears once the battle dialog has closed or been destroyed.
		while (_battleDialog != null) {
			yield return null;
		}

		Tile tile = TileWithModel(model);
		GameObject keySprite = (Instantiate(PrefabManager.Instance.UnitSprite) as GameObject);
		keySprite.GetComponent<tk2dSprite>().SwitchSprite("unit_key");
		keySprite.PutInFrontOf(tile.Unit);

		keySprite.transform.localScale = Vector3.zero;

		// The key grows in over 0.35 s; the 0.6 s wait leaves a short hold before it moves.
		HOTween.To(keySprite.transform, 0.35f, new TweenParms().Prop("localScale", new Vector3(1f, 1f, 1f)).OnComplete(() => {
		}));
		yield return new WaitForSeconds(0.6f);

		// The stairs are found by a fresh StairModel's name, which has to match the name on the
		// placed stairs.
		Tile stairTile = FindTileWithName(new StairModel().Name);

		// The stairs are revealed and tapped-highlighted so the key has a visible target.
		stairTile.RevealIfNotRevealed();
		stairTile.gameObject.GetComponent<HighlightButton>().Tapped();
		HOTween.To(keySprite.transform, 0.35f, new TweenParms().Prop("position", stairTile.gameObject.transform.position));
		yield return new WaitForSeconds(0.35f);

		HOTween.To(keySprite.GetComponent<tk2dBaseSprite>(), 0.35f, new TweenParms().Prop("color", new Color(1, 1, 1, 0)));
		this.PlaySound(PrefabManager.Instance.DoorOpened, 1f);

		tk2dSprite stairSprite = stairTile.Unit.GetComponent<tk2dSprite>();
		// Fades every sprite under the stairs sprite except the stairs sprite itself, which
		// removes the lock drawn by StairsRevealed or LoadFromTemporarySave.
		foreach (tk2dSprite child in stairSprite.GetComponentsInChildren<tk2dSprite>()) {
			if (child == stairSprite) {
				continue;
			}
			HOTween.To(child, 0.35f, new TweenParms().Prop("color", new Color(1, 1, 1, 0)).OnComplete(() => {
				// _haveKey turns true only when a lock fade completes, so the stairs stay locked
				// during the 0.35 s fade.
				_haveKey = true;
			}));
		}

		GameObject bouncingGoText = (Instantiate(PrefabManager.Instance.BouncingGoText) as GameObject);
		bouncingGoText.PutInFrontOf(stairTile.Unit);
		bouncingGoText.Adjust(7f, 10f);
		// Parented to the stair tile, so it is destroyed with the tiles when the next floor is
		// built.
		bouncingGoText.transform.parent = stairTile.transform;
	}

	// -------------------------------------------------------------------------------
	// DebugSetTurns
	// -------------------------------------------------------------------------------
	public void DebugSetTurns() {
		// Puts the counter back to the base allowance without bonus turns.
		_timeRemaining = Constants.TURNS_GIVEN;
		UpdateUi();
	}

	// -------------------------------------------------------------------------------
	// FindTileWithName
	// -------------------------------------------------------------------------------
	public Tile FindTileWithName(string name) {
		foreach (GameObject o in _tiles) {
			Tile tile = o.GetComponent<Tile>();
			// Exact, case-sensitive name match. The first matching tile in grid order is returned,
			// or null if none matches.
			if (tile.Model != null && tile.Model.Name.Equals(name)) {
				return tile;
			}
		}
		return null;
	}

	// -------------------------------------------------------------------------------
	// HeroJoined
	// -------------------------------------------------------------------------------
	public void HeroJoined(UnitModel model) {
		// The joining hero is a copy with the same life and attack bonuses as the starting party.
		UnitModel copiedModel = model.Copy();
		copiedModel.Health += SaveManager.Instance.GetBonusLife();
		copiedModel.MaxHealth += SaveManager.Instance.GetBonusLife();
		copiedModel.Attack += SaveManager.Instance.GetBonusAttack();
		_party.Add(copiedModel);
		// The first empty or dead slot takes the new hero.
		PartyMember member = PartyMemberInfoWithVacancy();
		// Holds whether the slot was already active. The row is re-centred only when a hidden slot
		// has just appeared; reusing a dead hero's visible slot keeps the layout.
		bool wasDeactivated = member.gameObject.activeSelf;
		member.gameObject.SetActive(true);
		member.SetDataModel(copiedModel);
		// Removing first keeps a reused slot at exactly one tap handler.
		member.gameObject.GetComponent<tk2dUIItem>().OnClickUIItem -= new Action<tk2dUIItem>(HandleOnClickUIItem);
		member.gameObject.GetComponent<tk2dUIItem>().OnClickUIItem += new Action<tk2dUIItem>(HandleOnClickUIItem);
		member.transform.localScale = Vector3.zero;
		HOTween.To(member.transform, 0.4f, new TweenParms().Prop("localScale", new Vector3(1f ,1f ,1f)));
		CenterPartyMembers(!wasDeactivated);
	}

	// -------------------------------------------------------------------------------
	// PartyMemberInfoWithVacancy
	// -------------------------------------------------------------------------------
	PartyMember PartyMemberInfoWithVacancy() {
		foreach (PartyMember member in PartyMemberInfo) {
			// A slot counts as vacant with no model or with a dead one. Returns null when every
			// slot holds a living hero.
			if (member.DataModel == null || (member.DataModel != null && member.DataModel.Health <= 0)) {
				return member;
			}
		}

		print("no vacancy");
		return null;
	}

	// -------------------------------------------------------------------------------
	// GetRandomUnoccupiedTile
	// -------------------------------------------------------------------------------
	Tile GetRandomUnoccupiedTile() {
		// A random empty tile. First throws when no tile is empty.
		List<Tile> unoccupiedTiles = UnoccupiedTiles().OrderBy(o => UnityEngine.Random.Range(0, 999)).ToList();
		return unoccupiedTiles.First();
	}

	// -------------------------------------------------------------------------------
	// UnoccupiedTiles
	// -------------------------------------------------------------------------------
	List<Tile> UnoccupiedTiles() {
		List<Tile> result = new List<Tile>();
		foreach (GameObject o in _tiles) {
			Tile tile = o.GetComponent<Tile>();
			// A tile is occupied as soon as it has any model, dead units included.
			if (tile.Model == null) {
				result.Add(tile);
			}
		}
		return result;
	}

	// -------------------------------------------------------------------------------
	// ValidFormationPositions
	// -------------------------------------------------------------------------------
	private List<Vector2> ValidFormationPositions(UnitModel model) {
		// Collects every corner (xx, yy) from which the whole pattern fits on empty tiles.
		List<Vector2> result = new List<Vector2>();
		// 0 to 4
		// 0 to 4
		for (int yy = 0; yy < 5; yy++) {
			for(int xx = 0; xx < 5; xx++) {
				// check 4x4 square
				bool isValid = true;
				for (int y = 0; y < 4; y++) {
					for (int x = 0; x < 4; x++) {
						if (model.Pattern[x + y * 4] == 1) {
							int index = xx + x + 5 * (y + yy);
							
							// Three rejections: the index runs past the bottom row, the tile
							// already has a model, or the column goes past 4. Without the column
							// test a cell would wrap onto the next row; corner xx = 3 with cell x
							// = 2 reaches column 5 and is rejected even though its index exists.
							if (index >= _tiles.Count || _tiles[index].GetComponent<Tile>().Model != null || x + xx > 4) {
								isValid = false;
								// Leaves only the x loop, but isValid stays false, so the corner
								// is rejected.
								break;
							}
						}
					}
				}
				if (isValid) {
					result.Add(new Vector2(xx, yy));
				}
			}
		}
		foreach (Vector2 v in result) {
			print(v.x + ", " + v.y);
		}
		return result;
	}

	// -------------------------------------------------------------------------------
	// HandleOnClickUIItem
	// -------------------------------------------------------------------------------
	private void HandleOnClickUIItem(tk2dUIItem obj) {
		// Taps are handled in priority order: join-party choice, dead hero, potion use, leader
		// change during battle, long press, and finally the choose-leader dialog.
		UnitModel model = obj.gameObject.GetComponent<PartyMember>().DataModel;

		// With a join dialog open and a full party of four, the tapped hero is swapped for the
		// newcomer and the dialog closes.
		if (_joinPartyDialog != null && _party.Count == 4) {
			ReplacePartyMember(obj.gameObject.GetComponent<PartyMember>());
			DialogManager.Instance.DismissCurrentDialog(true);
			_joinPartyDialog = null;
			return;
		} else if (_joinPartyDialog != null) {
			return;
		}
	
		if (model.Health <= 0) {
			return;
		}

		// In potion mode the tapped living hero drinks the potion, the potion's tile treats its
		// unit as dead, and dismissing the dialog ends the mode through PotionDialogExiting.
		if (_potionDialog != null) {
			// tap on potion
			PotionModel potion = _potionDialog.GetModel();
			potion.UseOn(model as HeroModel);
			TileWithModel(potion).UnitDied();
			_potionDialog.Dismiss(true);
			return;
		}

		// During battle a tap makes that hero leader unless the dialog is locked. All other
		// behaviour is blocked.
		if (_battleDialog != null) {
			if (!_battleDialog.IsLocked) {
				MakeLeader(model);
			}
			return;
		}

		// A press held longer than 0.35 s is ignored and opens no dialog.
		if (obj.gameObject.GetComponent<PartyMember>().HoldDownElapsedTime() > 0.35f) {
			// prevents unclickable issue
			return;
		}

		// The choose-leader dialog is created once and reused while it exists.
		if (_dialogChooseLeader == null) {
			_dialogChooseLeader = (Instantiate(PrefabManager.Instance.ChooseLeaderDialog) as GameObject).GetComponent<DialogChooseLeader>();
		}

		MovePartySpritesForward();
		// The second argument tells the dialog whether the tapped hero is already the leader.
		_dialogChooseLeader.PopulateWithUnitModel(model, model == CurrentLeader);
	}
	
	// -------------------------------------------------------------------------------
	// MovePartySpritesForward
	// -------------------------------------------------------------------------------
	private void MovePartySpritesForward() {
		foreach (PartyMember member in PartyMemberInfo) {
			Vector3 p = member.gameObject.transform.position;
			// z = -100 lifts the slots above dialogs; MovePartySpritesBack returns them to -26.
			member.gameObject.transform.position = new Vector3(p.x, p.y, -100);
		}
	}

	// -------------------------------------------------------------------------------
	// ReplacePartyMember
	// -------------------------------------------------------------------------------
	private void ReplacePartyMember(PartyMember member) {
		UnitModel model = member.DataModel;
		// The newcomer's model comes straight from the join dialog and receives the usual life and
		// attack bonuses.
		UnitModel copiedModel = _joinPartyDialog.GetModel();
		copiedModel.Health += SaveManager.Instance.GetBonusLife();
		copiedModel.MaxHealth += SaveManager.Instance.GetBonusLife();
		copiedModel.Attack += SaveManager.Instance.GetBonusAttack();
		// The replacement takes the old hero's index, which keeps _party in step with the slots.
		// If the old model is not in _party, the newcomer is appended.
		int index = _party.IndexOf(model);
		if (index != -1) {
			_party.Remove(model);
			_party.Insert(index, copiedModel);
		} else {
			_party.Add(copiedModel);
		}
		print(_party.Count + " members in party");
		member.SetDataModel(copiedModel);
		// Replacing the leader passes leadership to the newcomer, so CurrentLeader never points at
		// a removed hero.
		if (model == CurrentLeader) {
			MakeLeader(copiedModel);
		}
	}

	// -------------------------------------------------------------------------------
	// StartDramaticEntrance
	// -------------------------------------------------------------------------------
	private IEnumerator StartDramaticEntrance(List<GameObject> goList) {
		foreach (GameObject go in goList) {
			// Each object grows from its current scale to 1 over 0.3 s, started 0.05 s apart; the
			// last of 25 tiles starts 1.2 s after the first.
			Tweener t = HOTween.To(go.transform, 0.3f, new TweenParms().Prop("localScale", new Vector3(1f, 1f, 1f)));
			t.easeType = EaseType.EaseInOutQuint;
			yield return new WaitForSeconds(0.05f);
		}
	}

	// -------------------------------------------------------------------------------
	// ShowLevel
	// -------------------------------------------------------------------------------
	private void ShowLevel(int level) {
		LevelDialog levelIntro = (Instantiate(PrefabManager.Instance.LevelDialog) as GameObject).GetComponent<LevelDialog>();
		levelIntro.Level = level;
		// The dialog shows the floor out of BossDepth floors in total.
		levelIntro.NumLevels = _currentEpisode.BossDepth;
	}

	// -------------------------------------------------------------------------------
	// Update
	// -------------------------------------------------------------------------------
	private void Update() {
		if (_isNavigating) {
			// Lowers volume by 0.3 per second, so full volume is silent after about 3.3 s.
			gameObject.GetComponent<AudioSource>().volume -= 0.3f * Time.deltaTime;
		}

		// Escape opens options only when no battle is running and no other dialog is queued.
		if (Input.GetKey(KeyCode.Escape) && _battleDialog == null && !DialogManager.Instance.HasDialogs()) {
			OptionsDialog options = (Instantiate(PrefabManager.Instance.MenuDialog) as GameObject).GetComponent<OptionsDialog>();
			DialogManager.Instance.AddDialog(options);
		}
	}

	// -------------------------------------------------------------------------------
	// PlayStepSound
	// -------------------------------------------------------------------------------
	private void PlayStepSound() {
		// Range(0, 4) returns 0 to 3, so each of the four step sounds has an equal chance.
		int roll = UnityEngine.Random.Range(0, 4);
		if (roll == 0) {
			this.PlaySound(PrefabManager.Instance.SoundStep1, 0.2f);
		} else if (roll == 1) {
			this.PlaySound(PrefabManager.Instance.SoundStep2, 0.2f);
		} else if (roll == 2) {
			this.PlaySound(PrefabManager.Instance.SoundStep3, 0.2f);
		} else {
			this.PlaySound(PrefabManager.Instance.SoundStep4, 0.2f);
		}
	}

	// -------------------------------------------------------------------------------
	// UpdateUi
	// -------------------------------------------------------------------------------
	private void UpdateUi() {
		// The clock's clip rectangle starts at a y of 0.85 times the fraction of the base
		// allowance remaining. Half the turns left gives 0.5 * 0.85 = 0.425.
		float percentage = _timeRemaining / (float)Constants.TURNS_GIVEN;
		percentage *= 0.85f;
		ClockEmpty.ClipRect = new Rect(0f, percentage, 1f, 1f);
		TimerText.SetText(_timeRemaining + string.Empty);
	}

	// -------------------------------------------------------------------------------
	// TileRevealed
	// -------------------------------------------------------------------------------
	public void TileRevealed () {
		// Every revealed tile costs one turn.
		PlayStepSound();
		_timeRemaining--;
		TimerText.SetText(_timeRemaining + string.Empty);
		ShowBurstOnSprite(ClockEmpty.gameObject, "ui_red_circle", 1.5f);
		// Exact matches, so each tutorial can only trigger as the counter passes that value.
		// StartShowTutorialWithContent still shows each one once per device.
		if (_timeRemaining == 85) {
			StartCoroutine(StartShowTutorialWithContent(Constants.TUTORIAL_CHANGE_LEADER, "TUTORIAL_CHANGE_LEADER_CONTENT1".Localized(), "TUTORIAL_CHANGE_LEADER_CONTENT2".Localized()));
		} else if (_timeRemaining == 70) {
			StartCoroutine(StartShowTutorialWithContent(Constants.TUTORIAL_VIEW_QUEST_INFO, "TUTORIAL_VIEW_QUEST_INFO_CONTENT1".Localized(), "TUTORIAL_VIEW_QUEST_INFO_CONTENT2".Localized()));
		} else if (_timeRemaining == 55) {
			StartCoroutine(StartShowTutorialWithContent(Constants.TUTORIAL_COMPLETE, "TUTORIAL_COMPLETE_CONTENT1".Localized(), "TUTORIAL_COMPLETE_CONTENT2".Localized()));
		}
		// Quests are checked before running out of turns. If this reveal ends the run through
		// DeclareVictory, GameEnd has set _isGameOver and the out-of-turns defeat is skipped.
		CheckCompletedQuests();
		CheckTimeDefeatCondition();
		// The leader's own reveal hook runs after the turn has been spent and the checks are done.
		CurrentLeader.OnTileExplored();
		UpdateUi();
	}

	// -------------------------------------------------------------------------------
	// Attack
	// -------------------------------------------------------------------------------
	public void Attack(UnitModel attacker, UnitModel defender) {
		// The attacker works out the damage against this defender, and the defender applies it
		// along with the attacker reference.
		defender.TakeDamage(attacker, attacker.GetDamage(defender));
	}

	// -------------------------------------------------------------------------------
	// VisibleEnemyCount
	// -------------------------------------------------------------------------------
	public int VisibleEnemyCount() {
		int result = 0;
		foreach (GameObject o in _tiles) {
			Tile tile = o.GetComponent<Tile>();
			// Counts monsters that are revealed and alive; dead or hidden monsters are left out.
			if (tile.Model != null && tile.Model.UnitType == UnitTypeEnum.Monster && tile.IsRevealed && tile.Model.Health > 0) {
				result++;
			}
		}
		return result;
	}

	// -------------------------------------------------------------------------------
	// MakeLeader
	// -------------------------------------------------------------------------------
	public void MakeLeader(UnitModel model) {
		// Every slot is updated, so only the slot holding exactly this model shows as leader.
		CurrentLeader = model;

		// An open battle dialog switches to the new leader straight away.
		if (_battleDialog != null) {
			_battleDialog.UpdateHero(model, false);
		}

		foreach (PartyMember member in PartyMemberInfo) {
			if (member.DataModel == model) {
				member.MakeLeader(true);
			} else {
				member.MakeLeader(false);
			}
		}
	}

	// -------------------------------------------------------------------------------
	// BattleAftermath
	// -------------------------------------------------------------------------------
	public void BattleAftermath(UnitModel hero, UnitModel monster) {
		// Runs as a coroutine so the follow-up can wait for the battle dialog to close.
		StartCoroutine(StartBattleAftermath(hero, monster));
	}

	// -------------------------------------------------------------------------------
	// HeroRevealed
	// -------------------------------------------------------------------------------
	public void HeroRevealed(HeroModel hero) {
		// A revealed hero counts towards side-quest unlocks under its key and adds to the rescued
		// tally.
		TallyQuestComplete(hero);
		_heroesRescued++;
	}

	// -------------------------------------------------------------------------------
	// DoHeroDeath
	// -------------------------------------------------------------------------------
	public void DoHeroDeath(HeroModel hero) {
		// lock does nothing useful on one thread; what matters is that a living hero is made
		// leader before the dead leader is removed.
		lock (_party) {
			foreach (UnitModel model in _party) {
				// Only a dying leader triggers a search. The first hero in _party order that is
				// still alive becomes leader, and the dying hero is skipped because its health is
				// already zero or below.
				if (hero == CurrentLeader && model.Health > 0) {
					if (_battleDialog != null) {
						_battleDialog.UpdateHero(model, true);
					}
					MakeLeader(model);
					break;
				}
			}
			// The dead model is removed from _party, but its slot keeps it, which is how
			// PartyMemberInfoWithVacancy finds the slot again.
			_party.Remove(hero);
			CheckHeroDeathDefeatCondition();
		}
	}

	// -------------------------------------------------------------------------------
	// DoMonsterDeath
	// -------------------------------------------------------------------------------
	public void DoMonsterDeath(MonsterModel monster) {
		// The explosion copies the monster's sprite over the tile's unit before the tile is marked
		// dead.
		GameObject tileObject = TileWithModel(monster).gameObject;
		tk2dSprite sprite = tileObject.GetComponent<Tile>().Unit.GetComponent<tk2dSprite>();
		DoExplodingHighlightSprite(sprite.gameObject, monster.SpriteName);

		// Living and total monsters on the current floor's tiles.
		int monstersLeft = _tiles.Where(o => o.GetComponent<Tile>().Model != null && o.GetComponent<Tile>().Model.Health > 0 && o.GetComponent<Tile>().Model.UnitType == UnitTypeEnum.Monster).ToList().Count;
		int monstersTotal = _tiles.Where(o => o.GetComponent<Tile>().Model != null && o.GetComponent<Tile>().Model.UnitType == UnitTypeEnum.Monster).ToList().Count;
		print("monstersLeft: " + monstersLeft + " out of " + monstersTotal);
		int monstersDead = monstersTotal - monstersLeft;

		// dropBase = 100^(1/total), so dropBase^monstersDead reaches 100 when every monster is
		// dead. With 10 monsters and 5 killed: dropBase ≈ 1.585, power = 25 + 10 = 35, a 35% chance.
		float dropBase = Mathf.Pow(100f, 100f / monstersTotal / 100f);
		float power = 5f * monstersDead + Mathf.Pow(dropBase, monstersDead);

		// The roll is 0 to 99. Once every monster is dead, power is 5 * total + 100, which beats
		// any roll.
		int roll = UnityEngine.Random.Range(0, 100);
		print(power + " vs " + roll);

		// No key drops once the key is held or on the boss floor.
		if (power > roll && !_haveKey && _currentLevel != _currentEpisode.BossDepth) {
			DropKey(monster);
		}

		// The kill is then recorded on the tile, in the kill count and in the side-quest tally.
		TileWithModel(monster).UnitDied();
		_monstersKilled++;
		TallyQuestComplete(monster);
	}

	// -------------------------------------------------------------------------------
	// DoExplodingHighlightSprite
	// -------------------------------------------------------------------------------
	private void DoExplodingHighlightSprite(GameObject target, string spriteName) {
		// The sprite shows the given sprite name and is placed in front of target. Its prefab
		// handles the rest of the effect.
		tk2dSprite burstSprite = (Instantiate(PrefabManager.Instance.ExplodingHighlightSprite) as GameObject).GetComponent<tk2dSprite>();
		burstSprite.SwitchSprite(spriteName);
		burstSprite.gameObject.PutInFrontOf(target);
	}

	// -------------------------------------------------------------------------------
	// TallyQuestComplete
	// -------------------------------------------------------------------------------
	private void TallyQuestComplete(UnitModel unit) {
		// Keys are stored in lower case, so differently cased keys add up under one entry.
		string key = unit.Key.ToLower();
		if (!_sideQuestsCompleted.ContainsKey(key)) {
			_sideQuestsCompleted[key] = 1;
		} else {
			_sideQuestsCompleted[key] = _sideQuestsCompleted[key] + 1;
		}
		foreach (string k in _sideQuestsCompleted.Keys) {
			int count = _sideQuestsCompleted[k];
			print(k + " " + count);
		}
	}

	// -------------------------------------------------------------------------------
	// StartBattleAftermath
	// -------------------------------------------------------------------------------
	public IEnumerator StartBattleAftermath(UnitModel hero, UnitModel monster) {
		if (hero.Health <= 0) {
			DoHeroDeath(hero as HeroModel);
		} else {
			// DoHeroDeath already checks for defeat; a living hero still has the whole party
			// checked.
			CheckHeroDeathDefeatCondition();
		}
		// Quests are checked right after the battle. The tutorial only appears once the battle
		// dialog has closed or been destroyed.
		CheckCompletedQuests();
		while (_battleDialog != null) {
			yield return null;
		}
		yield return StartCoroutine(StartShowTutorialWithContent(Constants.TUTORIAL_BATTLE_COMPLETE, "TUTORIAL_BATTLE_COMPLETE_CONTENT1".Localized(), "TUTORIAL_BATTLE_COMPLETE_CONTENT2".Localized(), "TUTORIAL_BATTLE_COMPLETE_CONTENT3".Localized()));
	}

	// -------------------------------------------------------------------------------
	// CheckCompletedQuests
	// -------------------------------------------------------------------------------
	private void CheckCompletedQuests() {
		// IsCompleted is set before CompleteQuest runs, so each quest completes at most once even
		// if checked again.
		foreach (QuestGroup quest in _quests) {
			if (!quest.IsCompleted && quest.IsCompletionRequirementMet()) {
				quest.IsCompleted = true;
				CompleteQuest(quest);
			}
		}
	}

	// -------------------------------------------------------------------------------
	// TileWithModel
	// -------------------------------------------------------------------------------
	private Tile TileWithModel(UnitModel model) {
		// Compares model references, not keys. First throws if no tile holds this exact model.
		return _tiles.Where(o => o.GetComponent<Tile>().Model == model).ToList().First().GetComponent<Tile>();
	}

	// -------------------------------------------------------------------------------
	// StartShowPartyDialog
	// -------------------------------------------------------------------------------
	IEnumerator StartShowPartyDialog(QuestGroup questGroup) {
		_joinPartyDialog = (Instantiate(PrefabManager.Instance.JoinPartyDialog) as GameObject).GetComponent<JoinPartyDialog>();
		// The second argument tells the dialog the party is full. The player then taps a hero to
		// replace (see HandleOnClickUIItem).
		_joinPartyDialog.Setup(questGroup.BaseUnit, _party.Count == 4);
		DialogManager.Instance.AddDialog(_joinPartyDialog);
		// The rescued formation's sprites are hidden and every member is marked rescued, so the
		// same heroes cannot be found again.
		foreach (UnitModel model in questGroup.Units) {
			Tile tile = TileWithModel(model);
			tile.Unit.SetActive(false);
			(model as HeroModel).SetRescued(true);
		}

		// The full-party tutorial waits until the join dialog is queued, and shows once per
		// device.
		if ( _party.Count == 4) {
			yield return StartCoroutine(StartShowTutorialWithContent(Constants.TUTORIAL_PARTY_FULL, "TUTORIAL_PARTY_FULL_CONTENT1".Localized(), "TUTORIAL_PARTY_FULL_CONTENT2".Localized()));
		}
	}

	// -------------------------------------------------------------------------------
	// CompleteQuest
	// -------------------------------------------------------------------------------
	private void CompleteQuest(QuestGroup questGroup) {
		// A rescue plays the completion sound, offers the hero to the party and runs the hero's
		// rescue hook on the quest's BaseUnit.
		if (questGroup is RescueQuestGroup) {
			this.PlaySound(PrefabManager.Instance.SoundQuestComplete, 1f);
			StartCoroutine(StartShowPartyDialog(questGroup));
			(questGroup.BaseUnit as HeroModel).OnRescue();
		} else if (questGroup is KillQuestGroup) {
			print("show quest complete!");
			// A victory quest ends the run here and returns early, so its card is not marked and
			// _questsCompleted is not incremented.
			if (questGroup.IsVictory) {
				DeclareVictory();
				return;
			}
		}
		// The card is found by the quest unit's name; every other completed quest marks its card
		// and adds to the count.
		QuestCard card = QuestCardForQuestGroup(questGroup);
		card.CompleteQuest(true);
		_questsCompleted++;
	}

	// -------------------------------------------------------------------------------
	// QuestCardForQuestGroup
	// -------------------------------------------------------------------------------
	private QuestCard QuestCardForQuestGroup(QuestGroup quest) {
		foreach (QuestCard card in QuestCards) {
			// Case-insensitive name match; the first card showing a unit with that name wins.
			if (card.GetModel().Name.ToLower().Equals(quest.BaseUnit.Name.ToLower())) {
				return card;
			}
		}
		print("SHOULD NEVER GET HERE, CAN'T FIND QUEST CARD!");
		return null;
	}

	// -------------------------------------------------------------------------------
	// CalculateScore
	// -------------------------------------------------------------------------------
	private int CalculateScore(bool victory) {
		int total = 0;
		// Each counter is multiplied by its weight from Constants and the products are summed.
		total += Constants.QUEST_COMPLETE * _questsCompleted;
		total += Constants.HERO_RESCUED * _heroesRescued;
		total += Constants.MONSTER_KILLED * _monstersKilled;
		if (victory) {
			// A win adds a bonus for each turn left and then multiplies by 1.5. For 100 points and
			// 2 turns left: (100 + 2 * bonus) * 1.5.
			total += Constants.TURN_REMAINING * _timeRemaining;
			// The cast drops any fraction after the multiplier.
			total = (int)(total * Constants.VICTORY_MULTIPLIER);
		}
		
		return total;
	}
	
	// -------------------------------------------------------------------------------
	// DeclareVictory
	// -------------------------------------------------------------------------------
	// CAUTION: don't code any logic in here, just fire off dialogs!
	// -------------------------------------------------------------------------------
	private void DeclareVictory() {
		// The victory screen reuses the DialogDefeat component with IsVictory set.
		DialogDefeat victoryDialog = (Instantiate(PrefabManager.Instance.VictoryDialog) as GameObject).GetComponent<DialogDefeat>();
		victoryDialog.Setup(_currentEpisodeNumber);
		victoryDialog.SetScore(CalculateScore(true), _heroesRescued, _monstersKilled, _questsCompleted, _timeRemaining);
		victoryDialog.IsVictory = true;
		victoryDialog.Message = "VICTORY_TRIUMPH".Localized();
		victoryDialog.NextEpisodeIndex = _currentEpisodeNumber + 1;
		victoryDialog.Navigating += new EventHandler<NavigationArgs>(HandleNavigation);
		// On the last episode there is no next episode, so the dialog hides its retry option.
		if (_currentEpisodeNumber + 1 >= Data.Instance.LevelModels.Count) {
			victoryDialog.HideRetry();
		}
		gameObject.GetComponent<AudioSource>().Stop();
		this.PlaySound(PrefabManager.Instance.VictoryString, 1f);
		DialogManager.Instance.AddDialog(victoryDialog);

		// store the next episode as unlocked
		if (_currentEpisodeNumber + 1 < Data.Instance.LevelModels.Count && SaveManager.Instance.UnlockLevel(_currentEpisodeNumber + 1)) {
			UnlockDialog unlockEpisode = (Instantiate(PrefabManager.Instance.UnlockDialog) as GameObject).GetComponent<UnlockDialog>();
			SideQuestModel sqm = new SideQuestModel();
			LevelModel nextLevel = Data.Instance.LevelModels[_currentEpisodeNumber + 1];
			string namePrefix = "EPISODE_NUM_NAME".Localized(nextLevel.Numeral, nextLevel.Name);
			sqm.Name = "EPISODE_UNLOCKED".Localized();
			sqm.SpriteName = nextLevel.SpriteName;
			sqm.Info = namePrefix;
			unlockEpisode.SetModel(sqm);
			DialogManager.Instance.AddDialog(unlockEpisode);
		}

		// Each platform has its own achievement id on the episode model; other platforms unlock
		// nothing here.
		if (Application.platform == RuntimePlatform.Android) {
			SocialWrapper.UnlockAchievement(_currentEpisode.AndroidAchievementId, null);
		} else if (Application.platform == RuntimePlatform.IPhonePlayer) {
			SocialWrapper.UnlockAchievement(_currentEpisode.iOSAchievementId, null);
		}

		// GameEnd comes last, after all dialogs are queued, so its unlock dialogs follow the
		// victory screen.
		GameEnd(true);
	}

	// -------------------------------------------------------------------------------
	// HandleNavigation
	// -------------------------------------------------------------------------------
	void HandleNavigation (object sender, NavigationArgs args)
	{
		// The flag makes Update fade the music while NavigateTo, from BaseManager, changes scene.
		_isNavigating = true;
		NavigateTo(args.Scene);
	}

	// -------------------------------------------------------------------------------
	// GameEnd
	// -------------------------------------------------------------------------------
	private void GameEnd(bool victory) {

		// Each side-quest count is added to the persistent total. Each key that SaveManager
		// reports as newly unlocked gets an unlock dialog and an achievement.
		foreach (string questKey in _sideQuestsCompleted.Keys) {
			int count = _sideQuestsCompleted[questKey];
			bool unlocked = SaveManager.Instance.AddCompletedQuestCountForQuestWithKey(questKey, count, _currentEpisodeNumber);
			if (unlocked) {
				SideQuestModel model = Data.Instance.SideQuestModelByKey(questKey);
				UnlockDialog dialog = (Instantiate(PrefabManager.Instance.UnlockDialog) as GameObject).GetComponent<UnlockDialog>();
				dialog.SetModel(model);
				SocialWrapper.UnlockAchievement(string.Empty, model);
				DialogManager.Instance.AddDialog(dialog);
			}
		}

		// The score is posted for this episode, with the victory bonus only when victory is true.
		SocialWrapper.PostScore(CalculateScore(victory), _currentEpisode);

		// Once set, SaveStateAsJson stores nothing, so quitting after this cannot bring back the
		// "continue" save deleted on the next line.
		_isGameOver = true;
		PlayerPrefs.DeleteKey("continue");
		SaveManager.Instance.Save();
	}

	// -------------------------------------------------------------------------------
	// CheckTimeDefeatCondition
	// -------------------------------------------------------------------------------
	private void CheckTimeDefeatCondition() {
		// The _isGameOver guard lets the out-of-turns defeat fire only once, even though several
		// paths call this.
		if (_timeRemaining <= 0 && !_isGameOver) {
			DialogDefeat defeatDialog = (Instantiate(PrefabManager.Instance.DefeatDialog) as GameObject).GetComponent<DialogDefeat>();
			defeatDialog.SetScore(CalculateScore(false), _heroesRescued, _monstersKilled, _questsCompleted, _timeRemaining);
			defeatDialog.Setup(_currentEpisodeNumber);
			defeatDialog.Navigating += new EventHandler<NavigationArgs>(HandleNavigation);
			defeatDialog.Message = "DEFEAT_OUT_OF_TURNS".Localized();
			gameObject.GetComponent<AudioSource>().Stop();
			this.PlaySound(PrefabManager.Instance.DefeatSting, 1f);
			DialogManager.Instance.AddDialog(defeatDialog);
			GameEnd(false);
		}
	}

	// -------------------------------------------------------------------------------
	// CheckHeroDeathDefeatCondition
	// -------------------------------------------------------------------------------
	private void CheckHeroDeathDefeatCondition() {
		bool hasLivingHero = false;
		// An empty party counts as no living hero and ends the run.
		foreach (UnitModel model in _party) {
			if (model.Health > 0) {
				hasLivingHero = true;
				break;
			}
		}
		
		if (!hasLivingHero) {
			// An open battle dialog is dismissed first so the defeat dialog is not stuck behind
			// it.
			if (_battleDialog != null) {
				_battleDialog.Dismiss();
			}
			DialogDefeat defeatDialog = (Instantiate(PrefabManager.Instance.DefeatDialog) as GameObject).GetComponent<DialogDefeat>();
			defeatDialog.SetScore(CalculateScore(false), _heroesRescued, _monstersKilled, _questsCompleted, _timeRemaining);
			defeatDialog.Setup(_currentEpisodeNumber);
			defeatDialog.Navigating += new EventHandler<NavigationArgs>(HandleNavigation);
			defeatDialog.Message = "DEFEAT_PERISHED".Localized();
			gameObject.GetComponent<AudioSource>().Stop();

			this.PlaySound(PrefabManager.Instance.DefeatSting, 1f);

			DialogManager.Instance.AddDialog(defeatDialog);
			GameEnd(false);
		}
	}

	// -------------------------------------------------------------------------------
	// PlayClip
	// -------------------------------------------------------------------------------
	public void PlayClip(AudioClip clip) {
		this.PlaySound(clip, 1f);
	}

	// -------------------------------------------------------------------------------
	// GlobalAttackModifierFor
	// -------------------------------------------------------------------------------
	public int GlobalAttackModifierFor(UnitModel model) {
		// Returns 0 for anything other than a hero or a monster.
		int sum = 0;
		if (model.UnitType == UnitTypeEnum.Hero) {
			bool foundGhost = false;
			foreach (GameObject o in _tiles) {
				Tile tile = o.GetComponent<Tile>();
				// Heroes lose the AbilityAmount of the first revealed living ghost. foundGhost
				// stops further ghosts from adding, so two ghosts with 2 each still give -2.
				if (tile.Model != null && tile.Model.UnitType == UnitTypeEnum.Monster && tile.IsRevealed && tile.Model.Key.ToLower().Equals("ghost") && !foundGhost && tile.Model.Health > 0) {
                    sum += (tile.Model as GhostModel).AbilityAmount * -1;
					foundGhost = true;
				}
			}
		} else if (model.UnitType == UnitTypeEnum.Monster) {
			bool foundSkeleton = false;
			foreach (GameObject o in _tiles) {
				Tile tile = o.GetComponent<Tile>();
				// Monsters gain the AbilityAmount of the first revealed living skeleton king,
				// found by key "skeleton king"; later ones are ignored.
				if (tile.Model != null && tile.Model.UnitType == UnitTypeEnum.Monster && tile.IsRevealed && tile.Model.Key.ToLower().Equals("skeleton king") && !foundSkeleton && tile.Model.Health > 0) {
                    sum += (tile.Model as SkeletonKingModel).AbilityAmount;
					foundSkeleton = true;
				}
			}
		}
		return sum;
	}

	// -------------------------------------------------------------------------------
	// TentTapped
	// -------------------------------------------------------------------------------
	public void TentTapped(TentModel model) {
		// Only shows the camp dialog; the camp itself starts when Camp is called.
		_campDialog = (Instantiate(PrefabManager.Instance.CampDialog) as GameObject).GetComponent<CampDialog>();
		_campDialog.SetModel(model);
	}

	// -------------------------------------------------------------------------------
	// StartCamp
	// -------------------------------------------------------------------------------
	private IEnumerator StartCamp(TentModel model) {
		GameObject fullScreenBlack = (Instantiate(PrefabManager.Instance.FullScreenBlack) as GameObject);
		fullScreenBlack.GetComponent<tk2dBaseSprite>().color = new Color(0, 0, 0, 0);
		
		// The screen fades to black over 2.5 s and back over 2 s. The overlay destroys itself when
		// the second fade completes.
		HOTween.To(fullScreenBlack.GetComponent<tk2dBaseSprite>(), 2.5f, new TweenParms().Prop("color", new Color(0, 0, 0, 1)).OnComplete(() => {
		}));
		
		yield return new WaitForSeconds(2.5f);
		
		HOTween.To(fullScreenBlack.GetComponent<tk2dBaseSprite>(), 2f, new TweenParms().Prop("color", new Color(0, 0, 0, 0)).OnComplete(() => {
			
			Destroy(fullScreenBlack);
		}));
		
		yield return new WaitForSeconds(2f);

		// After the 4.5 s fade the tent sprite fades out over 0.35 s and is then hidden.
		Tile tile = _tiles.Where(o => o.GetComponent<Tile>().Model == model).ToList().First().GetComponent<Tile>();
		HOTween.To(tile.Unit.GetComponent<tk2dBaseSprite>(), 0.35f, new TweenParms().Prop("color", new Color(1 , 1 , 1 , 0)).OnComplete(() => {
			tile.Unit.SetActive(false);
		}));
		// The tent is marked exhausted. Every hero still in _party is healed to full, and dead
		// heroes have already been removed by DoHeroDeath.
		model.IsExhausted = true;
		foreach (UnitModel hero in _party) {
			hero.HealToFull();
		}
		// Camping costs TIME_TO_CAMP turns and can end the run by itself.
		_timeRemaining -= Constants.TIME_TO_CAMP;
		TimerText.SetText(_timeRemaining + string.Empty);
		CheckTimeDefeatCondition();
	}

	// -------------------------------------------------------------------------------
	// MovePartySpritesBack
	// -------------------------------------------------------------------------------
	public void MovePartySpritesBack() {
		foreach (PartyMember member in PartyMemberInfo) {
			Vector3 p = member.gameObject.transform.position;
			// z = -26 undoes MovePartySpritesForward's -100.
			member.gameObject.transform.position = new Vector3(p.x, p.y, -26);
		}
	}

	// -------------------------------------------------------------------------------
	// PartyMemberWithModel
	// -------------------------------------------------------------------------------
	private PartyMember PartyMemberWithModel(UnitModel model) {
		foreach (PartyMember member in PartyMemberInfo) {
			// Compares model references. Returns null when no slot holds this model.
			if (member.DataModel == model) {
				return member;
			}
		}
		print("no party member found?!");
		return null;
	}


	// -------------------------------------------------------------------------------
	// Camp
	// -------------------------------------------------------------------------------
	public void Camp(TentModel model) {
		StartCoroutine(StartCamp(model));
	}

	// -------------------------------------------------------------------------------
	// StairsRevealed
	// -------------------------------------------------------------------------------
	public void StairsRevealed(UnitModel model) {
		// The lock is parented to the stair unit, which is how StartKeyAnimation finds it among
		// the child sprites and fades it.
		if (!_haveKey) {
			tk2dSprite sprite = (Instantiate(PrefabManager.Instance.UnitSprite) as GameObject).GetComponent<tk2dSprite>();
			Tile tile = TileWithModel(model);
			sprite.transform.parent = tile.Unit.transform;
			sprite.SwitchSprite("unit_lock");
			sprite.gameObject.PutInFrontOf(tile.Unit.gameObject);
		}
	}

	// -------------------------------------------------------------------------------
	// GetCurrentDepth
	// -------------------------------------------------------------------------------
	public int GetCurrentDepth() {
		// Zero-based, the same as _currentLevel.
		return _currentLevel;
	}

	// -------------------------------------------------------------------------------
	// StairsTapped
	// -------------------------------------------------------------------------------
	public void StairsTapped(UnitModel model) {
		// With the key, the floor index goes up and CreateNewFloor rebuilds everything and clears
		// _haveKey. The model argument is not read, so DebugLastFloor can pass null.
		if (_haveKey) {
			_currentLevel++;
			CreateNewFloor();
		} else {
			this.PlaySound(PrefabManager.Instance.DoorLocked, 0.5f);
			Instantiate(PrefabManager.Instance.NoKeyDialog);
		}
	}

	// -------------------------------------------------------------------------------
	// TileCoordsForTile
	// -------------------------------------------------------------------------------
	Vector2 TileCoordsForTile(Tile tile) {
		// Example: index 13 gives row 2 and column 3, so (3, 2).
		int index = _tiles.IndexOf(tile.gameObject);
		// The column comes first, as x.
		int row = index / 5;
		int column = index % 5;
		return new Vector2(column, row);
	}

	// -------------------------------------------------------------------------------
	// HeroTapped
	// -------------------------------------------------------------------------------
	public void HeroTapped(HeroModel model) {
		// The speech bubble sits 50 above the hero. Tiles in the outer columns, at x = -100 and
		// 100, shift it 92 inward so it stays on screen; the middle columns keep it centred.
		HeroSpeech speech = HeroSpeech.Instance;
		speech.SetMessage("HERO_SPEECH".Localized());
		Tile tile = TileWithModel(model);
		Vector3 p = tile.gameObject.transform.position;
		if (p.x > -67 && p.x < 67) {
			speech.transform.position = new Vector3(p.x, p.y + 50, p.z - 25);
		} else if (p.x <= -67) {
			speech.transform.position = new Vector3(p.x + 92, p.y + 50, p.z - 25);
		} else if (p.x >= 67) {
			speech.transform.position = new Vector3(p.x - 92, p.y + 50, p.z - 25);
		}
	}

	// -------------------------------------------------------------------------------
	// MonsterTapped
	// -------------------------------------------------------------------------------
	public void MonsterTapped(MonsterModel model) {
		// Dead monsters cannot be fought again.
		if (model.Health <= 0) {
			return;
		}

		// Lifts the party slots above the battle dialog, as MovePartySpritesForward does.
		foreach (PartyMember member in PartyMemberInfo) {
			Vector3 p = member.gameObject.transform.position;
			member.gameObject.transform.position = new Vector3(p.x, p.y, -100);
		}

		// Setting _battleDialog switches tap handling into battle mode and holds back the key
		// animation and the battle tutorial until the dialog is gone.
		_battleDialog = (Instantiate(PrefabManager.Instance.BattleDialog) as GameObject).GetComponent<BattleDialog>();
		_battleDialog.SetParticipants(CurrentLeader, model);
		_battleDialog.SetEpisode(_currentEpisode);
	}

	// -------------------------------------------------------------------------------
	// SkeletonTapped
	// -------------------------------------------------------------------------------
	public void SkeletonTapped(SkeletonModel skeleton) {
		MonsterTapped(skeleton);
	}

	// -------------------------------------------------------------------------------
	// GhostTapped
	// -------------------------------------------------------------------------------
	public void GhostTapped(GhostModel ghost) {
		MonsterTapped(ghost);
	}

	// -------------------------------------------------------------------------------
	// DruidKilledEnemy
	// -------------------------------------------------------------------------------
	public void DruidKilledEnemy(DruidModel druid) {
		foreach (UnitModel model in _party) {
			// Every other living hero heals 3; the druid itself and dead heroes are skipped.
			if (model == druid || model.Health <= 0) {
				continue;
			}

			model.Heal(3);
		}
	}

	// -------------------------------------------------------------------------------
	// GetMonstersKilledForHunter
	// -------------------------------------------------------------------------------
	public int GetMonstersKilledForHunter(HunterModel hunter) {
		// Counts dead monsters anywhere on the current floor, revealed or not.
		return _tiles.Where(o => o.GetComponent<Tile>().Model != null && o.GetComponent<Tile>().Model.UnitType == UnitTypeEnum.Monster && !(o.GetComponent<Tile>().Model.Health > 0)).ToList().Count;
	}

	// -------------------------------------------------------------------------------
	// MummyRevealed
	// -------------------------------------------------------------------------------
	public void MummyRevealed() {
		// The current leader loses 1 max HP when a mummy is revealed.
		CurrentLeader.ModifyMaxHp(-1);
		PartyMember member = PartyMemberWithModel(CurrentLeader);
		ShowBurstOnSprite(member.gameObject, "ui_pow");
		this.PlaySound(PrefabManager.Instance.SoundImpactWet, 0.5f);
	}

	// -------------------------------------------------------------------------------
	// ShamanDied
	// -------------------------------------------------------------------------------
	public void ShamanDied(OrcShamanModel shaman) {
		List<UnitModel> models = _party.Where(o => o.Health > 0).ToList();
		models = models.OrderBy(o => UnityEngine.Random.Range(0, 999)).ToList();
		// With two or more living heroes, two random ones take 2 damage each. Otherwise the leader
		// alone takes it.
		if (models.Count >= 2) {
			for (int i = 0; i < 2; i++) {
				UnitModel model = models[i];
				model.TakeDamage(shaman, 2);
			}
		} else if (CurrentLeader != null) {
			CurrentLeader.TakeDamage(shaman, 2);
		}
	}

	// -------------------------------------------------------------------------------
	// CreepingMoldBonusDamage
	// -------------------------------------------------------------------------------
	public int CreepingMoldBonusDamage() {
		// Counts every revealed living monster, including the caller if it qualifies.
		return _tiles.Where(o => o.GetComponent<Tile>().Model != null && o.GetComponent<Tile>().Model.UnitType == UnitTypeEnum.Monster && o.GetComponent<Tile>().IsRevealed && o.GetComponent<Tile>().Model.Health > 0).ToList().Count;
	}

	// -------------------------------------------------------------------------------
	// GetGoblinRaiderAttack
	// -------------------------------------------------------------------------------
	public int GetGoblinRaiderAttack(GoblinRaiderModel goblin) {
		// Counts living units sharing the goblin's name and subtracts one for the goblin itself,
		// floored at 0. Three living raiders give each one 2.
		int count = _tiles.Where(o => o.GetComponent<Tile>().Model != null && o.GetComponent<Tile>().Model.Name.Equals(goblin.Name) && o.GetComponent<Tile>().Model.Health > 0).ToList().Count;
		count = Mathf.Max(0, count - 1);
		return count;
	}

	// -------------------------------------------------------------------------------
	// SirenRevealed
	// -------------------------------------------------------------------------------
	public void SirenRevealed(SirenModel siren, UnitModel hero) {
		// With one hero or none there is no one besides the leader to hit. The check also keeps
		// the loop below from spinning forever.
		if (_party.Count <= 1) {
			return;
		}
		
		UnitModel randomHero = _party[UnityEngine.Random.Range(0, _party.Count)];
		// Rerolls until the pick is not the leader, so a random other party member takes damage
		// equal to the leader's Attack.
		while (randomHero == CurrentLeader) {
			randomHero = _party[UnityEngine.Random.Range(0, _party.Count)];
		}

		randomHero.TakeDamage(siren, CurrentLeader.Attack);
		PartyMember member = PartyMemberWithModel(randomHero);
		ShowBurstOnSprite(member.gameObject, "ui_pow");
		this.PlaySound(PrefabManager.Instance.SoundImpactWet, 0.5f);
	}

	// -------------------------------------------------------------------------------
	// MerlordRevealed
	// -------------------------------------------------------------------------------
	public void MerlordRevealed(MerlordModel model) {
		UnitModel lowestMember = null;
		foreach (UnitModel hero in _party) {
			// The strict comparison keeps the earlier hero on ties in current health.
			if (lowestMember == null || hero.Health < lowestMember.Health) {
				lowestMember = hero;
			}
		}
		if (lowestMember != null) {
			lowestMember.TakeDamage(model, model.GetAmount());
			PartyMember member = PartyMemberWithModel(lowestMember);
			ShowBurstOnSprite(member.gameObject, "ui_pow");
			this.PlaySound(PrefabManager.Instance.SoundImpactWet, 0.5f);
		}
	}

	// -------------------------------------------------------------------------------
	// PirateKilledEnemy
	// -------------------------------------------------------------------------------
	public void PirateKilledEnemy(PirateModel hero) {
		// Picks a random unrevealed potion on the floor and reveals it; nothing happens when none
		// is left.
		List<GameObject> potionTiles = _tiles.Where(o => o.GetComponent<Tile>().Model != null && !o.GetComponent<Tile>().IsRevealed && o.GetComponent<Tile>().Model.UnitType == UnitTypeEnum.Potion).ToList();
		potionTiles.Shuffle();

		if (potionTiles.Count == 0) {
			return;
		}

		potionTiles[0].GetComponent<Tile>().RevealIfNotRevealed();
		ShowBurstOnSprite(potionTiles[0], "ui_pow");
		this.PlaySound(PrefabManager.Instance.SoundImpactWet, 0.5f);
	}	

	// -------------------------------------------------------------------------------
	// RavenousOozeBonusHealth
	// -------------------------------------------------------------------------------
	public int RavenousOozeBonusHealth() {
		// Counts revealed monsters that are dead.
		return _tiles.Where(o => o.GetComponent<Tile>().Model != null && o.GetComponent<Tile>().Model.UnitType == UnitTypeEnum.Monster && o.GetComponent<Tile>().IsRevealed && !(o.GetComponent<Tile>().Model.Health > 0)).ToList().Count;
	}
	
	// -------------------------------------------------------------------------------
	// AdventurerRevealedMonster
	// -------------------------------------------------------------------------------
	public void AdventurerRevealedMonster(AdventurerModel adventurer) {
		// Adds one turn; the display is only refreshed the next time UpdateUi or the timer text
		// runs.
		_timeRemaining++;
	}

	// -------------------------------------------------------------------------------
	// PaladinDeath
	// -------------------------------------------------------------------------------
	public void PaladinDeath(PaladinModel paladin) {
		// Every other living hero heals 5 when the paladin dies.
		foreach (UnitModel model in _party) {
			if (model == paladin) {
				continue;
			}
			if (model.Health <= 0) {
				continue;
			}
			model.Heal(5);
		}
	}

	// -------------------------------------------------------------------------------
	// TotemRevealed
	// -------------------------------------------------------------------------------
	public void TotemRevealed(FrostTotemModel totem) {
		PartyMember member = PartyMemberWithModel(CurrentLeader);
		ShowBurstOnSprite(member.gameObject, "ui_pow");
		this.PlaySound(PrefabManager.Instance.SoundImpactWet, 0.5f);
		// The leader takes 2, then one random living hero takes 2. That hero can be the leader
		// again, for 4 in total.
		CurrentLeader.TakeDamage(totem, 2);
		List<UnitModel> livingHeroes = _party.Where(o => o.Health > 0).OrderBy(o => UnityEngine.Random.Range(0, 999)).ToList();
		if (livingHeroes != null && livingHeroes.Count  > 0) {
			livingHeroes.First().TakeDamage(totem, 2);
		}
	}

	// -------------------------------------------------------------------------------
	// IceElementalRevealed
	// -------------------------------------------------------------------------------
	public void IceElementalRevealed(IceElementalModel model) {
		// One turn lost, checked straight away for running out of turns.
		_timeRemaining--;
		CheckTimeDefeatCondition();
	}

	// -------------------------------------------------------------------------------
	// FungalStalkerBonusDamage
	// -------------------------------------------------------------------------------
	public int FungalStalkerBonusDamage(FungalStalkerModel model) {
		Tile tile = TileWithModel(model);
		Vector2 coords = TileCoordsForTile(tile);

		int result = 0;
		// Counts revealed tiles in the eight surrounding squares, whatever they hold. A corner
		// tile can reach at most 3 and an interior tile 8.
		foreach (GameObject o in _tiles) {
			Tile t = o.GetComponent<Tile>();
			
			Vector2 tileCoords = TileCoordsForTile(t);
			if (t == tile) {
				continue;
			}
			if (!t.IsRevealed) {
				continue;
			}

            int x = (int)(Mathf.Abs(tileCoords.x - coords.x));
            int y = (int)(Mathf.Abs(tileCoords.y - coords.y));

			if (x <= 1 && y <= 1) {
				result++;
			}
		}
		return result;
	}

	// -------------------------------------------------------------------------------
	// LichDamaged
	// -------------------------------------------------------------------------------
	public void LichDamaged(LichModel lich) {
		lock (_party) {
			// Loops over a copy, so removing a hero from _party during the loop (as DoHeroDeath
			// does) cannot break it.
			List<UnitModel> models = new List<UnitModel>();
			models.AddRange(_party);
			foreach (UnitModel model in models) {
                // Every hero's max HP drops by the lich's AbilityAmount.
                model.AdjustMaxHp(-1 * lich.AbilityAmount);

				PartyMember member = PartyMemberWithModel(model);
				ShowBurstOnSprite(member.gameObject, "ui_pow");
       		}
		}
		this.PlaySound(PrefabManager.Instance.SoundImpactWet, 0.5f);
	}

	// -------------------------------------------------------------------------------
	// StormDjinnDamaged
	// -------------------------------------------------------------------------------
	public void StormDjinnDamaged(StormDjinnModel stormDjinn) {
		lock (_party) {
			// Loops over a copy for the same reason as LichDamaged; every hero takes 1 damage.
			List<UnitModel> models = new List<UnitModel>();
			models.AddRange(_party);
			foreach (UnitModel model in models) {
				model.TakeDamage(stormDjinn, 1);

				PartyMember member = PartyMemberWithModel(model);
				ShowBurstOnSprite(member.gameObject, "ui_pow");
			}
		}
		this.PlaySound(PrefabManager.Instance.SoundImpactWet, 0.5f);
	}

	// -------------------------------------------------------------------------------
	// ZombieDied
	// -------------------------------------------------------------------------------
	public void ZombieDied(ZombieModel zombie) {
		lock (_party) {
			// Loops over a copy; every hero takes the zombie's AbilityDamageAmount when it dies.
			List<UnitModel> models = new List<UnitModel>();
			models.AddRange(_party);
			foreach (UnitModel model in models) {
                model.TakeDamage(zombie, zombie.AbilityDamageAmount);
				
				PartyMember member = PartyMemberWithModel(model);
				ShowBurstOnSprite(member.gameObject, "ui_pow");
			}
		}

		this.PlaySound(PrefabManager.Instance.SoundImpactWet, 0.5f);
	}

	// -------------------------------------------------------------------------------
	// SpiderTapped
	// -------------------------------------------------------------------------------
	public void SpiderTapped(SpiderModel spider) {
		MonsterTapped(spider);
	}

	// -------------------------------------------------------------------------------
	// PlantRevealed
	// -------------------------------------------------------------------------------
	public void PlantRevealed(PlantModel plant) {
		// A plant kills a leader at 4 health or less outright with 99 damage, and does nothing to
		// a healthier leader.
		if (CurrentLeader.Health <= 4) {
			CurrentLeader.TakeDamage(plant, 99);
		}
	}
	
	// -------------------------------------------------------------------------------
	// SpiderRevealed
	// -------------------------------------------------------------------------------
	public void SpiderRevealed(SpiderModel spider) {
		// The current leader takes the spider's AbilityDamageAmount when it is revealed.
		CurrentLeader.TakeDamage(spider, spider.AbilityDamageAmount);

		PartyMember member = PartyMemberWithModel(CurrentLeader);
		ShowBurstOnSprite(member.gameObject, "ui_pow");

		this.PlaySound(PrefabManager.Instance.SoundImpactWet, 0.5f);
	}

	// -------------------------------------------------------------------------------
	// SnowclopsRevealed
	// -------------------------------------------------------------------------------
	public void SnowclopsRevealed(SnowclopsModel snowclops) {
		// The current leader takes the snowclops' AbilityDamageAmount when it is revealed.
		CurrentLeader.TakeDamage(snowclops, snowclops.AbilityDamageAmount);
		
		PartyMember member = PartyMemberWithModel(CurrentLeader);
		ShowBurstOnSprite(member.gameObject, "ui_pow");
		
		this.PlaySound(PrefabManager.Instance.SoundImpactWet, 0.5f);
	}

	// -------------------------------------------------------------------------------
	// SailorRescued
	// -------------------------------------------------------------------------------
	public void SailorRescued (SeamanModel model) {
		// Fills the party to three with copies of the sailor; each HeroJoined appends one, so a
		// party of 1 gains two.
		while (_party.Count < 3) {
			HeroJoined(model.Copy());
		}
	}
	
	// -------------------------------------------------------------------------------
	// VolatileSlimeRevealed
	// -------------------------------------------------------------------------------
	public void VolatileSlimeRevealed(VolatileSlimeModel slime) {
		// ToList iterates a snapshot, so deaths during the loop leave it intact; every hero takes
		// the slime's damage.
		foreach (UnitModel model in _party.ToList()) {
			model.TakeDamage(slime, slime.AbilityDamageAmount);
			
			PartyMember member = PartyMemberWithModel(model);
			ShowBurstOnSprite(member.gameObject, "ui_pow");
		}
		this.PlaySound(PrefabManager.Instance.SoundImpactWet, 0.5f);
	}

	// -------------------------------------------------------------------------------
	// CorrosiveSlimeKilled
	// -------------------------------------------------------------------------------
	public void CorrosiveSlimeKilled(CorrosiveSlimeModel slime) {
		// Lowers the leader's attack by 1, but never below 1.
		if (CurrentLeader.Attack > 1) {
			CurrentLeader.ModifyAttack(-1);
			PartyMember member = PartyMemberWithModel(CurrentLeader);
			ShowBurstOnSprite(member.gameObject, "ui_pow");
			this.PlaySound(PrefabManager.Instance.SoundImpactWet, 0.5f);
		}
	}
	
	// -------------------------------------------------------------------------------
	// MageAttackAll
	// -------------------------------------------------------------------------------
	public void MageAttackAll(UnitModel mage) {
		foreach (GameObject o in _tiles) {
			Tile tile = o.GetComponent<Tile>();
			// Every revealed monster tile takes 1 damage from the mage.
			if (tile.Model != null && tile.Model.UnitType == UnitTypeEnum.Monster && tile.IsRevealed) {
				tile.Model.TakeDamage(mage, 1);
				ShowBurstOnSprite(tile.Unit, "ui_pow");
			}
		}
		this.PlaySound(PrefabManager.Instance.Mage, 1f);
	}

	// -------------------------------------------------------------------------------
	// PriestHealAllies
	// -------------------------------------------------------------------------------
	public void PriestHealAllies(PriestModel priest) {
		UnitModel lowestMember = null;
		float lowestHealth = Single.MaxValue;
		foreach (UnitModel hero in _party) {
			// Picks the hero with the lowest health fraction: 3/10 = 0.3 beats 5/8 = 0.625. Ties
			// keep the earlier hero.
			float ratio = (float)hero.Health / hero.MaxHealth;
			if (ratio < lowestHealth) {
				lowestHealth = ratio;
				lowestMember = hero;
			}
		}
		if (lowestMember != null) {
			lowestMember.Heal(priest.AbilityAmount);
		}
	}
// -------------------------------------------------------------------------------
// -------------------------------------------------------------------------------
#region ### DEBUG CODE ###
	// -------------------------------------------------------------------------------
	// DebugVictory
	// -------------------------------------------------------------------------------
	public void DebugVictory() {
		DeclareVictory();
	}
	
	// -------------------------------------------------------------------------------
	// DebugDefeat
	// -------------------------------------------------------------------------------
	public void DebugDefeat() {
		// The next revealed tile takes the counter to 0 and triggers the out-of-turns defeat.
		_timeRemaining = 1;
		UpdateUi();
	}
	
	// -------------------------------------------------------------------------------
	// DebugLastFloor
	// -------------------------------------------------------------------------------
	public void DebugLastFloor() {
		_haveKey = true;
		// StairsTapped raises the level to BossDepth and builds the boss floor.
		_currentLevel = _currentEpisode.BossDepth - 1;
		Instance.StairsTapped(null);
	}
	
	// -------------------------------------------------------------------------------
	// DebugHealAll
	// -------------------------------------------------------------------------------
	public void DebugHealAll() {
		foreach (UnitModel model in _party) {
			model.HealToFull();
		}
	}

	// -------------------------------------------------------------------------------
	// DebugWipeAndRestart
	// -------------------------------------------------------------------------------
	public void DebugWipeAndRestart() {
		// Deletes the persistent save through SaveManager, then loads the main menu scene.
		SaveManager.Instance.WipeSave();
		Application.LoadLevel(Constants.SCENE_MAIN_MENU);
	}
#endregion
}
