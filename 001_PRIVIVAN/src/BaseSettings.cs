/// <summary>
/// The experience table: level n+1 is reached at 50*n*(n+1) XP, so 100, 300, 600, 1000, ...
/// </summary>
public static class BaseSettings
{
	public static int getNextLevelXP(int level) {
		return 50 * level * (level + 1);
	}

	public static int getLevel(int xp) {
		int level = 1;
		while (xp >= getNextLevelXP(level)) {
			level++;
		}
		return level;
	}
}
