/*
 * Fills MessageText with the locked-stairs hint on Start, then calls ShowItself(1.5f).
 */
using ExtensionMethods;

public class NoKeyDialog : BaseDialog {
	public tk2dTextMesh MessageText;

	void Start() {
		MessageText.SetText("The stairs are locked. Find the key!");
		ShowItself(1.5f);
	}
}
