using System;
using System.Collections;
using System.Collections.Generic;
using PRIVIVAN.Model;
using UnityEngine;

///<summary>
/// The QuestbookControl IMPLEMENTS a Questbook for the game. 
/// This implementation also serves as an example how to use NGUI
/// to do your scrollable lists.
/// 
/// Ofcourse it also serves as the real Questbook for the project
/// </summary>
public class QuestbookControl : WindowControl
{
	#region Internals

	public GameObject questbook;
	public static QuestbookControl mInst;
	public GameObject prefabHeadline;
	public GameObject prefabEntry;
	public GameObject mainquestMap;

	// the list panel
	public UIPanel listPanel;
	public UIPanel contentPanel;
	public CraftyScroll csList;
	public CraftyScroll csContent;

	// in here the content gets displayed
	public QuestbookButton[] catButtons;
	public UILabel contentText;
	public UILabel contentHeadline;
	public UIPanel contentParentPanel;

	private string ccat; // the current category name
	private int pos; // the current position below which the next entry gets displayed
	private Transform lst; // Internal list aka listPanel

	#endregion


	#region Structures

	// used as helper structure when sorting help entries
	struct sorter
	{
		public string hl; // the locaased hl (sorting key)
		public string name; // the name of the entry
		public int sortorder; // optional sortorder
	}
	
	#endregion



	#region Utility

	// helperfunction
	string Loca (string text, params object[] list)
	{
		return LanveLio.Loca (text, list);
	}

	#endregion



	#region Window Handling


	/// Setup the Questbook at start to have a pointer to itself
	/// and an own convenient transform pointer
	void Start ()
	{
		mInst = this;

		lst = listPanel.transform;
	}

	/// <summary>
	/// Attach this widget to the button that is used to close the Questbook
	/// </summary>
	public void close ()
	{
		closeWindow ();
	}

	/// <summary>
	/// Basic implementation of how to render the 1-letter-button in the Questbook according to what is written in the localization
	/// </summary>
	void showWindowBasics ()
	{
		base.showWindow ();

		// **1-char-hack** 
		// Disect on TweenTarget-Objects and create 1-letter graphics for buttons with tag "oneLetterButton"
		UICraftyTooltipEvent[] cte = mInst.questbook.GetComponentsInChildren<UICraftyTooltipEvent> ();
		foreach (UICraftyTooltipEvent ce in cte)
		{
			UIButton tweenTarget = ce.GetComponent<UIButton> ();
			// The first letter of the uppercased localized headline becomes the button label; an
			// empty localized headline makes Substring throw.
			if (tweenTarget != null && tweenTarget.tag == "oneLetterButton")
				tweenTarget.tweenTarget.GetComponent<UILabel> ().text = mInst.Loca (ce.tipHeadline).ToUpper ().Substring (0, 1);
		}

		// Show the mainQuestMap button in the Questbook only if the schickmap is actually started
		NGUITools.SetActive (mainquestMap, MCP.cp.schickmap.started);
	}

	/// <summary>
	/// Show the entire Questbook, setting it to the default category
	/// </summary>
	public override void showWindow ()
	{
		showWindowBasics ();

		// Each opening reselects the quests category, so the last viewed category is not kept.
		selectAreaByname ("questbook_cat_quests");
	}

	/// <summary>
	/// Show the questbook at the help topic
	/// </summary>
	public static void dontPanic()
	{
		mInst.showWindowBasics ();

		mInst.selectAreaByname ("questbook_cat_help");
		// fillHelp already starts a list scroll, so this adds a second scrollToTop on the list.
		mInst.StartCoroutine (mInst.scrollToTop (false));

	}

	/// <summary>
	/// Simply wraps hideWindow at the moment
	/// </summary>
	public override void closeWindow ()
	{
		hideWindow ();
	}

	/// <summary>
	/// Opens the main quest map.
	/// </summary>
	public void openMainquestMap ()
	{
		MainquestMapDisplay.show ();
	}

	/// <summary>
	/// Just a wrap for simple usage
	/// </summary>
	public static void show()
	{
		mInst.showWindow (); 
	}

	#endregion


	#region Category Content



	/// <summary>
	/// Resets the category content and prepares the CraftyScroll for coming content - 
	/// Clean up is done without the convenience wrapper for easier readability
	/// </summary>
	void clearCategoryContent()
	{
		csList.panel.ResetPosition ();
		// Entries and labels are destroyed separately because headlines are plain UILabel objects;
		// Destroy takes effect at the end of the frame.
		QuestbookEntry[] toDestroyEntries = listPanel.gameObject.GetComponentsInChildren<QuestbookEntry>();
		foreach (QuestbookEntry e in toDestroyEntries)
			Destroy (e.gameObject);

		UILabel[] toDestroyLabels = listPanel.gameObject.GetComponentsInChildren<UILabel>();
		foreach (UILabel e in toDestroyLabels)
			Destroy (e.gameObject);

		pos = 0;
	}

	/// <summary>
	/// Adds a headline to the category content or maybe other content
	/// </summary>
	/// <param name="text">A text that is localized before it is shown in the list.</param>
	void addHeadline (string text)
	{
		GameObject go = NGUITools.AddChild (lst.gameObject, prefabHeadline);
		// pos grows downward, so each child is placed at a negative y.
		go.transform.localPosition = new Vector3 (0f, pos * -1f, 0f);

		UILabel l = go.GetComponent<UILabel> ();
		l.text = Loca (text);
		l.MakePixelPerfect ();

		// A headline takes a fixed 28 pixels whatever its text length.
		pos += 28;
	}

	/// <summary>
	/// Adds a vertical space at the current position in the category content
	/// </summary>
	void addSpace()
	{
		pos += 20;
	}

	/// <summary>
	/// Adds an entry to category content using a prefab for it
	/// </summary>
	/// <param name="text">Text for the entry - localized</param>
	/// <param name="id">Identifier in the Model (used as quest id or help text string)</param>
	/// <param name="checkmark">A checkmark used for special completion display on the questbook</param>
	void addEntry (string text, string id, bool checkmark = false)
	{
		GameObject go = NGUITools.AddChild (lst.gameObject, prefabEntry);
		QuestbookEntry qbe = go.GetComponent<QuestbookEntry> ();
		qbe.setEntry (Loca (text), checkmark);
		qbe.id = id;

		// adjust the position
		Vector2 tsize = MeasureTools.LabelPixelSize (qbe.lbl);
		// The entry is centred on its measured height, and 10 pixels of gap follow; a 20 pixel
		// label at pos 28 sits at y = -38, and pos becomes 58.
		go.transform.localPosition = new Vector3 (0f, pos * -1f - tsize.y / 2f, 0f);
		pos += Mathf.RoundToInt (tsize.y + 10f);
	}

	/// <summary>
	/// Fills the category content with questbook entries.
	/// </summary>
	public void fillQuestCategory ()
	{
		Party p = MCP.cp;
		// first of all, sort the current quests into categories
		Dictionary<string, List<QuestDefinition>> tdict = new Dictionary<string, List<QuestDefinition>> ();

		// Interate over all defined quests and check whether the party has started it
		foreach (string s in QuestDefinition.quest.Keys)
		{
			QuestDefinition qd = QuestDefinition.quest [s];
			// Only quests with a started state and a category other than "hidden" are listed.
			if (p.queststate.ContainsKey (s) && p.queststate [s].started && qd.category != "hidden")
			{
				if (!tdict.ContainsKey (qd.category))
					tdict.Add (qd.category, new List<QuestDefinition> ());
				tdict [qd.category].Add (qd);
			}
		}

		// Iterate over the categories and add them as headlines plus their entries
		foreach (string s in tdict.Keys)
		{
			addHeadline ("quest_category_" + s);

			// first round we add all not-yet-completed
			foreach (QuestDefinition qd in tdict[s])
			{
				QuestState qs = p.queststate [qd.id];

				// The step from the party state is copied onto the shared definition before
				// started and completed are read.
				qd.cstep = qs.step;
				// Open quests are listed before completed ones within each category; completed
				// quests get the checkmark.
				if (qd.started && !qd.completed)
					addEntry (qd.caption, qd.id);
			}

			// second round we add all completed
			foreach (QuestDefinition qd in tdict[s])
			{
				if (qd.completed)
					addEntry (qd.caption, qd.id, true);
			}

			addSpace ();
		}

		csList.panel.ResetPosition ();
		StartCoroutine (scrollToTop ());
	}

	/// <summary>
	/// Fills the content area with text telling what the party knows so far about a specific quest
	/// </summary>
	/// <param name="id">Identifier of the quest.</param>
	void fillQuestContent (string id)
	{
		QuestDefinition qd = QuestDefinition.quest [id];
		QuestState qs = MCP.cp.queststate [id];

		string cont = string.Empty;
		// Steps run from 1 to the current step; from the second step on, an extra newline leaves
		// an empty line after each.
		for (int v = 1; v <= qs.step; v++)
		{
			cont += Loca (string.Format ("{0}_{1}", qd.caption, v));
			cont += "\n";
			if (v > 1)
				cont += "\n"; // seperate by empty line
		}

		setContent (cont, Loca (qd.caption));
	}

	/// <summary>
	/// Fills the category content with gm tip entries
	/// </summary>
	void fillTips()
	{
		Party p = MCP.cp;

		// we have the issue that every text if of the form tips_key1
		// but the headlines are not of tips_key1 but just of key1
		// this is known to be finite but not set in a pattern
		// that's why we have to extract these texts first and then work
		// with its localized value (aka the part after _ with its headline)
		// and that isn't known in reverse at all

		// we are going to store localized string as key and key itself as value
		// this way, we can sort a Dictionary with the help of a SortedDictionary

		// Key: the locatext, value: the key
		SortedDictionary<string, string> tmpdict = new SortedDictionary<string, string> ();
	
		// first round - setting up the SortedDictionary
		foreach (string tipkey in p.tips.Keys)
		{
			string valu = Loca (tipkey);
			// Loca returns the key itself when nothing is found, so the "_0" variant is tried as a
			// fallback.
			if (valu == tipkey)
				valu = Loca (tipkey + "_0");
			// The localized text is the sort key; two tips with the same text make Add throw.
			tmpdict.Add (valu, tipkey);
		}
	
		// second round - display the items beginning at the alphabetical order
		bool first = true;
		// A single space starts as the last letter, so the first key always opens a new letter
		// group.
		string lastentry = " ";
		foreach (string k in tmpdict.Keys)
		{
			// A new "-X-" headline starts whenever the first character changes; an empty localized
			// text makes Substring throw.
			if (lastentry != k.Substring (0, 1)) // first letter is different than the last one
			{
				if (!first)
					addSpace ();
				else
					first = false; // we need this kind of switch to avoid a space before the first item 
			
				lastentry = k.Substring (0, 1);
				addHeadline ("-" + lastentry + "-");
			}
		
			addEntry (k, tmpdict [k]);
		}

		StartCoroutine (scrollToTop ());
	}

	/// <summary>
	/// Fills the category content with the known recipies
	/// </summary>
	void fillRecipe ()
	{
		foreach (string s in MCP.cp.knownRecipes)
		{
			// Recipes unknown to the alchemy settings are logged and skipped instead of listed.
			if (GlobalSettings.alchemy.recipe.ContainsKey (s))
			{
				GlobalSettings.AlchemySettings.Recipe recipe = GlobalSettings.alchemy.recipe [s];
				addEntry (recipe.name, recipe.id);
			} else
				Debug.LogWarning ("Unknown Recipe " + s);
		}

		StartCoroutine (scrollToTop ());
	}






	/// <summary>
	/// Fills the category content with help entries
	/// </summary>
	void fillHelp()
	{
		// first we have to gather everything need for sorting
		List<sorter> localhelp = new List<sorter> ();
		foreach (GlobalSettings.HelpSettings.HelpEntry he in GlobalSettings.help.entry)
		{
			sorter se = new sorter ();
			se.hl = Loca (he.text + "_hl");
			se.name = he.text;
			se.sortorder = he.sortorder;

			localhelp.Add (se);
		}

		// sort
		localhelp.Sort (delegate(sorter h1, sorter h2)
		{
			// Sorting is by sortorder first, and only ties are ordered by the localized headline.
			if (h1.sortorder != h2.sortorder)
				return h1.sortorder.CompareTo (h2.sortorder);
			else
				return h1.hl.CompareTo (h2.hl);
		});

		
		// display
		foreach (sorter se in localhelp)
		{
			// The list shows the "_hl" headline, while the id stays the bare text key used by
			// fillHelpContent.
			addEntry (se.name + "_hl", se.name);
		}

		StartCoroutine (scrollToTop ());
	}

	#endregion

	#region Content Content

	/// <summary>
	/// Fills the content area with help information for a specific help item
	/// </summary>
	/// <param name="id">Text identifier for the help item</param>
	void fillHelpContent (string id)
	{
		setContent (Loca (id), Loca (id + "_hl"));
	}

	void fillTipsContent (string id)
	{
		QBTipArea qba = MCP.cp.tips [id];

		string cont = string.Empty;
		foreach (QBTipEntry qbe in qba.tiplist)
		{
			cont += Loca (qbe.locastring);
			cont += "\n";
		}


		string tiphl = Loca(id);
		// Same fallback as in fillTips, so the headline matches the list entry text.
		if(tiphl == id) // not found
			tiphl = Loca (id + "_0");

		setContent (cont, tiphl );
	}

	/// <summary>
	/// Fills the content with information about a recipe
	/// </summary>
	/// <param name="id">The unique name of the recipe</param>
	void fillRecipeContent (string id)
	{
		GlobalSettings.AlchemySettings.Recipe recipe = GlobalSettings.alchemy.recipe [id];
		setContent (Loca(recipe.text), Loca (recipe.name));
	}

	#endregion

	#region Public Interface


	/// <summary>
	/// Sets the category content with the data of a chosen category
	/// </summary>
	/// <param name="which">The name of the category (e.g. questbook_cat_quests)</param>
	public void setCategoryContent (string which)
	{
		// Clearing first resets pos to 0, so the new entries start again at the top of the list.
		clearCategoryContent (); // clean the category content first

		// Everything before index 14 is dropped, so "questbook_cat_help" gives "help"; an id
		// shorter than 14 characters throws.
		ccat = which.Substring (14); // skip the questbook_cat_ part

		// time to do some mode switching between different categories
		switch (ccat)
		{
			// Any unmatched category leaves the list empty and only resets and scrolls it.
			default:
				break;

			case "quests":
				fillQuestCategory ();
				// Each fill method starts its own scrollToTop, so returning here avoids starting a
				// second one.
				return; // we skip csList.panel.ResetPosition because done so before

			case "tips":
				fillTips ();
				return;

			case "help":
				fillHelp ();
				return;

			case "recipes":
				fillRecipe ();
				return;
		}


		// DEFAULT, when no special gets handled anbove
		csList.panel.ResetPosition ();


		csList.panel.ResetPosition ();
		listPanel.Refresh ();
		StartCoroutine (scrollToTop ());
	}

	/// <summary>
	/// This callback gets fired when an entry of the current category was clicked.
	/// It marks the clicked QuestbookEntry as selected and fills the content area
	/// depending on the current category
	/// </summary>
	/// <param name="id">Identifier of the clicked entry</param>
	public void OnClick (string id)
	{
		// Every entry is updated, so at most the entries whose id matches stay selected.
		QuestbookEntry[] qbeArray = listPanel.gameObject.GetComponentsInChildren<QuestbookEntry> ();
		foreach (QuestbookEntry qbe in qbeArray)
			qbe.selectEntry (qbe.id == id);

		// ccat still holds the category set by the last setCategoryContent, so the click is read
		// with that category's id scheme.
		switch (ccat)
		{
			default:
				// Categories without their own filler show the entry's "_10", "_11" and "_12"
				// texts, with an empty line before the last.
				setContent (Loca (id + "_10") + "\n" + Loca (id + "_11") + "\n\n" + Loca (id + "_12"));
				return;
			case "quests":
				fillQuestContent (id);
				return;

			case "tips":
				fillTipsContent (id);
				return;

			case "help":
				fillHelpContent (id);
				return;

			case "recipes":
				fillRecipeContent (id);
				return;
		}
	}

	/// <summary>
	/// Sets the content with the actual textual data - it is a single basic function used by every content filling case
	/// </summary>
	/// <param name="completetext">The completetext.</param>
	/// <param name="headline">The headline.</param>
	void setContentForreal (string completetext, string headline)
	{
		contentText.text = completetext;
		contentHeadline.text = headline;


		Vector2 tsize = MeasureTools.LabelPixelSize(contentHeadline);
		Vector3 vel = contentText.transform.localPosition;
		// The body starts 12 pixels below the headline's measured height, so a headline 30 pixels
		// high puts the text at y = -42.
		vel.y = -tsize.y - 12f;
		contentText.transform.localPosition = vel;


		csContent.panel.ResetPosition ();

		// The content pane scrolls, not the list, because the text length just changed.
		StartCoroutine (scrollToTop (true));

		TweenAlpha.Begin (contentPanel.gameObject, 0.2f, 1f);
		TweenAlpha.Begin (contentParentPanel.gameObject, 0.2f, 1f);
	}

	/// <summary>
	/// Fades out the content and then switches to a new one
	/// </summary>
	/// <param name="completetext">The completetext.</param>
	/// <param name="headline">The headline.</param>
	void setContent (string completetext, string headline = "")
	{
		// When the pane is already faded out, the text is set at once; otherwise the fade-out must
		// finish first, or the new text would be visible while it fades.
		if(contentPanel.alpha == 0.0f) // currently invisible
			setContentForreal(completetext, headline);
		else
		{
			TweenAlpha ta = TweenAlpha.Begin (contentPanel.gameObject, 0.2f, 0.0f);
			TweenAlpha.Begin (contentParentPanel.gameObject, 0.2f, 0.0f);
			// The handler runs only after the 0.2 second fade on contentPanel; a second setContent
			// started during the fade replaces the tween and its handler.
			ta.onFinished = delegate(UITweener tween) 
			{
				setContentForreal(completetext, headline);
			};
		}
	}

	/// <summary>
	/// Internally selects an special area by its button string
	/// </summary>
	/// <param name="n">The string identifier of the button laid out on the Questbook (e.g. questbook_cat_help)</param>
	void selectAreaByname (string n)
	{
		// handle the backend stuff first
		setCategoryContent (n); // show matching category

		// clear current content
		TweenAlpha.Begin (contentPanel.gameObject, 0.2f, 0.0f);
		TweenAlpha.Begin (contentParentPanel.gameObject, 0.2f, 0.0f);

		// then take care of the button states
		foreach (QuestbookButton qb in catButtons)
			qb.SetCurrent (qb.locaID == n);
	}

	/// <summary>
	/// This callback gets called when an category button has selected
	/// Actually from within the UcraftyTooltipEvent class
	/// </summary>
	/// <param name="cts">The button that needs to get the new status</param>
	public void selectArea (QuestbookButton cts)
	{
		if (cts != null)
			selectAreaByname (cts.locaID);
	}
	
	#endregion

	/// <summary>
	/// Scrolls to top - be it content or list panel
	/// </summary>
	/// <param name="doContent">the bool is true when content should be refreshed instead of the list</param>
	IEnumerator scrollToTop(bool doContent = false)
	{
		// setting back of ScrollBar has some issues and is not possible directly after refreshing the panel contents
		// therefore we need to wait some frames to set the ScrollBarValue in the CraftyScroll objects to the top
		yield return new WaitForEndOfFrame ();
		yield return new WaitForEndOfFrame ();

		if (doContent)
		{
			// A value of 1 is the top of the scroll range for CraftyScroll.
			csContent.ScrollTo (1f);
			contentPanel.Refresh ();
			csContent.updateScrollContent ();
		}
		else
		{
			csList.ScrollTo (1f);
			listPanel.Refresh ();
			csList.updateScrollContent ();
		}
	}


}
