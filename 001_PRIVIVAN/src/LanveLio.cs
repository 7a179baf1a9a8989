using System.Collections.Generic;
using System.Globalization;
using PRIVIVAN;

/// <summary>
/// The texts of the chosen language, filled by LanveLioLoader. A key without text gives the key
/// itself back.
/// </summary>
public class LanveLio
{
	public class LocaEntry
	{
		public string text;
		public EVOState voState;
		public string voKey;

		public LocaEntry(string text, EVOState voState, string voKey)
		{
			this.text = text;
			this.voState = voState;
			this.voKey = voKey;
		}
	}

	public static LanveLio mInst = new LanveLio();
	public static LanveLio instance { get { return mInst; } }

	public Dictionary<string, LocaEntry> MDictionary = new Dictionary<string, LocaEntry>();
	public CultureInfo ci = CultureInfo.InvariantCulture;

	public static string Loca(string key, params object[] args)
	{
		return instance.Get(key, args);
	}

	public static string LocaPrice(int amount, bool showzero)
	{
		return instance.GetPrice(amount, showzero);
	}

	public bool KeyExists(string key)
	{
		return MDictionary.ContainsKey(key);
	}

	public string Get(string key, params object[] args)
	{
		LocaEntry e;
		if (!MDictionary.TryGetValue(key, out e))
		{
			return key;
		}
		if (args == null || args.Length == 0)
		{
			return e.text;
		}
		return string.Format(ci, e.text, args);
	}

	/// <summary>
	/// The name of an attribute, e.g. "LE" is text chartext_le.
	/// </summary>
	public string GetAttrib(string attrib)
	{
		return Get("chartext_" + attrib.ToLower());
	}

	/// <summary>
	/// An amount in heller as ducats (100 H), silver thalers (10 H) and heller, e.g. 1234 gives
	/// "12 D, 3 S, 4 H". Parts that are 0 are left out unless showzero is set.
	/// </summary>
	public string GetPrice(int amount, bool showzero)
	{
		int[] parts = { amount / 100, amount / 10 % 10, amount % 10 };
		string[] keys = { "text_ducats", "text_silver", "text_heller" };
		List<string> res = new List<string>();
		for (int i = 0; i < 3; i++)
		{
			if (parts[i] != 0 || showzero || (i == 2 && res.Count == 0))
			{
				res.Add(Get(keys[i], parts[i]));
			}
		}
		return string.Join(", ", res.ToArray());
	}
}
