/*
 * Runs the healer building: a radial menu offers leaving and three paid treatments, each of which
 * asks for one character, checks that the treatment applies, quotes a price and, once confirmed,
 * charges the party. initController fixes a price multiplier from the building's ut2 value, or
 * from a random number when ut2 does not convert, scaled into the configured modifier range. That
 * multiplier scales all three prices and also sets the success chance of sickness and poison
 * cures. Payment goes through doPay, so a failed charge ends the treatment before any effect is
 * applied.
 */
using System;
using UnityEngine;
using PRIVIVAN.Model;

public class HealerController: InsideSceneController
{
    /// <summary>
    /// Set in initController; it multiplies every price and is compared with a random number in
    /// [0,1] to decide whether a sickness or poison cure works.
    /// </summary>
    private float pricemult;
    private GlobalSettings.HealerSettings hs;

    public HealerController()
    {
    }

    public override string getLocationCap()
    {
        LanveLio loc = LanveLio.instance;
        string healer;
        try
        {
            // Any exception, from a non-numeric ut2 or from the current location not being a
            // TownView, falls back to the generic healer name.
            int id = Convert.ToInt32(bd.ut2);
            healer = loc.Get(((TownView)MCP.mInst.currentLocation).intname + "_" + id.ToString());
        }
        catch (Exception)
        {
            healer = loc.Get("text_bldtype_healer");
        }
        string inside = loc.Get("text_insidelocation");
        string parent = loc.Get(MCP.mInst.currentLocation.displayname);
        return string.Format(inside, healer, parent);
    }

    public override bool handles(string which)
    {
        if (which == "healer")
            return true;
        return false;
    }

    public override void setMenu()
    {
        // The second argument of each entry is the id that handleMenuClick switches on.
        rmControl = new RadialMenu.Entry[]
        {
            new RadialMenu.Entry("exithouse", "leave", "text_healer_leave", false),
            new RadialMenu.Entry("heal_health", "wound", "text_healer_wounds", false),
            new RadialMenu.Entry("heal_injury", "sickness", "text_healer_sickness", false),
            new RadialMenu.Entry("heal_poison", "poison", "text_healer_poison", false)
        };
    }

    public override void initController()
    {
        base.initController();
        // Dienst vari ist an ut2 des Baudings. Falls es im Dorf keine Angabe gibt (zB eine Hausschlampe,
        // Hure oder Baderin, die ebenfalls Dienst macht) Random Wert benutzen.
        int no;
        try
        {
            no = Convert.ToInt32(bd.ut2);
        }
        catch (Exception)
        {
            no = UnityEngine.Random.Range(0, 3);
        }
        hs = GlobalSettings.healer;
        // A seeded draw of 0..1000 becomes a fraction scaled into [minmodifier, maxmodifier]; e.g.
        // a draw of 400 with a range of 0.5 to 1.5 gives 0.4 * 1.0 + 0.5 = 0.9.
        pricemult = GeneralTools.getSeededRandom(0, 1000, no) / 1000f * (hs.maxmodifier - hs.minmodifier) + hs.minmodifier;
    }

    public override void handleMenuClick(string clickid)
    {
        switch (clickid)
        {
            case "wound":
                treatWounds();
                break;
            case "sickness":
                treatSickness();
                break;
            case "poison":
                treatPoison();
                break;
            case "leave":
                Leave();
                break;
        }
    }

    void treatWounds()
    {
        CharChoiceBox.showSingle("text_whowounds",executeWounds,true,false,false);
        CharChoiceBox.setFlyoverInfo("LE","state");
    }

    bool doPay(int amount)
    {
        try
        {
            // changeWealth signals a failed charge by throwing RPGException; its message is shown
            // and false returned so nothing is healed.
            MCP.cp.ap.changeWealth(-amount);
            return true;
        }
        catch (RPGException e)
        {
            Messagebox.show(e.Message);
            return false;
        }
    }

    void executeWounds(PlayerCharacter pc)
    {
        LanveLio loc = LanveLio.instance;
        if (pc.isDead) 
        {
            Messagebox.show(loc.Get("text_healer_dead",pc.shortname));
            return;
        }
        // Missing life points, the maximum LE minus the current cLE.
        int lediff = pc.attr("LE") - pc.attr("cLE");
        if (lediff == 0)
        {
                Messagebox.show(loc.Get("text_healer_noleloss",pc.shortname));
                return;
        }
        // Blocked only while the effect is active and current LE still equals the value stored in
        // currentle, so damage taken since the last treatment allows another.
        if (pc.getEffect("preventheal_wound") > 0 && pc.getEffect("currentle") == pc.attr("cLE"))
        {
            Messagebox.show(loc.Get("camp_treat_toosoon", pc.shortname));
            return;
        }

        // E.g. pricemult 0.9, 10 missing points and a base price of 5 give a price of 45; wound
        // treatment always succeeds once paid.
        int price = Mathf.RoundToInt(pricemult * lediff * hs.basepricele);
        Confirmbox.askNormal(loc.Get("text_healer_costle",pc.shortname,loc.GetPrice(price,false," ")), 
            (ok) =>
            {
                if (!ok)
                    return;
                if(doPay(price))
                {
                    pc.healDamage(lediff);
                    Messagebox.show(loc.Get("text_healer_success",pc.shortname));
                    DDCharacters.updateCharacterView();
                }
            });
    }

    void treatSickness()
    {
        CharChoiceBox.showSingle("text_whosickness", executeSickness);
        CharChoiceBox.setFlyoverInfo("LE", "state");
    }

    void executeSickness(PlayerCharacter pc)
    {
        DurableEffect sickness = null;
        // Takes the first visible sickness only; hidden ones are ignored.
        foreach (DurableEffect d in pc.durableEffect)
        {
            if (d.type == DurableEffectBase.Type.sickness && !d.hidden)
            {
                sickness = d;
                break;
            }
        }
        LanveLio loc = LanveLio.instance;
        if (pc.isDead)
        {
            Messagebox.show(loc.Get("text_healer_dead", pc.shortname));
            return;
        }
        if (sickness == null)
        {
            Messagebox.show(loc.Get("text_healer_nosickness",pc.shortname));
            return;
        }
        if (pc.getEffect("preventheal_sick") > 0)
        {
            Messagebox.show(loc.Get("camp_treat_toosoon", pc.shortname));
            return;
        }

        // The sickness's healdiff takes the place of the missing points used in the wound price.
        int price = Mathf.RoundToInt(pricemult * sickness.healdiff * hs.basepricesick);
        // Quoting the price reveals the sickness, even when the player then declines.
        sickness.known = true;
        DDCharacters.updateCharacterView();
        Debug.Log("Trying to heal " + loc.Get(sickness.langid) + " at a healer with pricemult " + pricemult);
        Confirmbox.askNormal(loc.Get("text_healer_costsick", pc.shortname, loc.Get(sickness.langid), loc.GetPrice(price, false, " ")),
            (ok) =>
            {
                if (!ok)
                    return;                
                bool healed = true;
                // The cure works with probability of about pricemult, so a dearer healer succeeds
                // more often; a multiplier of 1 or more always succeeds.
                if (UnityEngine.Random.Range(0.0f, 1.0f) > pricemult)
                {
                    // A failed attempt costs half, with integer division, e.g. 45 becomes 22.
                    price /= 2;
                    healed = false;
                }                
                if(doPay(price))
                {
                    if (healed)
                    {
                        pc.effect.Remove(sickness);
                        Messagebox.show(loc.Get("text_healer_success", pc.shortname));
                    }
                    else
                    {
                        // Records the failed attempt as a durable effect instead of removing the
                        // sickness.
                        pc.addDurableEffect("healattempt_sick");
                        Messagebox.show("text_healer_failed");
                    }
                    DDCharacters.updateCharacterView();                    
                }
            });

    }

    void treatPoison()
    {
        CharChoiceBox.showSingle("text_whopoison", executePoison);
        CharChoiceBox.setFlyoverInfo("LE", "state");
    }

    void executePoison(PlayerCharacter pc)
    {
        DurableEffect sickness = null;
        // No break here, so when several poisons are present the last one in the list is treated.
        foreach (DurableEffect d in pc.durableEffect)
        {
            if (d.type == DurableEffectBase.Type.poison)
            {
                sickness = d;
            }
        }
        LanveLio loc = LanveLio.instance;
        if (pc.isDead)
        {
            Messagebox.show(loc.Get("text_healer_dead", pc.shortname));
            return;
        }
        if (sickness == null)
        {
            Messagebox.show(loc.Get("text_healer_nopoison",pc.shortname));
            return;
        }
        if (pc.getEffect("preventheal_poison") > 0)
        {
            Messagebox.show(loc.Get("camp_treat_toosoon", pc.shortname));
            return;
        }

        int price = Mathf.RoundToInt(pricemult * sickness.healdiff * hs.basepricepoison);
        Confirmbox.askNormal(loc.Get("text_healer_costpoison", pc.shortname, loc.GetPrice(price, false, " ")),
            (ok) =>
            {
                if (!ok)
                    return;
                bool healed = true;
                // Same success rule and half price on failure as for sickness.
                if (UnityEngine.Random.Range(0.0f, 1.0f) > pricemult)
                {
                    price /= 2;
                    healed = false;
                }
                if (doPay(price))
                {
                    if (healed)
                    {
                        pc.effect.Remove(sickness);
                        Messagebox.show(loc.Get("text_healer_success",pc.shortname));
                    }
                    else
                    {
                        pc.addDurableEffect("healattempt_poison");
                        Messagebox.show("text_healer_failed");
                    }
                    DDCharacters.updateCharacterView();
                }
            });
    }
}
