using System;
using System.Collections.Generic;
using System.Globalization;
using PRIVIVAN;
using UnityEngine;

/// <summary>
/// The texts of the chosen language, filled by LanveLioLoader. A key without text gives the key
/// itself back. As a component in a scene it becomes the instance and loads globalChosenLanguage
/// on Start; each load sends UIRootLocalize to its game object.
/// </summary>
public class LanveLio : MonoBehaviour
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
	public static string globalChosenLanguage = "de";
	public static Action onLoaded;
	public static CultureInfo cultureinfo { get { return instance.ci; } }

	/// <summary>
	/// Raised with the voKey of a text that has one, each time the text is got.
	/// </summary>
	public event Action<string> HandleVoiceover;

	public Dictionary<string, LocaEntry> MDictionary = new Dictionary<string, LocaEntry>();
	public CultureInfo ci = CultureInfo.InvariantCulture;
	string mLanguage;

	/// <summary>
	/// Setting another language loads it.
	/// </summary>
	public string currentLanguage
	{
		get { return mLanguage; }
		set { if (value != mLanguage) Load(value); }
	}

	void Awake()
	{
		mInst = this;
	}

	void Start()
	{
		currentLanguage = globalChosenLanguage;
	}

	public void Load(string lang)
	{
		new LanveLioLoader { LanguageToLoad = lang }.Load();
		mLanguage = lang;
		if (gameObject != null)
		{
			SendMessage("UIRootLocalize", this, SendMessageOptions.DontRequireReceiver);
		}
		if (onLoaded != null)
		{
			onLoaded();
		}
	}

	public static string Loca(string key, params object[] args)
	{
		return instance.Get(key, args);
	}

	public static string LocaPrice(int amount, bool showzero = false, string separator = ", ")
	{
		return instance.GetPrice(amount, showzero, separator);
	}

	public static string LocaAttrib(string attrib, bool shortname = false)
	{
		return instance.GetAttrib(shortname ? attrib + "_short" : attrib);
	}

	/// <summary>
	/// Only a known key keeps a state; VoiceoverSoundControl marks those without a recording.
	/// </summary>
	public static void LocaSetVOState(string key, EVOState state)
	{
		LocaEntry e;
		if (instance.MDictionary.TryGetValue(key, out e))
		{
			e.voState = state;
		}
	}

	public bool KeyExists(string key)
	{
		return MDictionary.ContainsKey(key);
	}

	public EVOState GetVOState(string key)
	{
		LocaEntry e;
		return MDictionary.TryGetValue(key, out e) ? e.voState : EVOState.Unknown;
	}

	public string Get(string key, params object[] args)
	{
		LocaEntry e;
		if (!MDictionary.TryGetValue(key, out e))
		{
			return key;
		}
		if (!string.IsNullOrEmpty(e.voKey) && HandleVoiceover != null)
		{
			HandleVoiceover(e.voKey);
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
	public string GetPrice(int amount, bool showzero = false, string separator = ", ")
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
		return string.Join(separator, res.ToArray());
	}

	/// <summary>
	/// A weight in ounces followed by the unit text_weight, as ItemInfo shows it; linebreak puts
	/// the unit on its own line.
	/// </summary>
	public string GetWeight(int weight, bool linebreak = false)
	{
		return weight + (linebreak ? "\n" : " ") + Get("text_weight");
	}

	public string GetSize(int size)
	{
		return size + " " + Get("text_size");
	}
}
