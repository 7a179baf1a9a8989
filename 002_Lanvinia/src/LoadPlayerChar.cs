/*
 * Reads a saved character XML file into summary properties for a character selection list. Setting
 * pcfile, which the constructor does, reparses the whole file at once, and stats formats the
 * parsed values into a localized line.
 */
using UnityEngine;
using System;
using System.IO;
using System.Xml;
using PRIVIVAN.Model;

public class LoadPlayerChar {

	protected string _pcfile;

	/// <summary>
	/// The file is parsed here, so load errors surface from the constructor.
	/// </summary>
	public LoadPlayerChar(string file){
        pcfile = file;
	}
	
	public Gender g { get; private set; }
	public int level { get; private set; }
	public string shortname { get; private set; }
	public string longname { get; private set; }
	public CharacterClass cc { get; private set; }
	public int xp { get; private set; }
	public string picfile { get; private set; }
	public DateTime changed { get; private set; }
	public string pcfile { get{ return _pcfile;} set { _pcfile = value; updateChar(); } }


	private void updateChar(){
		XmlDocument loadDocument = new XmlDocument ();
		loadDocument.Load (_pcfile);
		XmlNode mainNode = loadDocument.DocumentElement;
		//Companions not possible
		bool isCompanion = XmlTools.tryGetChild (mainNode, "isCompanion", "false", true) == "true";
		// Files marked as companions are rejected with an RPGException.
		if (isCompanion)
			throw new RPGException ("no companions");

		shortname = XmlTools.tryGetChild (mainNode, "shortname", string.Empty, true);
		
		//Read Longname, fall back to filename
		longname = XmlTools.tryGetChild (mainNode, "longname", string.Empty, true);
		// Falls back to the file name without extension, e.g. hero.xml gives hero.
		if(longname == string.Empty) longname = System.IO.Path.GetFileNameWithoutExtension(_pcfile);
		
		//Determine Gender
		String sgen = XmlTools.tryGetChild (mainNode,"geschlecht","m", true);
		// Unparseable gender text falls back to m.
		try {
			g = (Gender) Enum.Parse(typeof(Gender), sgen);
		} catch(Exception){
			g=Gender.m;
		}
		
		//Klasse 
		XmlNode child = mainNode.SelectSingleNode("klasse/cclass");
		// A missing class node means "viking"; a class absent from the repository falls back to
		// "thief".
		string ccl = child != null ? child.InnerText:"viking";
		
		if( ccl != null && CharacterClass.repo.ContainsKey(ccl)) {
			cc=CharacterClass.repo[ccl];
		} else {
			cc=CharacterClass.repo["thief"];
		}
		// XP and Level come from the val attribute of the matching attribs item, and are 0 when it
		// is missing.
		child=mainNode.SelectSingleNode("attribs/item[@key='XP']/Attribute");
		xp = 0;
        if(child!=null) xp = XmlTools.tryGetAttributeInt(child.Attributes["val"],0, true);
		child=mainNode.SelectSingleNode("attribs/item[@key='Level']/Attribute");
		level = 0;
        if (child!=null) level = XmlTools.tryGetAttributeInt(child.Attributes["val"], 0, true);
		changed = File.GetLastWriteTime( _pcfile );
		picfile =  XmlTools.tryGetChild (mainNode, "charpic", string.Empty, true);
	}
	
	/// <summary>
	/// Passes the gender-specific class name, level, XP and the file's change date and time in the
	/// culture's short patterns to the chartext_charstats text.
	/// </summary>
	public string stats { get {
			System.Globalization.DateTimeFormatInfo dtfo = LanveLio.cultureinfo.DateTimeFormat;
			LanveLio ca= LanveLio.instance;
			return ca.Get("chartext_charstats",
			              ca.Get(cc.langkey(g)),
			              level,
			              xp,
			              changed.ToString(dtfo.ShortDatePattern),
			              changed.ToString(dtfo.ShortTimePattern));
		}
	}
}
