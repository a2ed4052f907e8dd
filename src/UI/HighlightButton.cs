using Holoville.HOTween;
using UnityEngine;

/// <summary>
/// Flashes its sprite when tapped: on each press while enabled, or when told to.
/// </summary>
public class HighlightButton : MonoBehaviour {
	bool _isEnabled;

	void Start() {
		GetComponent<tk2dUIItem>().OnDown += () => {
			if (_isEnabled) {
				Tapped();
			}
		};
	}

	public void SetIsEnabled(bool isEnabled) {
		_isEnabled = isEnabled;
	}

	public void Tapped() {
		tk2dBaseSprite sprite = GetComponent<tk2dBaseSprite>();
		sprite.color = new Color(1f, 1f, 0.5f, 1f);
		HOTween.To(sprite, 0.3f, new TweenParms().Prop("color", new Color(1, 1, 1, 1)));
	}
}
