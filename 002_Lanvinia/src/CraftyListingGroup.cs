/*
 * Builds one headed group of skill lines from a skill dictionary. The three public initCaptions
 * overloads keep the skills whose type matches groupid. For magic and standard skills they also
 * apply a minimum value unless showall is set. Each overload sorts the kept skills by type.langid
 * and hands them to the private overload. That overload reuses a pool of line objects, grows it
 * when needed and hides the surplus. It returns the pixel height the group needs, so the caller
 * can stack groups. currentlist keeps the shown order, so click indexes forwarded by items map
 * back to skills.
 */
using PRIVIVAN;
using PRIVIVAN.Model;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class CraftyListingGroup : MonoBehaviour {
    public UILabel headline;
    public GameObject oneLinePrefab;
    public GameObject lineParent;
    public CraftyScroll slc;
    protected List<Skill> currentlist;
    /// <summary>
    /// Vertical distance between lines, also used to compute the group height.
    /// </summary>
    protected const float elementHeight = 18;
    protected const float elementSpacing = 30;
    protected string skilltype;

    /// <summary>
    /// Kept so that line objects created later start in the current mode.
    /// </summary>
    protected bool _levelupMode = false;

    /// <summary>
    /// Pool of line objects that persists across calls; it only grows, and unused entries are
    /// deactivated rather than destroyed.
    /// </summary>
    protected List<OneListingLine> lines;
    CraftyLocalize locHeadline;

    void Start () {
        locHeadline = headline.GetComponent<CraftyLocalize>();
        if(lines==null) {
            lines = new List<OneListingLine>();
        }
    }
    public int initCaptions(SerializableStringDictionary<MagicSkill> sk,int groupid,bool showall = false) {
        List<Skill> forsorting = new List<Skill>();
        skilltype = "magic";
        foreach(string skillid in sk.Keys) {
            if(sk[skillid].type.groupid==groupid) {
                // Magic skills below GlobalSettings.charset.hideSpellsBelow are dropped unless
                // showall is true.
                if(showall || sk[skillid].val>=GlobalSettings.charset.hideSpellsBelow) {
                    forsorting.Add(sk[skillid]);
                }
            }
        }
        forsorting.Sort((Skill c1, Skill c2) => c1.type.langid.CompareTo(c2.type.langid));
        return initCaptions(forsorting,groupid);
    }

    public int initCaptions(SerializableStringDictionary<WeaponSkill> sk,int groupid) {
        List<Skill> forsorting = new List<Skill>();
        skilltype = "weapon";
        foreach(string skillid in sk.Keys) {
            if(sk[skillid].type.groupid == groupid) {
                forsorting.Add(sk[skillid]);
            }
        }
        forsorting.Sort((Skill c1,Skill c2) => c1.type.langid.CompareTo(c2.type.langid));
        return initCaptions(forsorting,groupid);
    }
    public int initCaptions(SerializableStringDictionary<StandardSkill> sk,int groupid,bool showall = false) { 
        List<Skill> forsorting = new List<Skill>();
        skilltype = "standard";
        foreach(string skillid in sk.Keys) {
            if(sk[skillid].type.groupid == groupid) {
                // Same threshold rule as for magic, using hideSkillsBelow.
                if(showall || sk[skillid].val>=GlobalSettings.charset.hideSkillsBelow) {
                    forsorting.Add(sk[skillid]);
                }
            }
        }
        forsorting.Sort((Skill c1,Skill c2) => c1.type.langid.CompareTo(c2.type.langid));
        return initCaptions(forsorting,groupid);
    }
    int initCaptions(List<Skill> sorting, int groupid) {
        // Held so OnClickForward can turn an entry index back into the skill at that position.
        currentlist = sorting;
        // initCaptions can be called before Unity has run Start, so the pool and the headline
        // localizer are set up on demand.
        if(lines==null) {
            Start();
        }
        while(lines.Count<sorting.Count) {
            GameObject go = NGUITools.AddChild(lineParent, oneLinePrefab);
            OneListingLine ol = go.GetComponent<OneListingLine>();
            ol.slc = slc;
            ol.setLevelupMode(_levelupMode);
            // Each new line sits one elementHeight below the previous one, e.g. the third line
            // (Count 2) goes to y = -36.
            go.transform.localPosition = new Vector3(0,lines.Count*-elementHeight,0);            
            lines.Add(ol);
        }
        int i = 0;
        for (; i < sorting.Count; i++) {
            OneListingLine l = lines[i];
            l.setLevelupMode(_levelupMode);
            l.gameObject.SetActive(true);
            
            l.skill = sorting[i];
            if(sorting[i].type.sktype==BaseType.magie) {
                // A magic skill is marked as school only when its group equals the school id from
                // CharScreenLevelup.mInst.
                l.isschool = sorting[i].type.groupid == CharScreenLevelup.mInst.getSchoolId();
            } else {
                l.isschool = false;
            }
        }
        // Continues from where the filled lines ended and hides every leftover pooled line.
        for (;i<lines.Count;i++) {
            lines[i].gameObject.SetActive(false);
        }
        // The headline key is built from the group id, e.g. group 3 gives "text_3".
        locHeadline.key = "text_"+groupid;
        locHeadline.Localize();
        // Height is the lines plus fixed spacing, e.g. 5 skills give 5*18+30 = 120.
        return Mathf.CeilToInt(sorting.Count * elementHeight + elementSpacing);
    }
    public void updateLines() {
        foreach(OneListingLine l in lines) {
            if(l.gameObject.activeSelf) {
                l.updateSkill();
            }
        }
    }

    /// <summary>
    /// Write-only property that stores the mode for future lines and pushes it to every existing
    /// pooled line.
    /// </summary>
    public bool levelupMode {
        set {
            _levelupMode = value;
            foreach(OneListingLine l in lines) {
                l.setLevelupMode(value);
            }
        }
    }

    public void OnTooltipForward(int entry,bool isOver) {
    }
    public void OnClickForward(int entry) {
        if(skilltype=="magic") {
            // Only the magic listing reacts to clicks; it looks two parents up for
            // CharScreenSpells and passes the clicked skill as a MagicSkill.
            transform.parent.parent.GetComponent<CharScreenSpells>().setCurrentSpell(currentlist[entry] as MagicSkill);
        }

    }
    public void HighlightByAttribute(string which) {
        if(lines==null)
            Start();
        // Runs over every pooled line, hidden ones included, and highlights those whose skill uses
        // the given attribute in any of its three slots.
        foreach(OneListingLine l in lines) {
            l.Highlight(l.skill.type.attrib1==which || l.skill.type.attrib2==which || l.skill.type.attrib3==which);
        }
    }
}
