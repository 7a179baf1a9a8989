using System;

namespace PRIVIVAN.Model
{
	/// <summary>
	/// A point of game time. Kept in seconds (long); the float form counts days.
	/// </summary>
	[Serializable]
	public class DSATime {
		public const long oneDay = 86400L;
		public const long oneHourLong = 3600L;
		public const long oneMinuteLong = 60L;
		public const float oneHour = 1f / 24f;
		public const float oneMinute = 1f / 1440f;

		public long timestamplong;

		public DSATime() {
		}

		public DSATime(float days) {
			timestamplong = (long)Math.Round((double)days * oneDay);
		}

		public DSATime(long seconds) {
			timestamplong = seconds;
		}

		public float timestamp { get { return timestamplong / (float)oneDay; } }
		public long timeFractionLong { get { return timestamplong % oneDay; } }
		public float timeFraction { get { return timeFractionLong / (float)oneDay; } }
		public long dateFractionLong { get { return timestamplong / oneDay; } }

		public static bool operator >(DSATime a, DSATime b) {
			return a.timestamplong > b.timestamplong;
		}

		public static bool operator <(DSATime a, DSATime b) {
			return a.timestamplong < b.timestamplong;
		}
	}
}
