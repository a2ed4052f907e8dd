using ExtensionMethods;
using UnityEngine;

/// <summary>
/// One slot of the party row, showing its hero as the hero's health and attack change.
/// </summary>
public class PartyMember : MonoBehaviour {
	public tk2dSprite Portrait;
	public tk2dTextMesh NameText;
	public tk2dTextMesh HealthText;
	public tk2dTextMesh AttackText;
	public GameObject LeaderMark;

	public UnitModel DataModel;

	float _downTime;

	void Start() {
		GetComponent<tk2dUIItem>().OnDown += () => _downTime = Time.time;
	}

	void Update() {
		if (DataModel != null) {
			UpdateUi();
		}
	}

	public void SetDataModel(UnitModel hero) {
		DataModel = hero;
		Portrait.SwitchSprite(hero.SpriteName);
		UpdateUi();
	}

	public void MakeLeader(bool isLeader) {
		LeaderMark.SetActive(isLeader);
	}

	public float HoldDownElapsedTime() {
		return Time.time - _downTime;
	}

	void UpdateUi() {
		NameText.SetText(DataModel.Name);
		HealthText.SetText(DataModel.Health + "/" + DataModel.MaxHealth);
		AttackText.SetText(DataModel.Attack + string.Empty);
		// A fallen hero stays in its slot, greyed, until a rescued hero takes the slot.
		Portrait.color = DataModel.Health > 0 ? new Color(1, 1, 1, 1) : new Color(0.3f, 0.3f, 0.3f, 1);
	}
}
