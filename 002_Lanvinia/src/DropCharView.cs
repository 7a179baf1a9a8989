/*
 * Shows one party character as a loot drop target: a portrait, the short name and a load bar of
 * carried weight against the carry limit. It also offers a capacity check, an add call that
 * reports an overweight failure, and a tooltip with weight and free slots. setPC must run before
 * the other members, since each of them reads the stored character.
 */
using UnityEngine;
using System;
using PRIVIVAN.Model;

public class DropCharView : MonoBehaviour
{

    public UITexture charimg;
    public UILabel charname;

    public UISlider pbLoad;

    private PlayerCharacter pc;

    /// <summary>
    /// True only when enough slots are free and the new total stays at or below the limit; a total
    /// exactly equal to the limit still passes.
    /// </summary>
    public bool canAdd(int howmany =  1, int addweight = 0)
    {
        return pc.freeInvSlots >= howmany && !(pc.invweight + addweight > pc.maxCarryWeight);
    }

    public void setPC(PlayerCharacter p)
    {
        this.pc = p;
        updatePC();
    }

    public string cname
    {
        get { return pc.shortname; }
    }

    private void updatePC()
    {
        charimg.mainTexture = pc.charpicTex;
        charname.text = pc.shortname.ToUpper();
        updatePCLoad();
    }

    private void updatePCLoad()
    {
        float cw = pc.invweight;
        // Fraction of capacity for the slider; for example, 30 carried out of 60 gives 0.5.
        float calc = cw * 1.0f / pc.maxCarryWeight;
        pbLoad.sliderValue = calc;
    }

    public void ShowMaxcarryweightError()
    {
        LanveLio loc = LanveLio.instance;
        // Selects the localization key by gender: female gives "text_pp4_female", any other value
        // gives "text_pp4_male".
        string female = pc.geschlecht == Gender.w ? "fe" : string.Empty;

        Messagebox.showWarn(loc.Get("chartext_maxcarryweight", pc.shortname, loc.Get("text_pp4_" + female + "male"), pc.maxCarryWeight), false);
    }

    public void addItemToPC(Item itm)
    {
        try
        {
            pc.addToInventory(itm);
            updatePCLoad();
        }
        catch (RPGException ex)
        {
            // Only the carry-weight failure is shown to the player, and other RPGException
            // messages end here silently; the load bar is refreshed only after a successful add.
            if (ex.Message == "maxcarryweight")
            {
                ShowMaxcarryweightError();
            }
        }
    }

    public void OnTooltip(bool show)
    {
        if (show)
        {
            LanveLio loc = LanveLio.instance;

            UICraftyTooltip.ShowText(pc.longname.ToUpper(),
                string.Format(loc.Get("text_lootcharhelp"), loc.GetWeight(pc.invweight, false), loc.GetWeight(pc.maxCarryWeight, false), pc.freeInvSlots));
        }
        else
        {
            UICraftyTooltip.ShowText(null, string.Empty);
        }
    }
}
