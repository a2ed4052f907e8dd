/*
 * Asks whether to rest at a tent. Rest hands the tent to GameManager's Camp and closes the dialog;
 * Cancel only closes it.
 */
using ExtensionMethods;

public class CampDialog : BaseDialog {
	public tk2dTextMesh MessageText;
	public tk2dUIItem RestButton;
	public tk2dUIItem CancelButton;

	TentModel _tent;

	void Start() {
		RestButton.OnClick += () => {
			GameManager.Instance.Camp(_tent);
			Dismiss();
		};
		CancelButton.OnClick += () => Dismiss();
		ShowItself();
	}

	public void SetModel(TentModel tent) {
		_tent = tent;
		// The turn cost in the message is read from Constants.TIME_TO_CAMP.
		MessageText.SetText("Rest here? Your party heals fully, but it costs " + Constants.TIME_TO_CAMP + " turns.");
	}
}
