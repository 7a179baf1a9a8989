/// <summary>
/// Lets the player pick one of several actions; the callback gets its index, or -1 when the
/// choice is left with the back button.
/// </summary>
public static class ContextAction {
	public delegate void callback(int actionid);

	public static void show(string[] entries, string headline, callback cb) {
		MultiChoiceBox.show(headline ?? string.Empty, string.Empty, entries, delegate(int id) { cb(id); });
		MultiChoiceBox.displayBackButton(delegate(bool isBack) { cb(-1); });
	}
}
