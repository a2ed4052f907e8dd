/*
 * Speech bubble that pops in with a scale tween and hides itself three seconds after each message.
 */
using ExtensionMethods;
using Holoville.HOTween;
using UnityEngine;

/// <summary>
/// The speech bubble; GameManager places it over the hero that speaks.
/// </summary>
public class HeroSpeech : MonoBehaviour {
	private static HeroSpeech _instance;

	public static HeroSpeech Instance {
		get {
			return _instance;
		}
	}

	public tk2dTextMesh MessageText;

	float _hideTime;

	void Awake() {
		_instance = this;
		// Starts hidden at zero scale.
		transform.localScale = Vector3.zero;
	}

	void Update() {
		// A hide time of zero means no hide is pending. Clearing the text on hide is what lets
		// Screen tell the bubble is gone.
		if (_hideTime > 0 && Time.time >= _hideTime) {
			_hideTime = 0;
			transform.localScale = Vector3.zero;
			MessageText.SetText(string.Empty);
		}
	}

	public void SetMessage(string message) {
		MessageText.SetText(message);
		// Restarting from zero scale replays the pop even when a message is already showing.
		transform.localScale = Vector3.zero;
		HOTween.To(transform, 0.2f, new TweenParms().Prop("localScale", Vector3.one));
		_hideTime = Time.time + 3f;
	}
}
