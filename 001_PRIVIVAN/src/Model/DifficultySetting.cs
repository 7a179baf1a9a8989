namespace PRIVIVAN.Model
{
	/// <summary>
	/// The rules the player switched on for this game. As a setting (the settings screen's int)
	/// each rule is one bit, in the order of the fields below.
	/// </summary>
	public class DifficultySetting {
		public bool CommonSickness;
		public bool UncommonSickness;
		public bool Fumble;
		public bool WeaponDestruction;
		public bool RestBattle;
		public bool NecroChecks;
		public bool Hunger;
		public bool Thirst;

		public void FillSetting(int val) {
			CommonSickness = (val & 1) != 0;
			UncommonSickness = (val & 2) != 0;
			Fumble = (val & 4) != 0;
			WeaponDestruction = (val & 8) != 0;
			RestBattle = (val & 16) != 0;
			NecroChecks = (val & 32) != 0;
			Hunger = (val & 64) != 0;
			Thirst = (val & 128) != 0;
		}

		public int GetSetting() {
			return (CommonSickness ? 1 : 0) | (UncommonSickness ? 2 : 0) | (Fumble ? 4 : 0) | (WeaponDestruction ? 8 : 0)
				| (RestBattle ? 16 : 0) | (NecroChecks ? 32 : 0) | (Hunger ? 64 : 0) | (Thirst ? 128 : 0);
		}
	}
}
