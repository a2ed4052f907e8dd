using System;

/// <summary>
/// The scene a dialog asks to go to.
/// </summary>
public class NavigationArgs : EventArgs {
	public int Scene;
}
