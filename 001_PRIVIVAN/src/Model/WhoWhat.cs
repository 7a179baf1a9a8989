namespace PRIVIVAN.Model
{
	/// <summary>
	/// A message about one character, e.g. that it is hungry.
	/// </summary>
	public class WhoWhat {
		public PlayerCharacter who;
		public string what;

		public WhoWhat(PlayerCharacter who, string what) {
			this.who = who;
			this.what = what;
		}
	}
}
