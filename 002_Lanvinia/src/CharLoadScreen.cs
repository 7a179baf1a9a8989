/*
 * Shows a window listing saved character files so one can be added to the party.
 * refreshCharacterContent destroys the old rows, optionally rereads the files from the core data
 * folder and the character folder, and creates a row for each character not already in the party.
 * It then scrolls back to the top. Clicking a row loads that file, adds the character and rebuilds
 * the rows from the cached list. The static show and refresh calls go through mInst, which is set
 * in Start.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;
using System.IO;

public class CharLoadScreen : WindowControl
{

	public MyUITable tbl;
	public CraftyDraggablePanel scroller;
	public CraftyScroll scrollbarControl;

	public GameObject charPrefab;
	public static CharLoadScreen mInst;

	/// <summary>
	/// Parsed characters from both folders, kept between refreshes; only refreshFileContent
	/// rebuilds it.
	/// </summary>
	private List<LoadPlayerChar> contentlist = new List<LoadPlayerChar>();

	/// <summary>
	/// Screen height used by the last adaptPosition; Update compares it to redo the layout after a
	/// resize.
	/// </summary>
	private int sizedHeight;

	// Use this for initialization
	void Start ()
	{
	
		mInst = this;
		NGUITools.SetActive (window.gameObject, false);
	}


	void clearContent()
	{
		// Passing true also collects inactive rows, so hidden ones are destroyed too.
		oneLoadableChar[] items = tbl.GetComponentsInChildren<oneLoadableChar> (true);
		for (int i = 0; i < items.Length; i++) {
			Destroy (items[i].gameObject);
		}
	}

	void refreshFileContent()

	{
		contentlist.Clear ();
		fillCharList (Directory.GetFiles(PRIVIVAN.Model.GlobalSettings.GetDataPath(PRIVIVAN.Model.ContentType.Core), "*.dsa1char"));
		fillCharList (Directory.GetFiles(PRIVIVAN.Model.GlobalSettings.CharacterPath, "*.dsa1char"));

		// Both folders are merged into one list sorted by longname.
		contentlist.Sort(delegate(LoadPlayerChar x, LoadPlayerChar y) {
			return x.longname.CompareTo(y.longname);
		});
	}

	void fillCharList(string[] filelist)
	{
				foreach (string file in filelist) {
						try {
				LoadPlayerChar defaultChar = new LoadPlayerChar(file);
	
								contentlist.Add(defaultChar);

						} catch (XmlException ex) {
								Debug.LogError ("XML-Failure in Charfile " + file + ": " + ex.ToString ());
						} catch (PRIVIVAN.Model.RPGException ex) {
				// An RPGException with the message "no companions" skips the file without logging
				// anything.
				if (ex.Message != "no companions")
								Debug.LogError ("RPG Failure loading Charfile " + file + ": " + ex.ToString ());
						} catch (System.Exception ex) {
								Debug.LogError ("General Failure loading Charfile " + file + ": " + ex.ToString ());
						}
				}
	}


	void fillVisibleContent ()
	{

		foreach(LoadPlayerChar item in contentlist)
		{
			bool found = false;
			// Party matching is by longname only, so any file sharing a party member's longname is
			// hidden.
			foreach(PRIVIVAN.Model.PlayerCharacter c in MCP.cp.ap.character)
			{
				if (c.longname == item.longname)
				{
					Debug.Log("Filtered "+item.longname+", already in Party");
					found = true;

					break;
				}
			}
			if (found==true)
				continue;
				
			GameObject child = NGUITools.AddChild (tbl.gameObject, charPrefab);
			oneLoadableChar defaultCharScript = child.GetComponent<oneLoadableChar>();
			defaultCharScript.control = this;
			defaultCharScript.scrolla = scrollbarControl;

			defaultCharScript.pchar  = item;
		}
	}

	public void refreshCharacterContent(bool loadfiles=false)
	{

		clearContent();

		// Without loadfiles the rows are rebuilt from the cached contentlist and no files are
		// read.
		if (loadfiles==true)
			refreshFileContent();
		fillVisibleContent ();
		scroller.ResetPosition ();
		
		StartCoroutine (scrollToTop ());
	}

	void showLoadScreen()
	{	
		showWindow ();
		adaptPosition ();
		refreshCharacterContent (true);
		
	}
	void Update()
	{
		if (visible && sizedHeight != Screen.height)
		{
			adaptPosition();
		}
	}

	void adaptPosition ()
	{
		UIAnchor ac = window.GetComponent<UIAnchor>();
		// Screens under 1041 pixels high get a 78-unit vertical offset; taller screens have none.
		if (Screen.height < 1041)
		{
			ac.absoluteOffset = new Vector2 (0, 78);
			ac.side = UIAnchor.Side.Center;
		} else 
		{
			ac.absoluteOffset = Vector2.zero;
			ac.side = UIAnchor.Side.Center;
		}
		sizedHeight = Screen.height;
		Debug.Log ("Using Sized Height " + sizedHeight.ToString ());
	}

	public override void closeWindow()
	{
		hideWindow ();
		DDCharacters.setPartyEditMode (false);
		clearContent ();
	}

	public void closeLoadScreen()
	{
		closeWindow ();
	}

	public void CharClicked(string filename)
	{
				using (var fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
				{
						XmlSerializer ser = new XmlSerializer (typeof(PRIVIVAN.Model.PlayerCharacter));
						XmlReaderSettings settings = new XmlReaderSettings ();
						// With no resolver, the reader does not fetch external DTDs or entities
						// named in the file.
						settings.XmlResolver = null;
						PRIVIVAN.Model.PlayerCharacter chara;
						using (XmlReader reader = XmlReader.Create (fs, settings))
						{
								chara = (PRIVIVAN.Model.PlayerCharacter)ser.Deserialize (reader);
						}
						// doLoad runs on the deserialized character before it joins the party.
						chara.doLoad();
		
						fs.Close();

						DDCharacters.AddCharacter (chara);
						// No file reload here; the character just added now matches the party and
						// drops out of the list.
						refreshCharacterContent ();
                    
				}
	}

	public static void show()
	{
		mInst.showLoadScreen ();
	}

	public static void refresh()
	{
		if (mInst.visible) mInst.refreshCharacterContent ();
	} 

	IEnumerator scrollToTop()
	{
		// Waits two frames so the new rows exist before the table is repositioned; the scroll
		// content is updated once more two frames later.
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		tbl.Reposition ();	
		scrollbarControl.ScrollTo(1f);
		scroller.GetComponent<UIPanel> ().Refresh ();
		scrollbarControl.updateScrollContent ();
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		scrollbarControl.updateScrollContent ();
	}
}
