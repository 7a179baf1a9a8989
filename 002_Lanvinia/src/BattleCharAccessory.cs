/*
 * Randomizes and restores how a battle character looks by switching child GameObjects on and off.
 * Each body slot holds a list of candidate objects. generate draws one or more of them per slot
 * with UnityEngine.Random, then gives tag-filtered renderers a random main material and weapon
 * material. generateWithSanity repeats this until the index-paired nogo and must lists are
 * satisfied. serializeSetup and unserializeSetup save and reapply the chosen names and material
 * indices, while setHero, SetWeapon and SetShield show equipped items by resolving a display class
 * through a fallback chain built in Awake.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using PRIVIVAN.Model;

/// <summary>
/// CHaracter acessories for Battle Character
/// </summary>
[ExecuteInEditMode]
public class BattleCharAccessory : MonoBehaviour
{
    // true if a weapon-arm is set to carry anything
    public bool hasWeapon = true;

    // true if hand-arm carries a shield
    public bool hasShield;

    /// <summary>
    /// Inspector trigger: LateUpdate clears it and regenerates once, which also works in edit mode
    /// because of ExecuteInEditMode.
    /// </summary>
    public bool regenNow = false;

    /// <summary>
    /// Slot lists of candidate objects. generate picks exactly one object per list for body through
    /// rightLeg, and items are matched everywhere by GameObject name, not by reference.
    /// </summary>
    public List<GameObject> body;
    public List<GameObject> head;
    public List<GameObject> hat;
    public List<GameObject> shoulders;
    public List<GameObject> leftArm;
    public List<GameObject> leftHand;
    public List<GameObject> rightArm;
    public List<GameObject> rightHand;
    public List<GameObject> leftFoot;
    public List<GameObject> rightFoot;
    public List<GameObject> leftLeg;
    public List<GameObject> rightLeg;
    public List<GameObject> groin;
    /// <summary>
    /// How many groin items generate draws; the count fields for chest, back and special work the
    /// same way, as traced in generateFromList.
    /// </summary>
    public AccessoryType groinCount;
    public List<GameObject> chest;
    public AccessoryType chestCount;
    public List<GameObject> back;
    public AccessoryType backCount;
    public List<GameObject> special;
    /// <summary>
    /// With more than one candidate this mode yields one or two items, and with a single candidate
    /// it yields none or one.
    /// </summary>
    public AccessoryType specialCount = AccessoryType.twoToNone;

    /// <summary>
    /// Materials drawn for renderers tagged mainmatstag; an empty array means no material is drawn
    /// and no random number is used.
    /// </summary>
    public Material[] mainmats;
    /// <summary>
    /// Index into mainmats chosen by the last generate or setHero, -1 when none; serializeSetup
    /// saves it as maintexid.
    /// </summary>
    private int chosenmaintex = -1;
    public string mainmatstag;

    /// <summary>
    /// Same as mainmats but for renderers tagged weapmatstag; the index is saved as weaptexid.
    /// </summary>
    public Material[] weapmats;
    private int chosenweaptex = -1;
    public string weapmatstag;

    // items that are forbidden from occurance.
    public List<GameObject> nogoA;
    /// <summary>
    /// Paired with nogoA by index: sanityCheck rejects a draw where nogoA[j] and nogoB[j] are both
    /// active, so this list needs at least as many entries as nogoA.
    /// </summary>
    public List<GameObject> nogoB;

    // items that are required from occurance.
    public List<GameObject> mustA;
    /// <summary>
    /// Paired with mustA by index: whenever mustA[j] is active, mustB[j] must be active too.
    /// </summary>
    public List<GameObject> mustB;

    // item lists
    public List<GameObject> hiebwaffen;
    public List<GameObject> stichwaffen;
    public List<GameObject> schwerter;
    public List<GameObject> aexte;
    public List<GameObject> speere;
    public List<GameObject> zweihaender;
    public List<GameObject> schusswaffen;
    public List<GameObject> wurfwaffen;
    public List<GameObject> zauberstaebe;
    public List<GameObject> schilde;

    // this item is shown if all else fails
    public ItemClass fallbackClass;

    /// <summary>
    /// Item class to its candidate list, filled once in Awake with the ten class lists;
    /// setItemDispclass takes its representatives from here.
    /// </summary>
    private Dictionary<ItemClass, List<GameObject>> objectrep;
    /// <summary>
    /// Next class to try when a class has no candidates; setItemDispclass follows these links.
    /// </summary>
    private Dictionary<ItemClass, ItemClass> fallbackDispClass;

    /// <summary>
    /// Accumulates one line for each object touched in setActivated.
    /// </summary>
    private string activationlog = string.Empty;

    /// <summary>
    /// Builds both lookup tables, which setItem and setItemDispclass index, so Awake must have run
    /// before them. The fallback chains end in fallbackClass, e.g. speere to zauberstaebe to
    /// schwerter to hiebwaffen to fallbackClass.
    /// </summary>
    private void Awake()
    {
        objectrep = new Dictionary<ItemClass, List<GameObject>>(10);
        objectrep.Add(ItemClass.hiebwaffen, this.hiebwaffen);
        objectrep.Add(ItemClass.stichwaffen, this.stichwaffen);
        objectrep.Add(ItemClass.schwerter, this.schwerter);
        objectrep.Add(ItemClass.aexte, this.aexte);
        objectrep.Add(ItemClass.speere, this.speere);
        objectrep.Add(ItemClass.zweihaender, this.zweihaender);
        objectrep.Add(ItemClass.schusswaffen, this.schusswaffen);
        objectrep.Add(ItemClass.wurfwaffen, this.wurfwaffen);
        objectrep.Add(ItemClass.zauberstaebe, this.zauberstaebe);
        objectrep.Add(ItemClass.schilde, this.schilde);

        this.fallbackDispClass = new Dictionary<ItemClass, ItemClass>();
        this.fallbackDispClass.Add(ItemClass.hiebwaffen, this.fallbackClass);
        this.fallbackDispClass.Add(ItemClass.stichwaffen, ItemClass.schwerter);
        this.fallbackDispClass.Add(ItemClass.schwerter, ItemClass.hiebwaffen);
        this.fallbackDispClass.Add(ItemClass.aexte, ItemClass.hiebwaffen);
        this.fallbackDispClass.Add(ItemClass.speere, ItemClass.zauberstaebe);
        this.fallbackDispClass.Add(ItemClass.zweihaender, ItemClass.schwerter);
        this.fallbackDispClass.Add(ItemClass.schusswaffen, this.fallbackClass);
        this.fallbackDispClass.Add(ItemClass.wurfwaffen, ItemClass.schusswaffen);
        this.fallbackDispClass.Add(ItemClass.zauberstaebe, ItemClass.schwerter);
        this.fallbackDispClass.Add(ItemClass.schilde, this.fallbackClass);
    }

    /// <summary>
    /// The flag is cleared before generating so each setting triggers exactly one regeneration.
    /// </summary>
    private void LateUpdate()
    {
        if (regenNow)
        {
            regenNow = false;
            this.generateWithSanity();
        }
    }

    /// <summary>
    /// Returns the names of objects that are themselves active (activeSelf), ignoring their parents
    /// and skipping null entries.
    /// </summary>
    private List<string> getActivated(List<GameObject> lst)
    {
        List<string> ret = new List<string>();
        foreach (GameObject t in lst)
        {
            if (t != null && t.activeSelf)
            {
                ret.Add(t.name);
            }
        }
        return ret;
    }

    /// <summary>
    /// Turns each object on exactly when its name is in actives and off otherwise, so a name list
    /// from getActivated reproduces the same selection; objects sharing a name in different lists
    /// all follow it.
    /// </summary>
    private void setActivated(List<GameObject> lst, List<string> actives)
    {
        foreach (GameObject t in lst)
        {
            if (t != null)
            {
                this.activationlog += "Setting " + t.name + " to " + actives.Contains(t.name) + "\n";
                t.SetActive(actives.Contains(t.name));
            }
        }
    }

    /// <summary>
    /// Activates up to two objects of lst at random indices i and u and turns the rest off; cnt
    /// decides how many, and forceItem pins one object whose name is in lst.
    /// </summary>
    private void generateFromList(List<GameObject> lst, AccessoryType cnt = AccessoryType.exactSingle, GameObject forceItem = null)
    {

        int i = -1;
        int u = -1;
        try
        {
            // An empty or unassigned list draws nothing, so no random numbers are consumed for it.
            if (lst.Count == 0) { cnt = AccessoryType.none; }
        }
        catch (UnassignedReferenceException)
        {
            cnt = AccessoryType.none;
        }

        // A found forced item takes index u and uses up one allowed pick: exactSingle or
        // singleOrNone leave only the forced item, twoToNone becomes singleOrNone, and the
        // remaining mode becomes exactSingle, so the forced item may get one random companion.
        if (cnt != AccessoryType.none && forceItem != null)
        {
            for (int j = 0; j < lst.Count; j++)
            {
                if (forceItem.name == lst[j].name)
                {
                    u = j;
                    break;
                }
            }

            if (u != -1)
            {
                if (cnt == AccessoryType.exactSingle || cnt == AccessoryType.singleOrNone)
                {
                    cnt = AccessoryType.none;
                }
                else if (cnt == AccessoryType.twoToNone)
                {
                    cnt = AccessoryType.singleOrNone;
                }
                else
                {
                    cnt = AccessoryType.exactSingle;
                }
            }
        }

        if (cnt == AccessoryType.exactSingle)
        {
            // Random.Range with ints excludes the upper bound, so i is always a valid index here.
            i = UnityEngine.Random.Range(0, lst.Count);
        }
        else if (cnt == AccessoryType.singleOrNone)
        {
            // -1 stands for no item, so with 3 candidates each of none, 0, 1 and 2 has a chance of
            // one in four.
            i = UnityEngine.Random.Range(-1, lst.Count);
        }
        else if (cnt == AccessoryType.twoToOne)
        {
            // The second pick u may be -1 or any index other than i, giving one or two items; with
            // a single candidate u stays -1.
            i = UnityEngine.Random.Range(0, lst.Count);
            if (lst.Count > 1)
            {
                do
                {
                    u = UnityEngine.Random.Range(-1, lst.Count);
                }
                while (u == i);
            }
        }
        else if (cnt == AccessoryType.twoToNone)
        {
            // Here i may be -1 but u must be a real index different from i, so with two or more
            // candidates the result is one or two items, and with one candidate none or one.
            // Example with 3 candidates: i=-1, u=2 shows only item 2.
            i = UnityEngine.Random.Range(-1, lst.Count);
            if (lst.Count > 1)
            {
                do
                {
                    u = UnityEngine.Random.Range(-1, lst.Count);
                }
                while (u == i || u == -1);
            }
        }

        // Both i and u are applied in one pass. A forced u survives the draws above because only
        // twoToOne and twoToNone reassign u, and cnt is never one of those after a forced item is
        // found.
        for (int j = 0; j < lst.Count; j++)
        {
            if (lst[j] != null)
            {
                lst[j].SetActive(j == i || j == u);
            }
        }
    }

    /// <summary>
    /// Name-based membership test; an unassigned list counts as not containing the item.
    /// </summary>
    private bool itemInList(List<GameObject> lst, GameObject finder)
    {
        try
        {
            foreach (GameObject t in lst)
            {
                if (t != null && t.name == finder.name)
                {
                    return true;
                }
            }
        }
        catch (UnassignedReferenceException)
        {
            // Thatn't so cool.
        }

        return false;
    }

    /// <summary>
    /// Activates every object whose name equals setter's name and deactivates all others; a null
    /// setter clears the whole list.
    /// </summary>
    private void setItemOfList(List<GameObject> lst, GameObject setter)
    {
        for (int i = 0; i < lst.Count; i++)
        {
            if (lst[i] != null)
            {
                lst[i].SetActive(setter != null && lst[i].name == setter.name);
            }
        }
    }

    /// <summary>
    /// Returns the first slot list, in this fixed order, that holds an object with finder's name,
    /// or null.
    /// </summary>
    private List<GameObject> findListForItem(GameObject finder)
    {
        if (this.itemInList(this.body, finder)) { return this.body; }
        if (this.itemInList(this.head, finder)) { return this.head; }
        if (this.itemInList(this.hat, finder)) { return this.hat; }
        if (this.itemInList(this.shoulders, finder)) { return this.shoulders; }
        if (this.itemInList(this.leftArm, finder)) { return this.leftArm; }
        if (this.itemInList(this.leftHand, finder)) { return this.leftHand; }
        if (this.itemInList(this.rightArm, finder)) { return this.rightArm; }
        if (this.itemInList(this.rightHand, finder)) { return this.rightHand; }
        if (this.itemInList(this.leftFoot, finder)) { return this.leftFoot; }
        if (this.itemInList(this.rightFoot, finder)) { return this.rightFoot; }
        if (this.itemInList(this.leftLeg, finder)) { return this.leftLeg; }
        if (this.itemInList(this.rightLeg, finder)) { return this.rightLeg; }
        if (this.itemInList(this.groin, finder)) { return this.groin; }
        if (this.itemInList(this.chest, finder)) { return this.chest; }
        if (this.itemInList(this.back, finder)) { return this.back; }
        if (this.itemInList(this.special, finder)) { return this.special; }
        // no chance.
        return null;
    }

    /// <summary>
    /// Returns the first object in lst named finder, or null.
    /// </summary>
    private GameObject itemNameInList(List<GameObject> lst, string finder)
    {
        try
        {
            foreach (GameObject t in lst)
            {
                if (t != null && t.name == finder)
                {
                    return t;
                }
            }
        }
        catch (UnassignedReferenceException)
        {
            // Thatn't so cool.
        }

        return null;
    }

    /// <summary>
    /// Searches the slots in the same order as findListForItem, so a name present in several lists
    /// resolves to the first of them.
    /// </summary>
    private GameObject findItemByName(string finder)
    {
        GameObject ret;
        if ((ret = this.itemNameInList(this.body, finder)) != null) { return ret; }
        if ((ret = this.itemNameInList(this.head, finder)) != null) { return ret; }
        if ((ret = this.itemNameInList(this.hat, finder)) != null) { return ret; }
        if ((ret = this.itemNameInList(this.shoulders, finder)) != null) { return ret; }
        if ((ret = this.itemNameInList(this.leftArm, finder)) != null) { return ret; }
        if ((ret = this.itemNameInList(this.leftHand, finder)) != null) { return ret; }
        if ((ret = this.itemNameInList(this.rightArm, finder)) != null) { return ret; }
        if ((ret = this.itemNameInList(this.rightHand, finder)) != null) { return ret; }
        if ((ret = this.itemNameInList(this.leftFoot, finder)) != null) { return ret; }
        if ((ret = this.itemNameInList(this.rightFoot, finder)) != null) { return ret; }
        if ((ret = this.itemNameInList(this.leftLeg, finder)) != null) { return ret; }
        if ((ret = this.itemNameInList(this.rightLeg, finder)) != null) { return ret; }
        if ((ret = this.itemNameInList(this.groin, finder)) != null) { return ret; }
        if ((ret = this.itemNameInList(this.chest, finder)) != null) { return ret; }
        if ((ret = this.itemNameInList(this.back, finder)) != null) { return ret; }
        if ((ret = this.itemNameInList(this.special, finder)) != null) { return ret; }
        return null;
    }

    /// <summary>
    /// Accepts the current selection only if no nogo pair is both active and no must pair has A
    /// without B; activeInHierarchy means an object under an inactive parent counts as off.
    /// </summary>
    private bool sanityCheck()
    {
        for (int j = 0; j < nogoA.Count; j++)
        {
            if (nogoA[j].activeInHierarchy && nogoB[j].activeInHierarchy)
            {
                // The hand of doom strikes this attribute.
                return false;
            }
        }

        for (int j = 0; j < mustA.Count; j++)
        {
            if (mustA[j].activeInHierarchy && !mustB[j].activeInHierarchy)
            {
                // The hand of doom strikes this attribute.
                return false;
            }
        }

        // Hands are cleared only on a passing check, after the pair tests have already looked at
        // the drawn hand items.
        if (!this.hasShield)
        {
            foreach (GameObject t in leftHand)
            {
                if (t != null)
                {
                    t.SetActive(false);
                }
            }
        }

        if (!this.hasWeapon)
        {
            foreach (GameObject t in rightHand)
            {
                if (t != null)
                {
                    t.SetActive(false);
                }
            }
        }

        return true;
    }

    private void setFromList(List<GameObject> lst, GameObject which)
    {

    }

    /// <summary>
    /// Draws a new selection for every slot and for both material sets. A seed other than -1 makes
    /// the result repeatable, and the previous global seed is restored afterwards so other users of
    /// UnityEngine.Random continue their sequence.
    /// </summary>
    public void generate(int randseed = -1)
    {
        int prev_seed = UnityEngine.Random.seed;
        if (randseed != -1)
        {
            UnityEngine.Random.seed = randseed;
        }

        // Each call consumes random numbers, so the order of slots decides which look a given seed
        // yields; the first twelve slots use the exactSingle default.
        this.generateFromList(this.body);
        this.generateFromList(this.head);
        this.generateFromList(this.hat);
        this.generateFromList(this.shoulders);
        this.generateFromList(this.leftArm);
        this.generateFromList(this.leftHand);
        this.generateFromList(this.rightArm);
        this.generateFromList(this.rightHand);
        this.generateFromList(this.leftFoot);
        this.generateFromList(this.rightFoot);
        this.generateFromList(this.leftLeg);
        this.generateFromList(this.rightLeg);
        this.generateFromList(this.groin, this.groinCount);
        this.generateFromList(this.chest, this.chestCount);
        this.generateFromList(this.back, this.backCount);
        this.generateFromList(this.special, this.specialCount);

        // Materials are chosen after the slots because setMatsTexture only reaches renderers on
        // objects that are active at that moment.
        this.chosenmaintex = this.chooseTexture(this.mainmats, this.mainmatstag);
        this.chosenweaptex = this.chooseTexture(this.weapmats, this.weapmatstag);

        if (randseed != -1)
        {
            UnityEngine.Random.seed = prev_seed;
        }
    }

    /// <summary>
    /// Picks a random material, applies it to renderers tagged filter and returns its index; an
    /// empty array returns -1 without drawing.
    /// </summary>
    private int chooseTexture(Material[] mats, string filter)
    {
        if (mats.Length > 0)
        {
            int p = UnityEngine.Random.Range(0, mats.Length);
            this.setMatsTexture(mats[p], filter);
            return p;
        }

        return -1;
    }

    /// <summary>
    /// A renderer's tag is the tag of its GameObject. Both plain and skinned renderers under this
    /// object are covered, but not those on inactive objects.
    /// </summary>
    private void setMatsTexture(Material mset, string filter)
    {
        MeshRenderer[] mr = this.gameObject.GetComponentsInChildren<MeshRenderer>();
        foreach (MeshRenderer q in mr)
        {
            if (q.tag == filter) { q.material = mset; }
        }

        SkinnedMeshRenderer[] smr = this.GetComponentsInChildren<SkinnedMeshRenderer>();
        foreach (SkinnedMeshRenderer q in smr)
        {
            if (q.tag == filter) { q.material = mset; }
        }
    }

    /// <summary>
    /// Regenerates until sanityCheck passes. There is no retry limit, so the nogo and must pairs
    /// must be satisfiable by some draw.
    /// </summary>
    public void generateWithSanity()
    {
        do
        {
            this.generate();
        }
        while (!this.sanityCheck());
    }

    /// <summary>
    /// Like generateWithSanity, but after each draw every named item that is not active is forced
    /// into its slot list; names that match no object are ignored.
    /// </summary>
    public void generateWithSanityAndForced(string[] forcedlist)
    {
        do
        {
            this.generate();

            foreach (string s in forcedlist)
            {
                GameObject ret = findItemByName(s);
                if (ret != null)
                {
                    if (!ret.activeInHierarchy)
                    {
                        List<GameObject> gogl = findListForItem(ret);
                        if (gogl != null)
                        {
                            // A found item with exactSingle becomes none inside generateFromList,
                            // so the forced object replaces whatever the slot had drawn, whatever
                            // count the slot is configured with.
                            generateFromList(gogl, AccessoryType.exactSingle, ret);
                        }
                    }
                }
            }
        }
        while (!this.sanityCheck());
    }

    /// <summary>
    /// Shows one representative of class ic in lst. It walks fallbackDispClass until a class with
    /// candidates is found, then takes candidate itemrep modulo their count, e.g. itemrep 7 with 3
    /// candidates picks index 1. The candidate is matched by name against lst, so lst must hold an
    /// object with the same name.
    /// </summary>
    public void setItemDispclass(ItemClass ic, List<GameObject> lst, int itemrep)
    {
        // Guard against cycles in the fallback table: at most 29 steps are followed before giving
        // up.
        int prot = 30;
        string logs = string.Empty;
        // Reaching fallbackClass stops the walk even if its list is empty, which leads to the
        // warning branch below.
        while (ic != this.fallbackClass)
        {
            prot--;

            if (prot <= 0)
            {
                logs += "Runs out\n";
                break;
            }

            if (this.objectrep[ic].Count == 0)
            {
                // A class that falls back to itself ends the walk with its empty list.
                if (ic == this.fallbackDispClass[ic])
                {
                    // the Circle is now closed.
                    break;
                }
                else
                {
                    logs += ic.ToString() + " count is zero, falling back to " + this.fallbackDispClass[ic].ToString() + "\n";
                    ic = this.fallbackDispClass[ic];
                }
            }
            else
            {
                logs += "found dispclass " + ic.ToString();
                break;
            }
        }

        Debug.Log("bcb for " + this.name + ": \n" + logs);

        List<GameObject> wepreps = this.objectrep[ic];

        if (wepreps.Count > 0)
        {
            setItemOfList(lst, wepreps[itemrep % wepreps.Count]);

            // Ranged classes hide every shield candidate object.
            if (ic == ItemClass.schusswaffen || ic == ItemClass.wurfwaffen)
            {
                this.setItemOfList(this.objectrep[ItemClass.schilde], null);
            }
        }
        else
        {
            setItemOfList(lst, null);
            Debug.LogWarning("Failed to set Object of Class " + ic.ToString() + " on " + this.name + ", objectrep list empty", this);
        }
    }

    /// <summary>
    /// A null item clears lst. Otherwise prefdisp is shown directly when it names an object in lst.
    /// Failing that, dispclass is parsed case-sensitively into ItemClass, with fallbackClass if
    /// parsing fails, and resolved through setItemDispclass. If both are unmatched or empty, lst is
    /// left as it is.
    /// </summary>
    private void setItem(Item i, List<GameObject> lst)
    {
        if (i == null)
        {
            setItemOfList(lst, null);
        }
        else
        {
            bool setForReal = false;

            if (i.baseitem.prefdisp != string.Empty)
            {
                // Preferred Display specified
                GameObject fnd = null;
                foreach (GameObject gg in lst)
                {
                    if (gg.name == i.baseitem.prefdisp)
                    {
                        fnd = gg; break;
                    }
                }
                if (fnd != null)
                {
                    setForReal = true;
                    setItemOfList(lst, fnd);
                }
            }

            if (!setForReal && i.baseitem.dispclass != string.Empty)
            {
                ItemClass ic = this.fallbackClass;
                try
                {
                    ic = (ItemClass)Enum.Parse(typeof(ItemClass), i.baseitem.dispclass);
                }
                catch (Exception)
                {

                }
                setItemDispclass(ic, lst, i.itemrep);
            }
        }
    }

    /// <summary>
    /// A call with an empty setup creates a look and stores it through the ref parameter; a call
    /// with a filled setup restores it. Weapon and shield are applied last because the hands are
    /// not part of the saved data.
    /// </summary>
    public void setHero(ref PlayerCharacter.BCAData setup, Item weap, Item shld)
    {
        if (setup.acc.Count == 0)
        {
            this.generate();
            // This second main material draw overrides the one made in generate, and
            // serializeSetup records it.
            if (this.mainmats.Length > 0)
            {
                this.chosenmaintex = UnityEngine.Random.Range(0, this.mainmats.Length);
                this.setMatsTexture(this.mainmats[this.chosenmaintex], this.mainmatstag);
            }
            setup.copy(this.serializeSetup());
        }
        else
        {
            this.unserializeSetup(setup);
        }

        this.SetWeapon(weap);
        this.SetShield(shld);
    }

    /// <summary>
    /// Shows the weapon item in the right-hand slot; null empties it.
    /// </summary>
    public void SetWeapon(Item weapon)
    {
        this.setItem(weapon, this.rightHand);
    }

    /// <summary>
    /// Only items whose base definition is an ArmorDefinition are shown; anything else empties the
    /// left hand just like null.
    /// </summary>
    public void SetShield(Item shield)
    {
        if (shield != null)
        {
            if (!(shield.baseitem is ArmorDefinition))
            {
                // shield invalid!
                shield = null;
            }
        }

        this.setItem(shield, this.leftHand);
    }

    private int getTextureId(Material[] list, string filter)
    {
        return 0;
    }

    /// <summary>
    /// Records the names of active objects in every slot except leftHand and rightHand, which are
    /// driven by items, plus both material indices (-1 when none).
    /// </summary>
    public PlayerCharacter.BCAData serializeSetup()
    {
        PlayerCharacter.BCAData i = new PlayerCharacter.BCAData();
        i.acc.AddRange(this.getActivated(body));
        i.acc.AddRange(this.getActivated(head));
        i.acc.AddRange(this.getActivated(hat));
        i.acc.AddRange(this.getActivated(shoulders));
        i.acc.AddRange(this.getActivated(leftArm));
        i.acc.AddRange(this.getActivated(rightArm));
        i.acc.AddRange(this.getActivated(leftFoot));
        i.acc.AddRange(this.getActivated(rightFoot));
        i.acc.AddRange(this.getActivated(leftLeg));
        i.acc.AddRange(this.getActivated(rightLeg));
        i.acc.AddRange(this.getActivated(groin));
        i.acc.AddRange(this.getActivated(chest));
        i.acc.AddRange(this.getActivated(back));
        i.acc.AddRange(this.getActivated(special));

        i.maintexid = this.chosenmaintex;
        i.weaptexid = this.chosenweaptex;

        return i;
    }

    /// <summary>
    /// Reapplies the saved names per slot and turns off anything not listed; the hands are
    /// untouched and no sanity check runs here. A material index is applied only when it lies
    /// within its array, so -1 or an out-of-range index leaves materials unchanged.
    /// </summary>
    public void unserializeSetup(PlayerCharacter.BCAData dta)
    {
        this.setActivated(this.body, dta.acc);
        this.setActivated(this.head, dta.acc);
        this.setActivated(this.hat, dta.acc);
        this.setActivated(this.shoulders, dta.acc);
        this.setActivated(this.leftArm, dta.acc);
        this.setActivated(this.rightArm, dta.acc);
        this.setActivated(this.leftFoot, dta.acc);
        this.setActivated(this.rightFoot, dta.acc);
        this.setActivated(this.leftLeg, dta.acc);
        this.setActivated(this.rightLeg, dta.acc);
        this.setActivated(this.groin, dta.acc);
        this.setActivated(this.chest, dta.acc);
        this.setActivated(this.back, dta.acc);
        this.setActivated(this.special, dta.acc);

        // activation done
        // sanity check should be done afterwards!

        // structure completed, now pls colour me.
        if (dta.maintexid != -1 && this.mainmats.Length > dta.maintexid)
        {
            this.setMatsTexture(this.mainmats[dta.maintexid], this.mainmatstag);
        }

        if (dta.weaptexid != -1 && this.weapmats.Length > dta.weaptexid)
        {
            this.setMatsTexture(this.weapmats[dta.weaptexid], this.weapmatstag);
        }
    }

    /// <summary>
    /// Clears the right hand by default and the left hand when passed false.
    /// </summary>
    public void unsetWeapon(bool righthand = true)
    {
        if (righthand)
        {
            setItem(null, this.rightHand);
        }
        else
        {
            setItem(null, this.leftHand);
        }
    }
}
