/*
 * Drives the game from a console. Main checks the arguments, then Start registers the scenes and
 * loads the game scene with the chosen episode, and Run steps EngineLoop in fixed frames. For each
 * typed line, Command turns it into a simulated tap, key or message and runs enough frames for the
 * result to settle. Screen then prints turns, quests, the field, the party and open dialogs, plus
 * the sounds heard since the last print. The static _running flag is shared by all of them: once
 * it is cleared, Run's frame loop and Main's read loop both stop.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>
/// The engine's part for a console: builds the scene, runs the frames, turns typed commands into
/// taps and prints the screen as text.
/// Usage: Example [episode] [continue: 0|1] [seed] [prefs file]
/// </summary>
public static class Program {
	/// <summary>
	/// Length of one simulated frame in seconds. Run(1.5f) at this step gives about 30 frames,
	/// since the float sum can land just under the limit and add one more.
	/// </summary>
	public const float FrameTime = 0.05f;
	/// <summary>
	/// Seconds that Command runs after an action, so that tweens and dialogs finish before the
	/// screen is printed. The wait verb replaces it for that command.
	/// </summary>
	public const float SettleTime = 1.5f;
	/// <summary>
	/// Cleared by the quit command or by a request for the main menu scene.
	/// </summary>
	static bool _running = true;

	public static void Main(string[] args) {
		// A non-numeric episode or seed argument makes int.Parse throw.
		int episode = args.Length > 0 ? int.Parse(args[0]) : 0;
		bool resume = args.Length > 1 && args[1] == "1";
		// The prefs path is set before HasKey, so the continue check reads the chosen file. Start
		// later sets the same value again.
		PlayerPrefs.FilePath = args.Length > 3 ? args[3] : "game.prefs";
		// A resume with no saved continue key ends here, before any scene is built.
		if (resume && !PlayerPrefs.HasKey("continue")) {
			Console.WriteLine("There is no saved run to continue.");
			return;
		}
		// The range check applies only to a new run; on resume the episode argument is passed on
		// unchecked.
		if (!resume && (episode < 0 || episode >= Data.Instance.LevelModels.Count)) {
			Console.WriteLine("There is no episode " + episode + ". The episodes are: " + string.Join(", ", Data.Instance.LevelModels.Select((l, i) => i + " (" + l.Numeral + ": " + l.Name + ")")) + ".");
			return;
		}
		// Without a seed argument the tick count seeds the random state, so runs differ unless a
		// seed is given.
		Start(episode, resume, args.Length > 2 ? int.Parse(args[2]) : Environment.TickCount, PlayerPrefs.FilePath);
		// Five seconds of frames let the scene's startup play out before the first screen is
		// printed.
		Run(5f);
		Console.WriteLine(Screen());
		string line;
		// Reading stops at end of input or once a command or a scene request has cleared _running.
		while (_running && (line = Console.ReadLine()) != null) {
			// Blank lines are skipped without an echo and without running frames.
			if (line.Trim().Length == 0) {
				continue;
			}
			Console.WriteLine("> " + line);
			Console.WriteLine(Command(line));
			if (_running) {
				Console.WriteLine(Screen());
			}
		}
	}

	/// <summary>
	/// Does the main menu's part: keeps the chosen episode in a PersistentStorage and loads the game scene.
	/// </summary>
	public static void Start(int episode, bool resume, int seed, string prefsFile) {
		EngineLoop.Reset();
		_running = true;
		PlayerPrefs.FilePath = prefsFile;
		UnityEngine.Random.InitState(seed);
		// The game scene's builder must be registered before LoadLevel asks for that scene.
		SceneBuilder.Register();
		// Any request for the main menu ends the run by clearing _running, because no menu scene
		// is built here.
		Application.RegisterScene(Constants.SCENE_MAIN_MENU, () => {
			Console.WriteLine("The main menu was asked for; it is not part of this code, so the run ends.");
			_running = false;
		});
		// The storage object is created before the load, so the game scene can read the episode
		// and the continue flag from it.
		PersistentStorage storage = new GameObject("PersistentStorage").AddComponent<PersistentStorage>();
		storage.Parameters.Episode = episode;
		storage.Parameters.Continue = resume;
		Application.LoadLevel(Constants.SCENE_GAME);
	}

	public static bool Running {
		get { return _running; }
	}

	/// <summary>
	/// Steps whole frames of FrameTime until the given seconds are used up or _running is cleared
	/// partway through. A zero or negative time runs no frame.
	/// </summary>
	public static void Run(float seconds) {
		for (float t = 0; t < seconds && _running; t += FrameTime) {
			EngineLoop.Frame(FrameTime);
		}
	}

	/// <summary>
	/// First active GameManager, or null before the game scene exists. Screen checks for that null;
	/// Command and Tiles do not.
	/// </summary>
	public static GameManager Game {
		get { return Find<GameManager>().FirstOrDefault(); }
	}

	/// <summary>
	/// Scans every object EngineLoop knows and keeps those active in the hierarchy, so the
	/// templates under SceneBuilder's inactive holder are never returned.
	/// </summary>
	public static List<T> Find<T>() where T : Component {
		return EngineLoop.Objects.Where(o => o.activeInHierarchy).Select(o => o.GetComponent<T>()).Where(c => c != null).ToList();
	}

	/// <summary>
	/// Tiles in the field's child order. This is the order that tile N indexes and that Screen
	/// prints five to a row.
	/// </summary>
	public static List<Tile> Tiles() {
		Transform field = Game.FieldBackground.transform;
		List<Tile> tiles = new List<Tile>();
		for (int i = 0; i < field.childCount; i++) {
			Tile tile = field.GetChild(i).GetComponent<Tile>();
			if (tile != null) {
				tiles.Add(tile);
			}
		}
		return tiles;
	}

	/// <summary>
	/// Carries out one typed command, then lets the animations play out. Returns what it has to say.
	/// </summary>
	public static string Command(string line) {
		// The line is split on single spaces, so two spaces between words leave an empty argument,
		// and the numeric parse then throws.
		string[] words = line.Trim().Split(' ');
		string verb = words[0].ToLowerInvariant();
		string arg = words.Length > 1 ? words[1] : string.Empty;
		float settle = SettleTime;
		// Field taps, quest cards and the options button are refused while a dialog with buttons
		// is open or while the resting fade is on screen.
		if (verb == "tile" || verb == "quest" || verb == "options") {
			if (Find<BaseDialog>().Any(d => d.GetComponentsInChildren<tk2dUIItem>().Length > 0)) {
				return "A dialog is open: answer it with one of its buttons first.";
			}
			// The fade is recognised by its clone name, which is the prefab name plus the suffix
			// that Instantiate adds.
			if (EngineLoop.Objects.Any(o => o.activeInHierarchy && o.name == PrefabManager.Instance.FullScreenBlack.name + "(Clone)")) {
				return "The party is resting: wait until the screen comes back.";
			}
		}
		if (verb == "tile") {
			// An index that is out of range or not a number throws instead of returning a message.
			Tiles()[int.Parse(arg)].GetComponent<tk2dUIItem>().SimulateClick();
		} else if (verb == "party") {
			Game.PartyMemberInfo[int.Parse(arg)].GetComponent<tk2dUIItem>().SimulateClick();
		} else if (verb == "quest") {
			Game.QuestCards[int.Parse(arg)].GetComponent<tk2dUIItem>().SimulateClick();
		} else if (verb == "options") {
			Game.OptionButton.SimulateClick();
		} else if (verb == "escape") {
			// The key is held for exactly one frame, so scripts that poll Escape see a single
			// press.
			Input.SetKey(KeyCode.Escape, true);
			EngineLoop.Frame(FrameTime);
			Input.SetKey(KeyCode.Escape, false);
		} else if (verb == "send") {
			Game.gameObject.SendMessage(arg);
		} else if (verb == "wait") {
			settle = float.Parse(arg, CultureInfo.InvariantCulture);
		} else if (verb == "pause") {
			// Sends a pause and then an unpause in the same step, with no frame between them.
			EngineLoop.Pause(true);
			EngineLoop.Pause(false);
		} else if (verb == "quit") {
			EngineLoop.Quit();
			_running = false;
			return "Saved and quit.";
		} else {
			// Any other word is taken as a button name, matched ignoring case across all open
			// dialogs. LastOrDefault picks the last match, so when two dialogs show a button with
			// the same name, the one found later is clicked.
			tk2dUIItem button = Find<BaseDialog>().SelectMany(d => d.GetComponentsInChildren<tk2dUIItem>()).LastOrDefault(b => b.name.Equals(words[0], StringComparison.OrdinalIgnoreCase));
			if (button == null) {
				return "No such command or button: tile N, party N, quest N, options, escape, send NAME, wait S, pause, quit, or an open dialog's button.";
			}
			button.SimulateClick();
		}
		// Every command that did not return early ends here: 1.5 s of frames, or the time the wait
		// verb gave.
		Run(settle);
		return string.Empty;
	}

	/// <summary>
	/// The screen as text: turns, quests, the field, the party, open dialogs and the sounds since last time.
	/// </summary>
	public static string Screen() {
		StringBuilder s = new StringBuilder();
		GameManager game = Game;
		if (game == null) {
			return "(no game scene)";
		}
		// Depth counts from zero, so depth 0 prints as Floor 1.
		s.AppendLine("Floor " + (game.GetCurrentDepth() + 1) + "  Turns left: " + game.TimerText.text);
		s.Append("Quests:");
		// Cards without a model are empty slots and are skipped.
		foreach (QuestCard card in game.QuestCards.Where(c => c.GetModel() != null)) {
			s.Append(" [" + card.GetModel().Name + (card.DoneMark.activeSelf ? " done" : string.Empty) + (card.IsValid ? string.Empty : " invalid") + "]");
		}
		s.AppendLine();
		List<Tile> tiles = Tiles();
		for (int i = 0; i < tiles.Count; i++) {
			// Each cell is padded to 16 characters, and a line break follows every fifth cell:
			// indexes 0 to 4 form the first row, 5 to 9 the second.
			s.Append(Cell(tiles[i]).PadRight(16));
			if (i % 5 == 4) {
				s.AppendLine();
			}
		}
		s.Append("Party:");
		// Inactive slots and slots without a hero are left out, and a star marks the current
		// leader.
		foreach (PartyMember member in game.PartyMemberInfo.Where(m => m.gameObject.activeSelf && m.DataModel != null)) {
			UnitModel hero = member.DataModel;
			s.Append(" [" + (hero == game.CurrentLeader ? "*" : string.Empty) + hero.Name + " " + hero.Health + "/" + hero.MaxHealth + " atk " + hero.Attack + "]");
		}
		s.AppendLine();
		// HeroSpeech clears its text when it hides, so non-empty text means the bubble is showing.
		if (!string.IsNullOrEmpty(HeroSpeech.Instance.MessageText.text)) {
			s.AppendLine("Speech at x " + HeroSpeech.Instance.transform.position.x + ": \"" + HeroSpeech.Instance.MessageText.text + "\"");
		}
		foreach (BaseDialog dialog in Find<BaseDialog>()) {
			s.Append("Dialog " + dialog.GetType().Name + ":");
			foreach (tk2dTextMesh text in dialog.GetComponentsInChildren<tk2dTextMesh>().Where(t => !string.IsNullOrEmpty(t.text))) {
				s.Append(" \"" + text.text.Replace("\n", " / ") + "\"");
			}
			foreach (tk2dUIItem button in dialog.GetComponentsInChildren<tk2dUIItem>()) {
				s.Append(" [" + button.name + "]");
			}
			s.AppendLine();
		}
		// The log is cleared after printing, so each screen lists only the sounds since the
		// previous one.
		if (AudioSource.Log.Count > 0) {
			s.AppendLine("Sounds: " + string.Join(", ", AudioSource.Log));
			AudioSource.Log.Clear();
		}
		return s.ToString();
	}

	/// <summary>
	/// Returns ~~~ for an unrevealed tile and . for an empty tile or a hidden unit. Otherwise it
	/// gives the unit's name, with health for heroes and monsters or locked for stairs while the
	/// key is missing. The text is bracketed when the unit sprite's red channel is below 1.
	/// </summary>
	static string Cell(Tile tile) {
		if (!tile.IsRevealed) {
			return "~~~";
		}
		UnitModel model = tile.Model;
		if (model == null || !tile.Unit.activeSelf) {
			return ".";
		}
		string cell = model.Name;
		if (model.UnitType == UnitTypeEnum.Hero || model.UnitType == UnitTypeEnum.Monster) {
			cell += " " + model.Health;
		} else if (model is StairModel && !Game._haveKey) {
			cell += " locked";
		}
		if (tile.Unit.GetComponent<tk2dSprite>().color.r < 1f) {
			cell = "(" + cell + ")";
		}
		return cell;
	}
}
