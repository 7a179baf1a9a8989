using System;
using PRIVIVAN;
using PRIVIVAN.Model;

/// <summary>
/// The party's weather of the day: temperatures in °C, wind on the Beaufort scale, clouds and
/// rain. uwsValue (1 to 13) is the weather type of the UniStorm sky and picks the travel speed
/// factor.
/// </summary>
public class WeatherForecast
{
	public enum Area { general, mountain, coast, continental, overWater }
	public enum Wind { Calm, LightAir, LightBreeze, GentleBreeze, ModerateBreeze, FreshBreeze, Strong, VeryStrong, AlmostGale, Gale, Storm }
	public enum Cloud { clear, light, cloudy, overcast, fog }
	public enum Rain { none, light, heavy }

	public int uwsValue;
	public int tempDay;
	public int tempNight;
	public Wind wind;
	public Cloud cloud;
	public Rain rain;

	/// <summary>
	/// A day's weather for a season (SUMMER, AUTUMN, WINTER, 3 spring) and area: by day 2W6-7 °C
	/// about 20 in summer, 10 in autumn and spring and 0 in winter, 6 less in the mountains; the
	/// night 2W6 colder, 1W6 on the coast and over water. Wind 1W6-1, 2W6-2 in the mountains, on the
	/// coast and over water; clouds 1W5-1; rain 1W3-1 under clouds or overcast only.
	/// </summary>
	public static WeatherForecast roll(int season, Area area)
	{
		WeatherForecast wf = new WeatherForecast();
		bool sea = area == Area.coast || area == Area.overWater;
		wf.tempDay = new int[] { 20, 10, 0, 10 }[season] + Dice.roll(6, -7, 2) - (area == Area.mountain ? 6 : 0);
		wf.tempNight = wf.tempDay - Dice.roll(6, 0, sea ? 1 : 2);
		wf.wind = (Wind)(sea || area == Area.mountain ? Dice.roll(6, -2, 2) : Dice.roll(6, -1));
		wf.cloud = (Cloud)Dice.roll(5, -1);
		wf.rain = wf.cloud == Cloud.cloudy || wf.cloud == Cloud.overcast ? (Rain)Dice.roll(3, -1) : Rain.none;
		wf.calcUWSvalue(season);
		return wf;
	}

	/// <summary>
	/// UniStorm's types: 1 fog, 2 rain (snow when cold), 3 thunderstorm, 4 partly cloudy, 7 clear,
	/// 9 cloudy, 10 butterflies (summer), 11 mostly cloudy, 12 heavy rain, 13 falling leaves
	/// (autumn).
	/// </summary>
	public void calcUWSvalue(int season)
	{
		if (rain == Rain.heavy)
			uwsValue = wind >= Wind.Gale ? 3 : 12;
		else if (rain == Rain.light)
			uwsValue = 2;
		else if (cloud == Cloud.fog)
			uwsValue = 1;
		else if (cloud == Cloud.overcast)
			uwsValue = 9;
		else if (cloud == Cloud.cloudy)
			uwsValue = 11;
		else if (cloud == Cloud.light)
			uwsValue = 4;
		else if (season == DSATime.AUTUMN && wind >= Wind.FreshBreeze)
			uwsValue = 13;
		else if (season == DSATime.SUMMER)
			uwsValue = 10;
		else
			uwsValue = 7;
	}

	/// <summary>
	/// The temperature at a time of day: tempNight at 3 o'clock, tempDay at 15 o'clock, on a
	/// cosine between.
	/// </summary>
	public float getTemp(float timeFraction)
	{
		return (tempDay + tempNight) / 2f - (tempDay - tempNight) / 2f * (float)Math.Cos(2 * Math.PI * (timeFraction - 0.125f));
	}

	public float getTempF(float timeFraction)
	{
		return getTemp(timeFraction) * 9f / 5f + 32f;
	}

	public string getTempDesc(float temp)
	{
		if (temp < -10f) return "maptext_temp_icy";
		if (temp < 0f) return "maptext_temp_freezing";
		if (temp < 10f) return "maptext_temp_cold";
		if (temp < 20f) return "maptext_temp_mild";
		if (temp < 28f) return "maptext_temp_warm";
		return "maptext_temp_hot";
	}

	/// <summary>
	/// Rain below 0 °C by day is snow.
	/// </summary>
	public string getWeatherDesc()
	{
		if (wind >= Wind.Gale) return "maptext_weather_storm";
		if (rain != Rain.none && tempDay < 0) return "maptext_weather_snow";
		if (rain == Rain.heavy) return "maptext_weather_heavyrain";
		if (rain == Rain.light) return "maptext_weather_rain";
		if (cloud == Cloud.fog) return "maptext_weather_fog";
		if (cloud >= Cloud.cloudy) return "maptext_weather_cloudy";
		return "maptext_weather_sunny";
	}
}
