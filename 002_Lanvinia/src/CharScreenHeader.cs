/*
 * Fills the character screen header with the name and class, the deity, the portrait, the visible
 * status effects, the top attribute views and the body group matching the geschlecht value. Awake
 * indexes posAttribs by dataID into attribAccess, which both highlight methods use. setChara
 * stores the character and calls updateChara, and it resets the portrait cycle when the shortname
 * changes so changeCharPic rebuilds its list. changeCharPic steps through the class textures,
 * writes the choice back to the character and notifies DDCharacters.
 */
using PRIVIVAN.Model;
using Error = System.Exception;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

public class CharScreenHeader : MonoBehaviour
{

    public UILabel labelState;
    public UILabel labelGod;
    public UILabel labelName;

    public UITexture texImage;

    public AttributeView[] posAttribs;

    public GameObject[] body;
    public GameObject switchButtons;
    private PlayerCharacter pc;
    private CraftyMultiLocalize locState;
    private List<string> availCharPic;
    private int charpicpos = -1;
    private Dictionary<string, AttributeView> attribAccess;

    void Awake()
    {
        locState = labelState.GetComponent<CraftyMultiLocalize>();
        this.switchButtons.SetActive(true);
        attribAccess = new Dictionary<string, AttributeView>();
        foreach (AttributeView att in posAttribs)
        {
            // When dataIDs repeat, the first view is kept, so a later view with the same ID is
            // never reached by the highlight methods.
            if (!attribAccess.ContainsKey(att.dataID))
                attribAccess.Add(att.dataID, att);
        }

    }

    public void setChara(PlayerCharacter playerchar)
    {

        try
        {
            // A different character, compared by shortname, clears the cached picture list and
            // position so the next changeCharPic starts from that character's current picture.
            if (this.pc == null || pc.shortname != playerchar.shortname)
            {
                availCharPic = null;
                charpicpos = -1;
            }
            pc = playerchar;
            updateChara();
        }
        catch (Error e)
        {
            MCP.LogError("Error setting Characterscreen header: " + e.Message + " (" + this.pc.charpic + ")");
        }
    }

    public void updateChara()
    {


        this.labelName.text = string.Format("[{0}]{1}[-] {2}", "FFFFFF", LanveLio.Loca(pc.class_langkey), pc.longname);
        var loca = LanveLio.instance;
        var godoffs = 22;
        // The deity attribute is offset by 22 to pick a text key, so a value of 3 reads "text_25".
        labelGod.text = string.Format(loca.Get("chartext_god"), loca.Get("text_" + (pc.attr("Gottheit", false) + godoffs)));
        this.texImage.mainTexture = pc.charpicTex;
        labelState.text = string.Empty;
        // Status text is built only when pc.effect has entries, but the entries come from
        // pc.durableEffect, with hidden ones skipped.
        if (pc.effect.Count > 0)
        {
            List<string> loopEffects = new List<string>();
            List<DurableEffect> allEffects = pc.durableEffect;
            foreach (DurableEffect de in allEffects)
            {
                if (!de.hidden)
                {
                    // An attributo effect adds one entry for each two-letter key, with the
                    // localized attribute name inserted into its lang text. Other effects add
                    // their langid as a key.
                    if (de.intname == "attributo")
                    {
                        foreach (string att in de.effects.Keys)
                        {
                            if (att.Length == 2)
                            {
                                loopEffects.Add(LanveLio.Loca(de.langid,LanveLio.LocaAttrib(att,true)));
                            }
                        }

                    }
                    else
                    {
                        loopEffects.Add(de.langid);
                    }
                }
            }
            locState.key = loopEffects.ToArray();
        }
        else
        {
            locState.key = null;
        }
        locState.Localize();
        foreach (AttributeView att in posAttribs)
        {
            // Two-letter IDs show the computed attribute against its stored value. atbase, pabase
            // and fkbase show one value twice, and other IDs are not updated here.
            if (att.dataID.Length == 2)
                att.SetValue(pc.attr(att.dataID, false), pc.attribs[att.dataID].val);
            else
            {
                switch (att.dataID)
                {
                    case "atbase":
                        att.SetValue(pc.atbase, pc.atbase);
                        break;
                    case "pabase":
                        att.SetValue(pc.pabase, pc.pabase);
                        break;
                    case "fkbase":
                        att.SetValue(pc.fkbase, pc.fkbase);
                        break;

                }
            }
        }

        var def = "def_";
        var gb = def + pc.geschlecht.ToString();
        foreach (GameObject bodygroup in this.body)
        {
            // Only the group named "def_" plus the geschlecht value stays active.
            bodygroup.SetActive(bodygroup.name == gb);
        }

    }

    public void setLevelupMode(bool on)
    { // hide
        this.switchButtons.SetActive(!on);
    }


    public void changeCharPic()
    {
        // Rebuilds the list and finds the current picture. charpicpos rises before each
        // comparison, so a match at index i leaves i, and no match leaves Count - 1 so the step
        // below wraps to 0.
        if (this.charpicpos == -1 || this.availCharPic == null)
        {
            this.availCharPic = GlobalImgRepo.getClassTextures(CharacterClass.repo[this.pc.klasse.id], this.pc.geschlecht);
            this.charpicpos = -1;
            for (int i = 0; i < availCharPic.Count; i++)
            {
                this.charpicpos++;
                if (availCharPic[i] == this.pc.charpic)
                    break;
            }
        }
        // Advances and wraps: with three pictures, position 2 moves to 3 and wraps to 0.
        this.charpicpos++;
        if (this.charpicpos >= this.availCharPic.Count)
            this.charpicpos = 0;
        this.pc.charpic = this.availCharPic[this.charpicpos];
        this.pc.charpicTex = GlobalImgRepo.Get(this.availCharPic[this.charpicpos], this.pc.geschlecht);
        this.texImage.mainTexture = this.pc.charpicTex;
        DDCharacters.updateSingleCharacter(pc.longname, true);
    }

    public void Highlight(bool doit, string[] which = null)
    {
        // Clearing resets every indexed view with level 1.
        if (!doit)
        {
            foreach (var av in attribAccess.Values)
            {
                av.Highlight(doit, 1);
            }
        }
        else
        {
            //determine dupes
            Dictionary<string, int> duper = new Dictionary<string, int>(3);
            // Counts repeats so that a key listed twice gets level 2: {GE, GE, KK} gives GE 2 and
            // KK 1 and turns every other view off.
            foreach (var x in which)
            {
                if (!duper.ContainsKey(x))
                {
                    duper.Add(x, 1);
                }
                else
                {
                    duper[x]++;
                }
            }
            foreach (string k in attribAccess.Keys)
            {
                var av = attribAccess[k];
                if (duper.ContainsKey(k))
                {
                    av.Highlight(true, duper[k]);
                }
                else
                {
                    av.Highlight(false, 1);
                }
            }

        }
    }

    private static Dictionary<string, int> no = new Dictionary<string, int>() { 
      { "atbase", 3 },
      {"pabase", 3},
      {"inibase", 4},
      {"fkbase", 3},
      {"MU", 2},
      {"KL", 2},
      {"IN", 4},
      {"CH", 4},
      {"FF", 4},
      {"GE", 7},
      {"KO", 6},
      {"KK", 10},
      {"RS", 15}
    };

    private static Dictionary<string, int> np;

    public void HighlightByAttribute(string which)
    {
        List<string> targets = new List<string>();
        // Maps an attribute to the views it relates to. An unknown name leaves targets empty and
        // turns every view off, and targets with no matching view are ignored.
        switch (which)
        {
            case "atbase":
                targets.AddRange(new string[] { "MU", "GE", "KK" });
                break;
            case "pabase":
                targets.AddRange(new string[] { "IN", "GE", "KK" });
                break;
            case "fkbase":
                targets.AddRange(new string[] { "IN", "FF", "KK" });
                break;
            case "MU":
                targets.AddRange(new string[] { "atbase" });
                break;
            case "GE":
                targets.AddRange(new string[] { "atbase", "pabase" });
                break;
            case "KK":
                targets.AddRange(new string[] { "atbase", "pabase", "fkbase" });
                break;
            case "FF":
                targets.AddRange(new string[] { "fkbase" });
                break;
            case "MR":
                targets.AddRange(new string[] { "MU", "KL" });
                break;
            case "KO":
                targets.AddRange(new string[] { "GE", "KK" });
                break;
            case "inibase":
                targets.AddRange(new string[] { "MU", "MU", "IN", "GE" });
                break;
        }

        foreach (var sav in attribAccess)
        {
            int count = 0;
            // The count is how often the key is listed, so inibase gives MU 2, IN 1 and GE 1.
            count += targets.FindAll(w => w == sav.Key).Count;
            sav.Value.Highlight(targets.Contains(sav.Key), count);
        }
    }
}
