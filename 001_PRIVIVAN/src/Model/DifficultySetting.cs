namespace PRIVIVAN.Model
{
	/// <summary>
	/// The rules the player switched on for this game.
	/// </summary>
	public class DifficultySetting {
		public bool CommonSickness;
		public bool UncommonSickness;
		public bool Fumble;
		public bool Hunger;
		public bool Thirst;
		public bool NecroChecks;
	}
}
