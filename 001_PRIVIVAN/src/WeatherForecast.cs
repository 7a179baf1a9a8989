/// <summary>
/// The party's weather; uwsValue (1 to 13) picks the travel speed factor.
/// </summary>
public class WeatherForecast
{
	public enum Area { general, mountain, coast }

	public int uwsValue;
}
