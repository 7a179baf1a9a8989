/// <summary>
/// The version shown in the menu and the settings.
/// </summary>
public static class GameVersion {
	public static string ver = "1.0";
}
