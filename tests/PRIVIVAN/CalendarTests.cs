/*
 * Checks the game calendar, the localisation and the weather. DSATime is turned from a timestamp
 * into day, weekday, season, earth date and text, set by hour or fractional timestamp, and sent
 * through XML. LanveLio's language switch and voiceover hook are checked with their handlers
 * removed again in finally blocks. A weather forecast gives temperatures and descriptions by time
 * of day, and the party rolls a new one when its time crosses into a new day.
 */
using System.IO;
using System.Xml.Serialization;
using PRIVIVAN;
using PRIVIVAN.Model;
using Xunit;

namespace Tests.PRIVIVAN
{
	public class CalendarTests
	{
		static DSATime At(long day, int hour, int minute = 0)
		{
			// The day count starts at 0 while DSATime.day counts from 1: At(103, 8, 5) is day 104.
			return new DSATime(day * DSATime.oneDay + hour * DSATime.oneHourLong + minute * DSATime.oneMinuteLong);
		}

		[Fact]
		public void TimestampGivesDateAndTime()
		{
			GameData.Load();
			DSATime t = At(103, 8, 5);
			Assert.Equal(8, t.hour);
			Assert.Equal(5, t.minute);
			Assert.Equal(104, t.day);
			Assert.Equal(5, t.weekday);
			Assert.Equal(DSATime.AUTUMN, t.season);
			Assert.Equal(10, t.earthMonth);
			Assert.Equal(2, t.earthDay);
			// The fraction holds only the zero-based days, not the 8:05.
			Assert.Equal(103f, t.dateFraction);
			Assert.Equal("Sechsttag, 14. Windmond im Jahr 1", t.date);
			Assert.Equal("08:05", t.time);
		}

		[Fact]
		public void FiveDaysAfterTheTwelfthMonthEndTheYearInSpring()
		{
			DSATime t = At(364, 12);
			Assert.Equal(365, t.day);
			Assert.Equal(3, t.season);
			// From the last day at noon, 24 hours wrap round to day 1 of a new year.
			t.AddHours(24);
			Assert.Equal(1, t.day);
			Assert.Equal(DSATime.SUMMER, t.season);
			Assert.Equal(6, t.earthMonth);
			Assert.Equal(21, t.earthDay);
		}

		[Fact]
		public void SettingTheHourGoesToThatFullHourOfTheSameDay()
		{
			DSATime t = At(10, 14, 30);
			// Setting the hour keeps the day and drops the minutes: day 10 at 14:30 becomes day 10
			// at 9:00. A timestamp of 12.5 is day 12 and half a day, so 12:00.
			t.hour = 9;
			Assert.Equal(10 * DSATime.oneDay + 9 * DSATime.oneHourLong, t.timestamplong);
			t.timestamp = 12.5f;
			Assert.Equal(12 * DSATime.oneDay + 12 * DSATime.oneHourLong, t.timestamplong);
		}

		[Fact]
		public void SavedTimeKeepsItsSeconds()
		{
			// 59 seconds past a whole day, so the round trip must keep second precision.
			DSATime t = new DSATime(1026L * DSATime.oneDay + 59);
			XmlSerializer xs = new XmlSerializer(typeof(DSATime));
			StringWriter w = new StringWriter();
			xs.Serialize(w, t);
			DSATime back = (DSATime)xs.Deserialize(new StringReader(w.ToString()));
			Assert.Equal(t.timestamplong, back.timestamplong);
		}

		[Fact]
		public void LoadSwitchesTheLanguage()
		{
			GameData.Load();
			LanveLio l = LanveLio.instance;
			int loaded = 0;
			LanveLio.onLoaded = () => loaded++;
			try
			{
				l.currentLanguage = "en";
				Assert.Equal("D", LanveLio.Loca("text_singledieabbrevation"));
				Assert.False(l.KeyExists("effect_poison"));
				l.currentLanguage = "en";
				// Setting the language it already has does not load again, so the two settings
				// count one load.
				Assert.Equal(1, loaded);
			}
			finally
			{
				LanveLio.onLoaded = null;
				// Goes back to German even when an assert fails, so later tests see the default
				// texts.
				l.Load("de");
			}
			Assert.Equal("de", l.currentLanguage);
			Assert.Equal("W", LanveLio.Loca("text_singledieabbrevation"));
		}

		[Fact]
		public void TextWithVoKeyAsksForItsVoiceover()
		{
			GameData.Load();
			LanveLio l = LanveLio.instance;
			string heard = null;
			System.Action<string> h = code => heard = code;
			l.HandleVoiceover += h;
			try
			{
				LanveLio.Loca("text_weight");
				// A text without a voiceover key calls no handler, while text_greeting reports its
				// own key.
				Assert.Null(heard);
				Assert.Equal("Willkommen", LanveLio.Loca("text_greeting"));
				Assert.Equal("text_greeting", heard);
			}
			finally
			{
				l.HandleVoiceover -= h;
			}
		}

		[Fact]
		public void TemperatureFollowsTheDayAndRainFreezesToSnow()
		{
			WeatherForecast wf = new WeatherForecast { tempNight = -4, tempDay = 6, rain = WeatherForecast.Rain.light };
			Assert.Equal(-4f, wf.getTemp(0.125f), 3);
			// Night temperature at an eighth of the day, day temperature at 0.625; 6 °C is 6 × 9/5
			// + 32 = 42.8 °F.
			Assert.Equal(6f, wf.getTemp(0.625f), 3);
			Assert.Equal(42.8f, wf.getTempF(0.625f), 3);
			Assert.Equal("maptext_temp_freezing", wf.getTempDesc(wf.getTemp(0.125f)));
			Assert.Equal("maptext_weather_rain", wf.getWeatherDesc());
			wf.tempDay = -1;
			// The same light rain is described as snow once the day stays below zero.
			Assert.Equal("maptext_weather_snow", wf.getWeatherDesc());
		}

		[Fact]
		public void EachNewDayRollsItsWeatherAndKeepsYesterdays()
		{
			Party party = new Party { area = WeatherForecast.Area.mountain };
			party.currentTime = 199.5f;
			party.weather = new WeatherForecast { tempNight = 3, tempDay = 9 };
			WeatherForecast today = party.weather;
			// From 199.5 days, the first six hours stay within day 199 and keep the forecast; the
			// next six reach day 200, roll a new one and move the old one to yesterday.
			party.advanceCurrentTime(6 * 3600);
			Assert.Same(today, party.weather);
			party.advanceCurrentTime(6 * 3600);
			Assert.Same(today, party.yesterdayWeather);
			WeatherForecast wf = party.weather;
			// Winter in the mountains: 0 + 2W6-7 - 6 by day, 2W6 colder at night.
			Assert.InRange(wf.tempDay, -11, -1);
			Assert.InRange(wf.tempDay - wf.tempNight, 2, 12);
			Assert.InRange(wf.uwsValue, 1, 13);
			// Hourly temperatures with yesterday first: index 12 is yesterday's noon and 36
			// today's.
			float[] t = party.get48hTemp();
			Assert.Equal(today.getTemp(0.5f), t[12]);
			Assert.Equal(wf.getTemp(0.5f), t[36]);
		}

		[Fact]
		public void ClearSkyTypeDependsOnTheSeason()
		{
			WeatherForecast wf = new WeatherForecast { wind = WeatherForecast.Wind.Strong };
			// The same strong wind gives 13 in autumn and 7 in winter; heavy rain in summer gives
			// 12.
			wf.calcUWSvalue(DSATime.AUTUMN);
			Assert.Equal(13, wf.uwsValue);
			wf.calcUWSvalue(DSATime.WINTER);
			Assert.Equal(7, wf.uwsValue);
			wf.rain = WeatherForecast.Rain.heavy;
			wf.calcUWSvalue(DSATime.SUMMER);
			Assert.Equal(12, wf.uwsValue);
		}
	}
}
