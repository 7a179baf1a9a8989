namespace PRIVIVAN.Model
{
	/// <summary>
	/// One monster of a fight; startin is the round it joins (0 or 1: from the start).
	/// </summary>
	public class FightMonster {
		public int monsterid;
		public int startin;
		public bool IsDebugMonster;
	}
}
