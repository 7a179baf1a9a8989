/*
 * Fills the status page from the current character: the XP view, initiative, constitution, level,
 * hunger and thirst bars, and size and weight.
 */
using PRIVIVAN.Model;
using UnityEngine;

public class CharScreenStatusvals : CharScreenPage {
    public UILabel levelxp;

    public UILabel sizeheight;

    public UISlider pbHunger;
    public UISlider pbThirst;
    public AttributeView inibase;
    public AttributeView constitution;
    public ExperienceView expview;

    public CharScreenStatusvals() {
    }


    public override void updatePC()
    {
		if (pc == null)
			return;
		
		int xp = pc.attr("XP");
		expview.SetXP(xp);
		
		// This is the level the character's XP would allow, compared below with the actual level.
		int maxlvl = BaseSettings.getLevel(xp);
				
		// INI
		inibase.SetValue(pc.initiativeBase);
		constitution.SetValue(pc.attr("KO"));

        string lvlstr = string.Empty;
        // A level below that XP level is wrapped in NGUI colour tags and shown in green.
        if (pc.level < maxlvl) {
            lvlstr = "[00FF00]" + pc.level.ToString() + "[-]";
        } else {
            lvlstr = pc.level.ToString();
        }
        this.levelxp.text = lvlstr;

        // hunger and thirst
        this.pbHunger.sliderValue = pc.attr("hunger") * 1f / GlobalSettings.charset.maxHunger;
        this.pbThirst.sliderValue = pc.attr("thirst") * 1f / GlobalSettings.charset.maxThirst;

        // height and weight
        LanveLio loc = LanveLio.instance;
        this.sizeheight.text = string.Format("{0}\n{1}", loc.GetSize(pc.attr("size")), loc.GetWeight(pc.attr("weight")));
    }


}
