namespace PRIVIVAN.Model
{
	/// <summary>
	/// The newer name of DSATime, used by part of the code.
	/// </summary>
	public static class PRIVIVANTime {
		public const float oneHour = DSATime.oneHour;
		public const float oneMinute = DSATime.oneMinute;
	}
}
