/*
 * Loads the text entries for one language into LanveLio's dictionary, using the
 * AbstractSettingsLoader hooks. OnInitializeLoading empties the dictionary and sets the thread
 * culture. Each OnLoadIncremental call then adds the alltexts/text nodes as entries keyed by their
 * key attribute. From combined files, only the node whose language attribute equals LanguageToLoad
 * is used.
 */
using PRIVIVAN;
using PRIVIVAN.Model;
using System;
using System.Xml;
using UnityEngine;
using System.Globalization;
using System.Threading;

public class LanveLioLoader : AbstractSettingsLoader
{
	/// <summary>
	/// Must be set before loading starts, because DataFile, the culture choice and the
	/// combined-file selection all read it.
	/// </summary>
	public string LanguageToLoad { get; set; }

	protected override string DataFile
	{
		get
		{
			return LanguageToLoad + ".xml";
		}
	}

	protected override string RootNode
	{
		get
		{
			return "texts";
		}
	}

	protected override void OnInitializeLoading()
	{
		Debug.Log("Loading Loca " + DataFile);
		LanveLio cloc = LanveLio.mInst;
		// Cleared before any file is read, so no entries from an earlier loaded language stay
		// behind.
		cloc.MDictionary.Clear();
		string lang = LanguageToLoad;
		// Only "de" and "en" map to a culture. Any other code keeps the placeholder "--". If
		// CultureInfo rejects a name, the catch only logs it, and ci and the thread culture keep
		// their earlier values.
		string mCulture = "--";
		if(lang == "de")
		{
			mCulture = "de-DE";
		}
		else if (lang == "en")
		{
			mCulture = "en-US";
		}
		try
		{
			cloc.ci = new CultureInfo(mCulture);
			Thread.CurrentThread.CurrentCulture = cloc.ci;
		}
		catch (Exception e)
		{
			MCPIF.LogError("Failed initializing culture " + mCulture + ": " + e.Message);
		}
	}

	protected override void OnLoadIncremental(ContentType contentType, XmlNode root, string fullFilePath)
	{
		LanveLio cloc = LanveLio.mInst;
		string key;
		XmlNodeList xnl = root.SelectNodes("alltexts/text");
		LanveLio.LocaEntry locaEntry;

		foreach (XmlNode nd in xnl)
		{
			// Every text node needs a key attribute, because its Value is read directly. voKey is
			// optional and defaults to an empty string.
			key = nd.Attributes["key"].Value;

			string voKey = XmlTools.tryGetAttribute(nd.Attributes["voKey"], "");
			EVOState voState = EVOState.check;
			
			locaEntry = new LanveLio.LocaEntry(nd.InnerText, voState, voKey);
			AddIncremental(cloc.MDictionary, key, locaEntry, contentType, fullFilePath);
		}
	}

	protected override XmlNode OnSelectNodeFromCombined(XmlNode root, string fullFilePath)
	{
		return base.SelectNodeFromCombinedByStringAttribute(root, fullFilePath, "language", this.LanguageToLoad);
	}
}
