using System;
using System.Xml.Serialization;

namespace PRIVIVAN.Model
{
	/// <summary>
	/// A point of game time. Kept in seconds (long); the float form counts days. The calendar has
	/// years of 365 days: twelve months of 30 days, then 5 days counted as month 13, and weeks of
	/// 7 days. The year begins at midsummer, so its seasons run summer, autumn, winter, spring, three
	/// months each (the 5 days belong to spring).
	/// </summary>
	[Serializable]
	public class DSATime {
		public const long oneDay = 86400L;
		public const long oneHourLong = 3600L;
		public const long oneMinuteLong = 60L;
		public const float oneHour = 1f / 24f;
		public const float oneMinute = 1f / 1440f;
		public const int SUMMER = 0, AUTUMN = 1, WINTER = 2;
		const int daysPerYear = 365;

		public long timestamplong;

		public DSATime() {
		}

		public DSATime(float days) {
			timestamplong = (long)Math.Round((double)days * oneDay);
		}

		public DSATime(long seconds) {
			timestamplong = seconds;
		}

		[XmlIgnore]
		public float timestamp {
			get { return timestamplong / (float)oneDay; }
			set { timestamplong = (long)Math.Round((double)value * oneDay); }
		}
		public long timeFractionLong { get { return timestamplong % oneDay; } }
		public float timeFraction { get { return timeFractionLong / (float)oneDay; } }
		public long dateFractionLong { get { return timestamplong / oneDay; } }
		/// <summary>
		/// The start of the day, in days.
		/// </summary>
		public float dateFraction { get { return dateFractionLong; } }

		/// <summary>
		/// Setting the hour moves to that full hour of the same day.
		/// </summary>
		[XmlIgnore]
		public int hour {
			get { return (int)(timeFractionLong / oneHourLong); }
			set { timestamplong = dateFractionLong * oneDay + value * oneHourLong; }
		}
		public int minute { get { return (int)(timeFractionLong % oneHourLong / oneMinuteLong); } }
		/// <summary>
		/// Day of the year, from 1.
		/// </summary>
		public int day { get { return (int)(dateFractionLong % daysPerYear) + 1; } }
		int month { get { return (day - 1) / 30 + 1; } }
		/// <summary>
		/// 0 to 6; its name is text text_day_N.
		/// </summary>
		public int weekday { get { return (int)(dateFractionLong % 7); } }
		/// <summary>
		/// SUMMER, AUTUMN, WINTER, or 3 for spring.
		/// </summary>
		public int season { get { return Math.Min((month - 1) / 3, 3); } }

		/// <summary>
		/// The same day of an earth year that begins at midsummer (21 June), for the sky.
		/// </summary>
		DateTime earthDate { get { return new DateTime(2001, 6, 21).AddDays(day - 1); } }
		public int earthMonth { get { return earthDate.Month; } }
		public int earthDay { get { return earthDate.Day; } }

		/// <summary>
		/// Text text_date with the weekday's name, the day of the month, the month's name
		/// (text_month_1 to _13) and the year, counted from 1.
		/// </summary>
		public string date {
			get {
				return LanveLio.Loca("text_date", LanveLio.Loca("text_day_" + weekday), (day - 1) % 30 + 1,
					LanveLio.Loca("text_month_" + month), dateFractionLong / daysPerYear + 1);
			}
		}
		public string time { get { return string.Format("{0:00}:{1:00}", hour, minute); } }

		public void AddHours(int hours) {
			timestamplong += hours * oneHourLong;
		}

		public static float GetHoursAsTimeStamp(float hours) {
			return hours * oneHour;
		}

		public override string ToString() {
			return date + " " + time;
		}

		public static bool operator >(DSATime a, DSATime b) {
			return a.timestamplong > b.timestamplong;
		}

		public static bool operator <(DSATime a, DSATime b) {
			return a.timestamplong < b.timestamplong;
		}

		public static bool operator >=(DSATime a, DSATime b) {
			return a.timestamplong >= b.timestamplong;
		}

		public static bool operator <=(DSATime a, DSATime b) {
			return a.timestamplong <= b.timestamplong;
		}
	}
}
