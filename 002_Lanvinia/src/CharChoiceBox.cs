/*
 * Shows a prompt window that asks the user to pick one character, or up to a set number of
 * characters, and reports the choice through a callback. The static show methods reach the single
 * instance stored in Start, which sets the mode, the limit and the callback. Clicks arrive through
 * toggleSelection: in single mode a click ends the choice at once, while in multi mode it updates
 * a highlighted set until confirmSelection hands that set over. While the window is open,
 * DDCharacters.lockDrag is set, and hiding clears it.
 */
using UnityEngine;
using System.Collections.Generic;
using PRIVIVAN.Model;

public class CharChoiceBox : WindowControl {
    public UILabel choiceText;
    public UICraftyImageButton okButton;
    public UICraftyImageButton closeButton;
    public delegate void CallbackSingle(PlayerCharacter choice);
    public delegate void CallbackMulti(List<PlayerCharacter> choice);
    public delegate string CallbackFlyover(PlayerCharacter pc);
    private CallbackSingle phonehomeSingle = null;
    private CallbackMulti phonehomeMulti = null;
    private int maxsel;
    private bool isMulti;
    private bool alwaysPhoneHome;
    /// <summary>
    /// Assigned in Start; every static member dereferences it, so Start must have run before any of
    /// them is called.
    /// </summary>
    private static CharChoiceBox mInst;
    
    /// <summary>
    /// Characters picked in multi mode, cleared by each showMulti.
    /// </summary>
    private List<PlayerCharacter> sel;

    /// <summary>
    /// Flyover keys and callback are static and shared; basicshow resets both, so setFlyoverInfo
    /// and setFlyoverCB only take effect when called after a show.
    /// </summary>
    private static string[] foData = null;
    private static CallbackFlyover cbFly = null;
    
    public static bool isActive {
        get { return mInst.isVisible; }
    }
    
    private bool allowIncap = false;

    // Use this for initialization
    void Start () {
        allowIncap = false;
        mInst = this;
        
        sel = new List<PlayerCharacter>();
    }
    
    private void basicshow(string txt, bool isMulti, bool cancancel = true) {
        foData = null;
        cbFly = null;
        
        base.showWindow();
        choiceText.text = LanveLio.Loca(txt);

        // With cancancel false the close button is hidden, so the prompt can only end by a choice.
        this.closeButton.gameObject.SetActive(cancancel);

        DDCharacters.lockDrag = true;
    }
    
    public static string getFoData(PlayerCharacter pc) {
        // With neither source set, no flyover text is produced.
        if (foData == null && cbFly == null) { return string.Empty; }
        
        string out_ = string.Empty;
        if (cbFly != null) {
            out_ = cbFly(pc);
        }
        
        // The key list is used only when there is no callback or the callback returned an empty
        // string.
        if ((out_ == string.Empty) && (foData != null)) {
            var loca = LanveLio.instance;
            foreach (string curD in foData) {
                // Each key adds one line; lookup order is LE/AE, state, attribute, skill, weapon
                // skill, magic skill, else the key itself. For LE, attr("cLE") 12 and attr("LE")
                // 30 give "name: 12/30".
                if (curD == "LE" || curD == "AE") {
                    out_+=string.Format("{0}: {1}/{2}\n", loca.GetAttrib(curD), pc.attr("c" + curD),pc.attr(curD));
                } else if (curD == "state") {
                    // Lists only known durable effects, comma-joined; the line is left out if none
                    // are known.
                    if (pc.durableEffect.Count > 0) {
                        var sl = new List<string>();
                        foreach (var de in pc.durableEffect) {
                            if (de.known) { sl.Add(loca.Get(de.langid)); }
                        }
                        if (sl.Count > 0) {
                            out_ = out_ + KGFUtility.JoinToString(sl, ", ") + "\n";
                        }
                    }
                } else if (pc.attribs.ContainsKey(curD)) {
                    out_+=string.Format("{0}: {1}\n", loca.GetAttrib(curD), pc.attr(curD));
                } else if (pc.skills.ContainsKey(curD)) {
                    out_+=string.Format("{0}: {1}\n", loca.Get("text_" + pc.skills[curD].type.langid), pc.skillval(curD));
                } else if (pc.weaponskills.ContainsKey(curD)) {
                    // Shows atbonus and pabonus as "a/b".
                    out_+=string.Format("{0}: {1}/{2}\n", loca.Get("text_" +pc.weaponskills[curD].type.langid), pc.weaponskills[curD].atbonus, pc.weaponskills[curD].pabonus);
                } else if (pc.magicskills.ContainsKey(curD)) {
                    out_+=string.Format("{0}: {1}\n", loca.Get("text_" + pc.magicskills[curD].type.langid), pc.spellval(curD));
                } else {
                    out_+=curD+"\n";
                }
            }
        }

        // Trim drops the trailing newline of the last line.
        return out_.Trim();
    }

    void toggleSel(PlayerCharacter pc) {
        if (isMulti) {
            // Null or unlisted characters are ignored; a selected one is removed, and others are
            // added only while below maxsel, so with maxsel 2 and two picked, a third click does
            // nothing.
            if (pc != null && MCP.cp.ap.character.Contains(pc)) {
                if (sel.Contains(pc)) {
                    sel.Remove(pc);
                } else if (sel.Count < maxsel) {
                    sel.Add(pc);
                }
            }
            // Highlights are rebuilt from sel each time; the null call from showMultiInst only
            // uses this to clear them.
            foreach (CharacterView cv in DDCharacters.charViewList) {
                cv.highlight = sel.Contains(cv.basechar);
            }
        } else {
            // The character must be able to act unless incapacitated characters were allowed.
            if (pc != null && (pc.canAct || this.allowIncap)) {
                if (MCP.cp.ap.character.Contains(pc)) { 
                    // Hides with nophone true so the alwaysPhoneHome null callback is not sent
                    // ahead of the real choice.
                    basichide(true);
                    
                    try {
                        phonehomeSingle(pc);
                    } catch (System.Exception ex) {
                        MCP.LogError("Error calling phonehome: " + ex.Message);
                        Debug.LogException(ex);
                    }
                }
            }
        }
    }

    public static void setFlyoverInfo(params string[] data) {
        foData = data;
    }

    public static void setFlyoverCB(CallbackFlyover cbf) {
        cbFly = cbf;
    }
    
    public override void closeWindow() {
         basichide();
    }
    
    /// <summary>
    /// Unless suppressed, a hide with alwaysPhoneHome set reports null to the single callback;
    /// closeWindow comes here, so closing then counts as a null choice.
    /// </summary>
    private void basichide(bool nophone = false) {
        hideWindow();
        
        if (!nophone && alwaysPhoneHome) {
            phonehomeSingle(null);
        }
        DDCharacters.lockDrag = false;
    }

    /// <summary>
    /// Confirming reports sel even when it is empty; the later basichide sends nothing extra
    /// because multi mode clears alwaysPhoneHome.
    /// </summary>
    public void confirmSelection() {
        foreach (CharacterView cv in DDCharacters.charViewList) {
            cv.highlight = false;
        }
        
        try {
            // The callback receives sel itself, which the next showMulti clears.
            phonehomeMulti(sel);
        } catch (System.Exception ex) {
            MCP.LogError("Error calling phonehome: " + ex.Message);
            Debug.LogException(ex);
        }
        
        basichide();
    }
    
    private void showSingleInst(string txt, CallbackSingle cb, bool cancancel = true, bool allowIncapacitated = false, bool phonehomeAlways = false) {
        this.allowIncap = allowIncapacitated;
        basicshow(txt, false, cancancel);
        
        // In single mode there is no OK step; a valid click finishes the choice.
        okButton.gameObject.SetActive(false);
        
        maxsel = 1;
        isMulti = false;
        alwaysPhoneHome = phonehomeAlways;
        phonehomeSingle = cb;
    }
    
    public static void showSingle(string txt, CallbackSingle cb, bool cancancel = true, bool allowIncapacitated = false, bool phonehomeAlways = false) {
        mInst.showSingleInst(txt, cb, cancancel, allowIncapacitated, phonehomeAlways);
    }
    
    private void showMultiInst(string txt, CallbackMulti cb, int maxNum, bool cancancel = true) {
        basicshow(txt, true, cancancel);
        
        okButton.gameObject.SetActive(true);
                
        maxsel = maxNum;
        isMulti = true;
        alwaysPhoneHome = false;
        
        // Clearing and then toggling null resets the highlights left over from an earlier use.
        sel.Clear();
        toggleSel(null);
        
        phonehomeMulti = cb;
    }
    
    public static void showMulti(string txt, CallbackMulti cb, int maxNum, bool cancancel = true) {
        mInst.showMultiInst(txt, cb, maxNum, cancancel);
    }
    
    public static void toggleSelection(PlayerCharacter pc) {
        mInst.toggleSel(pc);
    }
}
