using ExtensionMethods;
using UnityEngine;

/// <summary>
/// A quest at the top of the screen: the unit to kill or rescue, a done mark, and greyed when its
/// formation found no room on the floor.
/// </summary>
public class QuestCard : MonoBehaviour {
	public tk2dSprite Portrait;
	public tk2dTextMesh NameText;
	public GameObject DoneMark;

	public bool IsValid = true;

	UnitModel _model;

	public void SetModel(UnitModel model) {
		_model = model;
		Portrait.SwitchSprite(model.SpriteName);
		NameText.SetText(model.Name);
	}

	public UnitModel GetModel() {
		return _model;
	}

	public void CompleteQuest(bool isCompleted) {
		DoneMark.SetActive(isCompleted);
	}

	public void SetValid() {
		IsValid = true;
		Portrait.color = new Color(1, 1, 1, 1);
	}

	public void SetInvalid() {
		IsValid = false;
		Portrait.color = new Color(0.3f, 0.3f, 0.3f, 1);
	}

	public float Z() {
		return transform.position.z;
	}
}
