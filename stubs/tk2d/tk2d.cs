// Stand-in for 2D Toolkit (tk2d): sprites, animators, text meshes and UI items keep the state a renderer would
// draw, for the host to print; one shared registry maps sprite names to ids.
using System;
using System.Collections.Generic;
using UnityEngine;

public class tk2dBaseSprite : MonoBehaviour {
	static readonly List<string> _spriteNames = new List<string>();

	[SerializeField] int _spriteId = -1;
	[SerializeField] Color _color = new Color(1, 1, 1, 1);

	public int spriteId { get { return _spriteId; } set { _spriteId = value; } }

	public Color color { get { return _color; } set { _color = value; } }

	public string CurrentSpriteName { get { return _spriteId >= 0 && _spriteId < _spriteNames.Count ? _spriteNames[_spriteId] : null; } }

	public void SetSprite(string spriteName) {
		_spriteId = GetSpriteIdByName(spriteName);
	}

	public int GetSpriteIdByName(string spriteName) {
		int id = _spriteNames.IndexOf(spriteName);
		if (id < 0) {
			id = _spriteNames.Count;
			_spriteNames.Add(spriteName);
		}
		return id;
	}
}

public class tk2dSprite : tk2dBaseSprite {
}

public class tk2dClippedSprite : tk2dBaseSprite {
	public Rect ClipRect = new Rect(0, 0, 1, 1);
}

public class tk2dSpriteAnimator : MonoBehaviour {
	[field: SerializeField] public string ClipName { get; private set; }

	public bool IsPlaying { get; private set; }

	public void Play(string clipName) {
		ClipName = clipName;
		IsPlaying = true;
	}

	public void Stop() {
		IsPlaying = false;
	}
}

public class tk2dFontData : UnityEngine.Object {
}

public class tk2dTextMesh : MonoBehaviour {
	[SerializeField] string _text = "";

	public tk2dFontData font;

	public string text { get { return _text; } set { _text = value; } }

	/// <summary>
	/// Commit does nothing in this stub, while in tk2d it rebuilds the text mesh, so changed text
	/// only shows there after Commit.
	/// </summary>
	public void Commit() {
	}
}

public class tk2dUIItem : MonoBehaviour {
	public event Action OnDown;
	public event Action OnClick;
	public event Action<tk2dUIItem> OnClickUIItem;

	public void SimulateClick() {
		OnDown?.Invoke();
		OnClick?.Invoke();
		OnClickUIItem?.Invoke(this);
	}
}
