/*
 * Holds the runtime for scripted NPC conversations, plus a loader for random request/response
 * texts. GeneralDialog walks a DialogPartner's entries: it runs each entry's JavaScript in the
 * location's engine, follows forward or goto targets through entries that show nothing, and stops
 * at the first entry it can display. Button presses come back through dlgResponse, which resolves
 * the chosen response into the next entry, which may belong to another partner. The conversation
 * ends in closeDialog, which reports a result string to the caller's callback. RandomDialogLoader
 * fills the static RandomDialog.data table, keyed by area and then by request id.
 */
using System.Collections.Generic;
using System.Xml;

using PRIVIVAN.Model;
using Jurassic;
using UnityEngine;

/// <summary>
/// Reads randomtext nodes from the data files; each node carries an area and a type, and only
/// "request" marks a request, so any other type is taken as a response.
/// </summary>
public class RandomDialogLoader : AbstractSettingsLoader {

    private static System.Action<string> kw;

    public RandomDialogLoader()
        : base() {
    }

    protected override string DataFile {
        get {
            return "de_dlgrandom.xml";
        }
    }

    protected override string RootNode {
        get {
            return "randomdialog";
        }
    }

    protected override void OnInitializeLoading() {
        // The table is rebuilt from scratch at the start of each full load.
        RandomDialog.data = new Dictionary<string, Dictionary<string, RandomDialog.RandomEntry>>();
    }

    protected override void OnLoadIncremental(ContentType contentType, XmlNode root, string fullFilePath) {
        XmlNodeList randomTexts = root.SelectNodes("randomtext");
        List<string> areakw = new List<string>();
        List<XmlNode> randomRequests = new List<XmlNode>();
        List<XmlNode> randomResponses = new List<XmlNode>();
        foreach (XmlNode node in randomTexts) {
            string area = XmlTools.tryGetChild(node, "area", string.Empty, true);
            string type = XmlTools.tryGetChild(node, "type", string.Empty, true);
            // Collects each area that this file mentions, once, so that the whole area can be
            // replaced below.
            if (!areakw.Contains(area)) {
                areakw.Add(area);
                if (contentType != ContentType.Core) {
                    LogString.AppendLine("Updating entry with id '" + area + "' from " + contentType);
                }
            }
            if (type == "request") {
                randomRequests.Add(node);
            } else {
                randomResponses.Add(node);
            }
        }
        // Every area named in this file starts with an empty table, so a later content file
        // replaces an area completely instead of merging into it.
        areakw.ForEach(item => {
            RandomDialog.data[item] = new Dictionary<string, RandomDialog.RandomEntry>();
        });
        // Requests are added before any responses, because a response is attached to a request
        // found by its id; a duplicate request id within one area makes Dictionary.Add throw.
        foreach (XmlNode node in randomRequests) {
            string area = XmlTools.tryGetChild(node, "area", string.Empty, true);
            RandomDialog.RandomEntry entry = new RandomDialog.RandomEntry(node);
            RandomDialog.data[area].Add(entry.id, entry);
        }
        // Each response is attached to the request with the same area and id; a response whose id
        // has no request in its area makes the dictionary lookup throw.
        foreach (XmlNode node in randomResponses) {
            string id = XmlTools.tryGetChild(node, "id", string.Empty, true);
            string area = XmlTools.tryGetChild(node, "area", string.Empty, true);
            Dictionary<string, RandomDialog.RandomEntry> st = RandomDialog.data[area];
            st[id].addResponse(node);
        }
    }

    protected override void OnFinalizeLoading() {
        int areaCount = 0;
        int requestCount = 0;
        int responseCount = 0;
        // Counts areas, requests and the responses attached to them, for the log line only.
        foreach (Dictionary<string, RandomDialog.RandomEntry> rd in RandomDialog.data.Values) {
            areaCount++;
            foreach (RandomDialog.RandomEntry re in rd.Values) {
                requestCount++;
                responseCount += re.response.Count;
            }
        }
        Debug.Log(string.Format("Read {0} random areas, {1} random requests and {2} random responses", areaCount, requestCount, responseCount));
    }
}

public class GeneralDialog {

    /// <summary>
    /// Every partner by id, filled by GeneralDialogLoader; it must be loaded before any dialog is
    /// constructed or looked up.
    /// </summary>
    public static Dictionary<string, DialogPartner> dialog;

    public DialogPartner dlg;
    public PartyPart ap;
    public DialogEntry current;
    public string currentid;

    public ResultCallback cb;

    protected LocationView location;
    /// <summary>
    /// Counts the entries passed through without showing anything; once it exceeds maxexec, execute
    /// stops, which ends a chain of forwards that never reaches a displayable entry.
    /// </summary>
    private int executionloop;

    private bool alignright;
    private int maxexec = 20;
    /// <summary>
    /// Script text put in front of the next action that runs, then cleared; callback uses it to
    /// hand values to that script.
    /// </summary>
    private string preaction = string.Empty;
    public string overrideHeadline = string.Empty;

    /// <summary>
    /// Name of the inside scene this dialog loaded, or empty; closeDialog and loadInsideScene leave
    /// it before anything else happens.
    /// </summary>
    protected string loadedINS = string.Empty;

    protected string dlgimg = string.Empty;

    public GeneralDialog(string partner, PartyPart activeParty, ResultCallback callback, LocationView loc) {
        // An unknown partner is logged and raises an RPGException, so no half-built dialog is
        // returned.
        if (dialog.ContainsKey(partner)) {
            dlg = dialog[partner];
            ap = activeParty;
            cb = callback;
            location = loc;
            preaction = string.Empty;
        } else {
            Debug.LogError("Dialogpartner named " + partner + " not found in dialog repository");
            throw new PRIVIVAN.Model.RPGException("Partner " + partner + " unknown");
        }
    }

    public static bool hasPartner(string p) {
        return dialog.ContainsKey(p);
    }
    public static string getName(string p) {
        if (hasPartner(p)) {
            return LanveLio.Loca(dialog[p].name);
        } else {
            return "?";
        }
    }

    public string insideScene {
        set {
            // Opening an inside scene also switches the dialog to right alignment; the alignment
            // falls back to false if the scene fails to load.
            alignright = true;
            loadInsideScene(value);
        }
    }

    public string dialogueImage {
        set {
            dlgimg = value;
            if (Dialog._i.isVisible) {
                Dialog._i.SetImage(dlgimg);
            }
        }
    }

    protected virtual void loadInsideScene(string name) {
        // Any scene loaded earlier by this dialog is left before the new one is activated.
        if (loadedINS != string.Empty) {
            MCP.mInst.currentControl.LeaveNow();
        }

        string mttype = "mood";
        // The mood type is "mood" unless the name contains a dash, in which case the full name is
        // passed as the type.
        if (name.Contains("-")) {
            mttype = name;
        }

        // loadedINS is set only in the completion callback, and only if a current control exists
        // by then.
        MCP.ActivateInsideSceneNoco(name, null, delegate() {
            if (MCP.mInst.currentControl != null) {
                Debug.Log("Successfully set inside scene " + name);
                loadedINS = name;
            } else {
                Debug.LogWarning("Failed loading Inside Scene " + name + " from dialog " + dlg.id);
                loadedINS = string.Empty;
                alignright = false;
            }
        }, mttype);
    }

    /// <summary>
    /// Resets the loop counter and uses the partner's image unless the image id is the "-none-"
    /// marker; the dialogueImage setter pushes it to an already visible dialog.
    /// </summary>
    public virtual void start(string entry = "1") {
        current = dlg.data[entry];
        currentid = entry;
        executionloop = 0;
        dialogueImage = dlg.oldimgid != "-none-" ? dlg.oldimgid : string.Empty;
        execute();
    }

    public virtual void StartAligned(string entry, bool doalignright) {
        alignright = doalignright;
        start(entry);
    }

    public virtual void callback(string func, string cb, params object[] p) {
        // Resumes after a number prompt. The result and value are put in front of the target
        // entry's script as JavaScript variables; ToLower turns a boolean's True or False into the
        // literals true and false.
        if (func == "getNumberDlg") {
            current = dlg.data[cb];
            currentid = cb;
            preaction = "var success = " + p[0].ToString().ToLower() + "; var val = " + p[1].ToString() + ";" + current.action;
            execute();
        }
    }

    public virtual void execute() {
        // A call that arrives with the counter already over the limit returns at once.
        if (executionloop > maxexec) {
            MCP.LogError("Maximum execution Depth of " + maxexec.ToString() + " reached, cancelling");
            return;
        }

        while (true) {
            // Each pass through the loop handles one entry; passes that show nothing count toward
            // maxexec, and showing an entry resets the count.
            executionloop++;
            if (executionloop > maxexec) {
                MCP.LogError("Maximum execution Depth of " + maxexec.ToString() + " reached, cancelling");
                return;
            }
            Debug.Log("Executing " + dlg.id + " [" + currentid + "]");
            // A "tobecontinued" id stops without showing anything or closing.
            if (currentid == "tobecontinued") {
                return;
            } else if (current.action == "255") {  //random text 
                int rnd = Random.Range(0, current.response.Count);
                string forw = current.response[rnd].reaction;
                if (doReaction(forw)) {
                    closeDialog(forw);
                    return;
                }
            } else if (current.isEmpty) {
                // An empty entry only runs its script and then follows the string the script
                // leaves in the variable named forward.
                try {
                    location.engine.Execute(preaction + current.action);
                } catch (JavaScriptException ex) {
                    MCP.LogError("Failed executing javascript (" + ex.Message + "):\n" + preaction + current.action + " of " + dlg.name + " [" + currentid + "]");
                    closeDialog("ERR: JSemptycompile");
                    break;
                }
                string forward = location.enginereturn<string>("forward");
                if (doReaction(forward)) {
                    closeDialog(forward);
                    return;
                }
                // The prepended values are used for one script run only.
                preaction = string.Empty;
            } else {
                // The script is run only if it defines at least one of the hook functions that
                // DialogEntry detected; otherwise the action is never executed.
                if (current.hasbefore || current.hasafter || current.hasresponse || current.hasprocess) {
                    try {
                        location.engine.Execute(preaction + current.action);
                    } catch (JavaScriptException ex) {
                        MCP.LogError("Failed executing javascript (" + ex.Message + "):\n" + preaction + current.action + " of " + dlg.name + " [" + currentid + "]");
                        closeDialog("ERR: JScompile");
                        break;
                    }
                    preaction = string.Empty;
                    if (current.hasbefore) {
                        location.enginecall("before");
                    }
                }
                // Reaching an entry that can be displayed resets the forward counter.
                executionloop = 0;
                string text = LanveLio.Loca(current.text);
                // If localization returns the key unchanged, a voiceover is requested under the id
                // partner_entry.
                if (text == current.text) {
                    MCP.HandleVoiceover(dlg.id + "_" + currentid, MCP.VoiceoverType.dialog);
                }

                // The processtext hook, called with index 0, can rewrite the text; a null result
                // keeps the unprocessed text.
                if (current.hasprocess) {
                    string rawtext = text;
                    text = location.enginereturn<string>("processtext", 0, text);
                    if (text == null) {
                        text = rawtext;
                    }
                }
                // A "hint" entry in a town has the town tip put into its {0} placeholder.
                if (current.action == "hint" && location is TownView) {
                    text = addTip(text, location as TownView);
                }

                executionloop = 0;
                string headline = dlg.headline;
                if (!string.IsNullOrEmpty(overrideHeadline)) {
                    headline = overrideHeadline;
                }
                // The loop ends here; the dialog goes on only when dlgResponse is called with the
                // index of the pressed button.
                Dialog.show(text, dlgimg, headline, current.getBtCap(ap, location), dlgResponse, alignright);
                break;
            }
        }
    }

    protected virtual void closeDialog(string act = "none") {
        // Leaves any scene this dialog loaded before the caller learns the result.
        if (loadedINS != string.Empty) {
            MCP.mInst.currentControl.LeaveNow();
            loadedINS = string.Empty;
        }
        if (cb != null) {
            cb(act);
        }
    }


    /// <summary>
    /// The text is used as a format string, so any braces in it other than {0} make string.Format
    /// throw.
    /// </summary>
    protected virtual string addTip(string text, TownView tv) {
        string s = tv.getTownTip();
        text = string.Format(text, s);
        return text;
    }

    protected virtual bool doReaction(string reaction) {
        VoiceoverSoundControl.Stop();
        // Null is treated as empty so that the string tests below do not fail.
        if (string.IsNullOrEmpty(reaction)) {
            reaction = string.Empty;
        }
        bool closeIt = false;
        // "buy", "leave" and "255" always end the dialog and are handed to the caller as the
        // result.
        if (reaction == "buy" || reaction == "leave" || reaction == "255") {
            closeIt = true;
        }
        // "partner:entry" switches to another partner first; for example, "smith:3" moves to
        // partner smith and looks up entry 3 there.
        if (reaction.Contains(":")) {
            string[] sa = reaction.Split(new string[] { ":" }, System.StringSplitOptions.None);
            if (!dialog.ContainsKey(sa[0])) {
                Debug.LogWarning("Trying to switch to Dialogpartner " + sa[0] + ", but it is unknown");
                closeIt = true;
            } else {
                dlg = dialog[sa[0]];
                reaction = sa[1];
            }
        }

        // Any other target must exist in the current partner's entries, or the dialog closes with
        // that target as its result.
        if (!closeIt && reaction != "tobecontinued") {
            if (!dlg.data.ContainsKey(reaction)) {
                Debug.Log("unknown reaction " + reaction + " for partner " + dlg.name);
                closeIt = true;
            }
        }

        if (!closeIt) {
            // "tobecontinued" changes only the id and keeps current, and execute then stops on
            // that id.
            if (reaction != "tobecontinued") {
                current = dlg.data[reaction];
            }
            currentid = reaction;
        }
        // True tells the caller to close with the reaction; false means current now points at the
        // next entry to run.
        return closeIt;

    }

    protected virtual void dlgResponse(int which) {
        // Converts the index of the displayed button back to the response index, since getBtCap
        // may have hidden some responses.
        if (current.buttonGotoMap.ContainsKey(which)) {
            which = current.buttonGotoMap[which];
        }

        if (current.response.Count > which) {
            Debug.Log("Dialog " + dlg.name + "[" + currentid + "] dlgResponse " + which + " = " + current.response[which].reaction);
        } else {
            Debug.Log("Dialog " + dlg.name + "[" + currentid + "] dlgResponse " + which);
        }

        // The after hook gets the response index after this conversion.
        if (current.hasafter) {
            location.enginecall("after", which);
        }

        if (current.response.Count > which) {
            DialogEntry.Response r = current.response[which];
            // A response with empty text stands for a random choice among all of this entry's
            // responses.
            if (r.text == string.Empty) {
                int rnd = Random.Range(0, current.response.Count);
                r = current.response[rnd];
            }
            string reaction = r.reaction;
            // Goes on with the next entry or closes, depending on doReaction.
            if (!doReaction(reaction)) {
                execute();
            } else {
                closeDialog(reaction);
            }

        } else {
            // An index with no matching response closes the dialog with an error result that
            // reports both numbers.
            closeDialog("ERR: count " + current.response.Count + " < which " + which);
        }
    }

    public delegate void ResultCallback(string act);

}
