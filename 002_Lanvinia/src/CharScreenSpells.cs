/*
 * Lays out the spell listing groups on a character-screen page and shows the details of one
 * selected spell. updatePC walks two group arrays, fills each group from the character's magic
 * skills using the id at the same index, and stacks the groups downward by the heights they
 * report. It then refreshes the scroll panel and resets the slider. setCurrentSpell fills the
 * detail labels and header highlight, or clears them for null. Levelup mode is pushed to every
 * group and also toggles the tries label.
 */
using PRIVIVAN.Model;
using UnityEngine;
public class CharScreenSpells : CharScreenPage {
    public UIPanel scrollPanel;
    public CraftyScroll scrollControl;
    public UILabel desc;
    public UILabel desc2;
    public UILabel shortname;
    public UILabel val;
    public UILabel lblTries; // for levelup
    public UILabel valRange;

    public CraftyListingGroup[] group1 = new CraftyListingGroup[6];

    public CraftyListingGroup[] group2 = new CraftyListingGroup[6];

    /// <summary>
    /// Each id goes to initCaptions of the group1 entry at the same index; the length of this
    /// array, not of group1, limits how many groups updatePC lays out.
    /// </summary>
    int[] group1list = { 192, 195, 198, 200 };
    
        int[] group2list = { 193, 197, 202 };

    public CharScreenSpells() {
    }


    public override void updatePC()
    {
		if (pc == null)
			return;

		int i, gc;
		
		int[] groupcopy = group1list;
		CraftyListingGroup[] grouplistcopy = group1;
		float ypos = -112f;
		
		for(gc = 1; gc <= 2; gc++)
		{
			if(gc == 2)
			{
				groupcopy = group2list;
				grouplistcopy = group2;
			}

			// Each pass restarts at ypos, so group1 and group2 stack independently from the same
			// top instead of group2 continuing below group1.
			float ypos_c = ypos;

			for(i = 0; i < groupcopy.Length; i++)
			{
				float height = 0f;
				if(grouplistcopy[i] != null)
				{
					// initCaptions returns the height the filled group takes, which moves the
					// cursor down for the next group.
					height = grouplistcopy[i].initCaptions(pc.magicskills, groupcopy[i] );
				}

				Vector3 vpos = grouplistcopy[i].transform.localPosition;
				vpos.y = ypos_c;
				grouplistcopy[i].transform.localPosition = vpos;

				// Example: heights 40 and 60 place the first three groups at -112, -152 and -212.
				ypos_c -= height;
			}
		}

		// Refresh runs only after every group position has been set.
		scrollPanel.Refresh();

		scrollControl.slider.sliderValue = 1f;
		
        groupcopy = group1list;
        grouplistcopy = group1;

        // The tries counter is visible only in levelup mode.
        NGUITools.SetActive(lblTries.gameObject, levelupMode);
    }

    /// <summary>
    /// A null spell clears all detail labels, hides desc2, removes the header highlight and clears
    /// group highlights with an empty attribute name.
    /// </summary>
    public void setCurrentSpell(MagicSkill sp) {
        if (sp == null) {
            desc.text = string.Empty;
            desc2.gameObject.SetActive(false);
            shortname.text = string.Empty;
            val.text = string.Empty;
            valRange.text = string.Empty;
            
            CharacterScreen.mInst.header.Highlight(false, null);
            
            // HighlightByAttribute does nothing while this page is not current.
            HighlightByAttribute(string.Empty);
        } else {
            LanveLio loc = LanveLio.instance;

            string rangetxt = "-";

            // The range text depends on sp.range: above 1 it shows the range value, 1 means touch,
            // 0 means self, and a negative range keeps "-".
            if(sp.range > 1)
            {
                rangetxt = loc.Get("text_mrange_ranged", sp.range);
            }
            else if(sp.range == 1)
            {
                rangetxt = loc.Get("text_mrange_touch");
            }
            else if(sp.range == 0)
            {
                rangetxt = loc.Get("text_mrange_self");
            }

            // The second line states whether the spell counts as a battle spell, read from the
            // type cast to MagicSkillType.
            this.valRange.text = string.Format("{0}\n{1}", rangetxt, loc.Get( (sp.type as PRIVIVAN.Model.MagicSkillType).isbattle ? "text_mbattle_yes" : "text_mbattle_no") );
        
            // Both localisation keys are built from the type's langid, with "_desc" added for the
            // description.
            desc.text = loc.Get("text_" + sp.type.langid + "_desc");
            shortname.text = loc.Get("text_" + sp.type.langid);
            val.text = sp.val.ToString();

            desc2.gameObject.SetActive(true);

            // The header highlights the spell's three attributes.
            CharacterScreen.mInst.header.Highlight(true, new string[] {sp.type.attrib1, sp.type.attrib2, sp.type.attrib3} );
        }   
    }

    public override void setLevelupMode(bool on) {
        base.setLevelupMode(on);

        foreach (CraftyListingGroup g in group1) {
            g.levelupMode = on;
        }
        foreach (CraftyListingGroup g in group2) {
            g.levelupMode = on;
        }

        NGUITools.SetActive(lblTries.gameObject, levelupMode);

        // Without levelup info, the tries label keeps its previous text.
        if (CharScreenLevelup.mInst.levelupinfo != null) {
            setTriesLeft(CharScreenLevelup.mInst.levelupinfo.spellUps);
        }
    }

    public void setTriesLeft(int num) {
        lblTries.text = LanveLio.Loca("chartext_levelup_skillupleft", num);
    }


    /// <summary>
    /// Every group in both arrays rebuilds its lines through updateLines.
    /// </summary>
    public void deactLevelupButtons() {
        foreach(CraftyListingGroup g in group1) {
            g.updateLines();
        }
        foreach (CraftyListingGroup g in group2) {
            g.updateLines();
        }
    }

    public void HighlightByAttribute(string which) {
        if (!this.isCurrent) return; // Keine Zeitverschwendung
        
        foreach(CraftyListingGroup e in group1) {
            e.HighlightByAttribute(which);
        }
        foreach (CraftyListingGroup e in group2) {
            e.HighlightByAttribute(which);
        }
    }
}
