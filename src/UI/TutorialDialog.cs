using System.Collections.Generic;
using ExtensionMethods;
using UnityEngine;

/// <summary>
/// Content holds the pages in order: a string is a page of text, a GameObject a diagram prefab
/// shown along with the text that follows it.
/// </summary>
public class TutorialDialog : BaseDialog {
	public tk2dTextMesh ContentText;
	public tk2dUIItem NextButton;
	public List<object> Content;

	int _page;
	GameObject _diagram;

	void Start() {
		NextButton.OnClick += ShowNextPage;
		ShowNextPage();
	}

	void ShowNextPage() {
		if (_diagram != null) {
			Destroy(_diagram);
		}
		if (_page >= Content.Count) {
			Dismiss(true);
			return;
		}
		GameObject prefab = Content[_page] as GameObject;
		if (prefab != null) {
			_diagram = Instantiate(prefab) as GameObject;
			_diagram.transform.parent = transform;
			_diagram.PutInFrontOf(gameObject);
			_page++;
		}
		if (_page < Content.Count && Content[_page] is string) {
			ContentText.SetText((string)Content[_page]);
			_page++;
		}
	}
}
