using System.Text;
using ExtensionMethods;

public class QuestInfoDialog : BaseDialog {
	public tk2dTextMesh NameText;
	public tk2dTextMesh FormationText;
	public tk2dTextMesh RewardText;
	public tk2dUIItem CloseButton;

	void Start() {
		CloseButton.OnClick += () => Dismiss();
		ShowItself();
	}

	/// <summary>
	/// The formation is drawn as four rows of four cells, '#' where a unit of the group stands.
	/// </summary>
	public void SetModel(UnitModel unit) {
		NameText.SetText(unit.Name);
		StringBuilder formation = new StringBuilder();
		for (int i = 0; i < 16; i++) {
			formation.Append(unit.Pattern[i] == 1 ? '#' : '.');
			if (i % 4 == 3 && i < 15) {
				formation.Append('\n');
			}
		}
		FormationText.SetText(formation.ToString());
		RewardText.SetText("Reward: " + Constants.QUEST_COMPLETE + " points");
	}
}
