using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game through the example's scene and host, each test with its own prefs file.
/// </summary>
public abstract class GameTest : IDisposable {
	protected readonly string PrefsFile = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid() + ".prefs");

	/// <summary>
	/// Starts a run as a player who has seen every tutorial but the ones given, and answers the
	/// goal dialog when no tutorial covers it.
	/// </summary>
	protected void Start(int episode = 0, bool resume = false, int seed = 1, params string[] tutorials) {
		PlayerPrefs.FilePath = PrefsFile;
		foreach (FieldInfo f in typeof(Constants).GetFields().Where(f => f.Name.StartsWith("TUTORIAL_") && !f.Name.Contains("CONTENT"))) {
			PlayerPrefs.SetInt((string)f.GetValue(null), 1);
		}
		foreach (string tutorial in tutorials) {
			PlayerPrefs.DeleteKey(tutorial);
		}
		PlayerPrefs.Save();
		Program.Start(episode, resume, seed, PrefsFile);
		Run(5f);
		if (Dialogs<GoalDialog>().Any()) {
			Do("OkButton");
		}
	}

	/// <summary>
	/// Reads the open tutorials to the end, as a player must before tapping the field again.
	/// </summary>
	protected void ReadTutorials() {
		while (Dialogs<TutorialDialog>().Any()) {
			Do("NextButton");
		}
	}

	protected GameManager Game {
		get { return Program.Game; }
	}

	protected List<Tile> Tiles {
		get { return Program.Tiles(); }
	}

	protected void Run(float seconds) {
		Program.Run(seconds);
	}

	/// <summary>
	/// A typed command of the example, e.g. "tile 3", "party 0", "AttackButton", "send DebugVictory".
	/// </summary>
	protected string Do(string command) {
		return Program.Command(command);
	}

	protected T Get<T>(string field) {
		return (T)typeof(GameManager).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).GetValue(Game);
	}

	protected int TurnsLeft {
		get { return Get<int>("_timeRemaining"); }
	}

	protected List<UnitModel> Party {
		get { return Game._party; }
	}

	/// <summary>
	/// Puts a copy of the data's unit with that key on a tile, as GenerateUnits places units.
	/// </summary>
	protected T Place<T>(int tile, string key) where T : UnitModel {
		UnitModel model = Data.Instance.ModelByKey(key).Copy();
		Tiles[tile].SetModel(model);
		return (T)model;
	}

	protected int TileWith(Func<UnitModel, bool> match) {
		return Tiles.FindIndex(t => t.Model != null && match(t.Model));
	}

	protected List<T> Dialogs<T>() where T : BaseDialog {
		return Program.Find<T>();
	}

	public void Dispose() {
		EngineLoop.Reset();
		// A run reorders the episodes' quest types in place; each test reads the data afresh.
		typeof(Data).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		File.Delete(PrefsFile);
	}
}
