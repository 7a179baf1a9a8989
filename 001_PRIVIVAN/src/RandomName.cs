/*
 * Builds random character names from numbered localization keys, retrying a draw while the lookup
 * returns the key itself, which the code treats as a missing entry. generateCharName picks one of
 * the given races and dispatches to a race-specific builder or to the generic generateName.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


public class RandomName
{
    private static int femalenamecount = 30;
    private static int malenamecount = 30;
    private static int othernamecount = 20;

    /// <summary>
    /// A non-zero seed makes the result repeatable by temporarily setting UnityEngine.Random.seed
    /// and restoring the previous seed afterwards. Seed 0 uses the current random state.
    /// </summary>
    public static String generateName(bool genmale = true, int seed = 0)
    {
        int origseed = 0;
        if (seed != 0)
        {
            origseed = UnityEngine.Random.seed;
            UnityEngine.Random.seed = seed;
        }

        LanveLio loc = LanveLio.instance;
        String firstname;
        String lastname;
        // One budget of 100 attempts is shared by both loops. If the first name uses them all, the
        // last name gets a single draw and may be the raw key.
        int tryc = 100;
        String namestem = (genmale)?"name_male":"name_female";
        String postname = (genmale) ? "name_postmale" : "name_postfemale";
        int lc = (genmale) ? malenamecount : femalenamecount;
        String us;
        do
        {
            // Random.Range with ints excludes the upper bound, so with 30 male names the keys run
            // from name_male_0 to name_male_29.
            us = string.Format("{0}_{1}",namestem,UnityEngine.Random.Range(0, lc));
            firstname = loc.Get(us);
            tryc--;
        } while ((us == firstname) && (tryc>0));
        do
        {
            // The last name is drawn from the same stem as the first name, and the gendered
            // postname entry is appended to it.
            us = string.Format("{0}_{1}",namestem,UnityEngine.Random.Range(0, lc));
            lastname = loc.Get(us);
            tryc--;
        } while ((us == lastname) && (tryc > 0));
        if (seed != 0)
        {
            UnityEngine.Random.seed = origseed;
        }
        return String.Format("{0} {1}{2}", firstname, lastname, loc.Get(postname));
    }
    public static String generateCharName(bool genmale, List<string> type)
    {
        // Picks one race from type at random. Any race other than dwarf, elf or garethi falls back
        // to generateName.
        string race = type[UnityEngine.Random.Range(0, type.Count)];
        switch (race)
        {
            case "dwarf":
                return generateDwarfName(genmale);
            case "elf":
                return generateStandardName(genmale,race);
            case "garethi":
                return generateStandardName(genmale, race);
        }
        return generateName(genmale);
    }
    /// <summary>
    /// prefix is glued to the stems. For example, "elf" gives keys elfname_male_0 to
    /// elfname_male_19 and elflastname_0 to elflastname_19.
    /// </summary>
    private static String generateStandardName(bool genmale,String prefix)
    {
        LanveLio loc = LanveLio.instance;
        String firstname;
        String lastname;
        String namestem = (genmale) ? prefix + "name_male" : prefix + "name_female";
        String lnamestem = prefix+"lastname";
        int tryc = 100;
        String us;
        do
        {
            us = string.Format("{0}_{1}", namestem, UnityEngine.Random.Range(0, othernamecount));
            firstname = loc.Get(us);
            tryc--;
        } while ((us == firstname) && (tryc > 0));
        do
        {
            us = string.Format("{0}_{1}", lnamestem, UnityEngine.Random.Range(0, othernamecount));
            lastname = loc.Get(us);
            tryc--;
        } while ((us == lastname) && (tryc > 0));
        return String.Format("{0} {1}", firstname, lastname);
    }
    private static String generateDwarfName(bool genmale)
    {
        LanveLio loc = LanveLio.instance;
        String firstname;
        String lastname;
        String namestem = (genmale)?"dwarfname_male":"dwarfname_female";
        int tryc = 100;
        String us;
        do
        {
            us = string.Format("{0}_{1}", namestem, UnityEngine.Random.Range(0, othernamecount));
            firstname = loc.Get(us);
            tryc--;
        } while ((us == firstname) && (tryc > 0));
        do
        {
            us = string.Format("{0}_{1}", namestem, UnityEngine.Random.Range(0, othernamecount));
            lastname = loc.Get(us);
            tryc--;
        } while ((us == lastname) && (tryc > 0));
        // Both names come from the same stem and are combined through the dwarffullname_male or
        // dwarffullname_female entry, which receives them as arguments.
        return loc.Get("dwarffullname_"+((genmale)?"":"fe")+"male", firstname, lastname);
    }
}
