/*
 * Fills the skills tab: two columns of three listing groups, each filled from the character's
 * skills by a category id, plus a detail area for the selected skill. The first updatePC also
 * stacks each column's groups vertically by their returned heights; later calls only refill the
 * captions. In level-up mode the groups are flagged and a tries label shows, which
 * CharScreenLevelup keeps current through setTriesLeft and deactLevelupButtons.
 */
using UnityEngine;
using PRIVIVAN;
using PRIVIVAN.Model;

public class CharScreenSkills : CharScreenPage {
	// == inspector vars
	public UIPanel scrollPanel;

	public UILabel lblTries;
	public UILabel shortname;
	public UILabel val;
	public UILabel description;
	
	public CraftyScroll scrollControl;
	
	public CraftyListingGroup[]	group1 = new CraftyListingGroup[3];
	public CraftyListingGroup[]	group2 = new CraftyListingGroup[3];
	
	// == program vars
	private bool							   initialized			  = false;

	/// <summary>
	/// Category ids for the group1 slots, matched by index and passed to initCaptions.
	/// </summary>
	private int[]							   group1list			  = new	int[] {
		102,
		101,
		105
	};
	private int[]							   group2list			  = new	int[] {
		104,
		103,
		106
	};
	
	public override void updatePC ()
	{
		if (pc == null) {
			return;
		}
		
		setCurrentSkill (null);
		
		int  i;
		int[]		  list	  = group1list;
		CraftyListingGroup[]   groups = group1;
		// Layout runs once: each column starts at y -112 and each group sits below the previous
		// one by its caption height. Example: heights 50 and 30 place three groups at -112, -162
		// and -192.
		if (!initialized) {
			initialized = true;
			float yOffset = -112;
			for (int k = 1; k <= 2; k++) {
				if (k == 2) {
					list   = group2list;
					groups = group2;
				}
				float nextGroupOffset = yOffset;
				for (i = 0; i < list.Length; i++) {
					float height = 0;
					if (groups [i] != null) {
						if (list [i] == 100) {
							height = groups [i].initCaptions (pc.weaponskills, 100);
						} else {
							height = groups [i].initCaptions (pc.skills, list [i], false);
						}

					}
					Vector3 pos = groups [i].transform.localPosition;
					pos.y	   = nextGroupOffset;
					groups [i].transform.localPosition = pos;
					nextGroupOffset -= height;
				}
			}
			scrollPanel.Refresh ();
			scrollControl.slider.sliderValue = 1;
		} else {
			for (int k = 1; k <= 2; k++) {
				if (k == 2) {
					list   = group2list;
					groups = group2;
				}
				for (i = 0; i < list.Length; i++) {
					if (groups [i] != null) {
						if (list [i] == 100) {
							groups [i].initCaptions (pc.weaponskills, 100);
						} else {
							groups [i].initCaptions (pc.skills, list [i], false);
						}
					}
				}
			}
		}
		
		// The tries label is visible only in level-up mode.
		lblTries.gameObject.SetActive (levelupMode);
	}
	
	public void setCurrentSkill (Skill sp)
	{
		// Null clears the details and removes the header and attribute highlights.
		if (sp == null) {
			val.text			  = string.Empty;
			shortname.text		  = string.Empty;
			description.text	  = string.Empty;
			
			CharacterScreen.mInst.header.Highlight (false, null);
			HighlightByAttribute (string.Empty);
			return;
		}
		LanveLio loca = LanveLio.instance;
		
		// Highlights the skill's three attributes in the header.
		CharacterScreen.mInst.header.Highlight (true, new string[] { sp.type.attrib1, sp.type.attrib2, sp.type.attrib3 });
		
		string		   idName		  = string.Format ("text_{0}_desc", sp.type.langid);
		string		   attribdesc	  = loca.Get (idName, new object[] { });
		// A Get result equal to the key means no text exists, so the description stays empty.
		if (attribdesc != idName) {
			description.text = attribdesc;
		} else {
			description.text = string.Empty;
		}
		
		shortname.text = sp.type.getLoca ();
		val.text	   = sp.val.ToString ();
	}
	
	public override void setLevelupMode (bool on)
	{
		base.setLevelupMode (on);
		foreach (CraftyListingGroup group in group1) {
			group.levelupMode = on;
		}
		foreach (CraftyListingGroup group in group2) {
			group.levelupMode = on;
		}
		lblTries.gameObject.SetActive (on);
		// levelupinfo is null before the first level-up, so the count is only set once one has
		// started.
		if (CharScreenLevelup.mInst.levelupinfo != null) {
			setTriesLeft (CharScreenLevelup.mInst.levelupinfo.skillUps);
		}
	}
	
	public void setTriesLeft (int num)
	{
		lblTries.text = LanveLio.Loca ("chartext_levelup_skillupleft", new object[]{ num });
	}

	/// <summary>
	/// Redraws every line of both columns so their buttons follow the current level-up state.
	/// </summary>
	public void deactLevelupButtons ()
	{
		foreach (CraftyListingGroup group in group1) {
			group.updateLines ();
		}
		foreach (CraftyListingGroup group in group2) {
			group.updateLines ();
		}
	}

	public void HighlightByAttribute (string which)
	{
		// Ignored unless this page is the shown tab.
		if (!isCurrent) {
			return;
		}
		foreach (CraftyListingGroup group in group1) {
			group.HighlightByAttribute (which);
		}
		foreach (CraftyListingGroup group in group2) {
			group.HighlightByAttribute (which);
		}
	}
}
