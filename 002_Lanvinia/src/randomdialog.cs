/*
 * Runs branching dialogs from static data grouped by area and entry id, where each entry has
 * several text variants and numbered groups of alternative responses. start always begins at entry
 * "1". execute picks one text and one response per group at random, injects a tip for bonusbuy
 * entries, plays voiceover and shows the dialog. The answer's goto target either names another
 * entry of the same area, where the dialog continues, or is passed to the callback. RandomEntry
 * builds these entries and their responses from XML nodes.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml;
using PRIVIVAN.Model;

public class RandomDialog {
    /// <summary>
    /// Must be filled before any RandomDialog is built, because the constructor looks the area up
    /// directly.
    /// </summary>
    public static Dictionary<string, Dictionary<string, RandomEntry>> data;

    public Dictionary<string, RandomEntry> dlg;
    public Party ap;
    public RandomEntry current;
    public RandomEntry.Response[] respset;
    public ResultCallback cb;

    TownView tv;
    string dlgname;
    string tipsprefix;
    string currentid;
    int mintid, maxtid;
    string dlgarea;

    public delegate void ResultCallback(string act);

    public RandomDialog(string area, Party cp, ResultCallback callback) {
        dlgarea = area;
        dlg = data[area];
        ap = cp;
        cb = callback;
    }

    public void start(string dname, string tipsarea = "") {
        current = dlg["1"];
        currentid = "1";
        dlgname = dname;
        tipsprefix = tipsarea;
        execute();
    }
    /// <summary>
    /// This overload also sets the town used as the tip source for bonusbuy entries.
    /// </summary>
    public void start(string dname, TownView clocation) {
        current = dlg["1"];
        currentid = "1";
        dlgname = dname;
        tipsprefix = "town";
        tv = clocation;
        execute();
    }

    public void execute() {
        string text = current.randomtext();
        respset = current.randomResponses();
        string[] buttons = current.makeButtons(respset);

        Debug.Log("RDlg: " + dlgarea + "." + currentid);

        // {0} of the text gets a yellow-marked tip: the town's tip in town mode, a general tip by
        // prefix otherwise, or an empty string when there is no prefix.
        if (current.selector == "bonusbuy") { //inject tips when needed
            string tip = string.Empty;
            if (tipsprefix == "town")
                tip = "[FFFF00]"+tv.getTownTip()+"[-]";
            else
            if (tipsprefix != string.Empty)
                tip = "[FFFF00]"+ap.getGeneralTip(tipsprefix)+"[-]";

            text = string.Format(text, tip);
        }

        // The voiceover key is the chosen text key without its randlg_ and request_ parts;
        // randomtext must run first so that randomtextid points at that key.
        string rsfx = current.text[current.randomtextid].Replace("randlg_",string.Empty).Replace("request_",string.Empty);
        VoiceoverSoundControl.i.HandleVoiceover(rsfx, true, true);

        Dialog.show(text, string.Empty, dlgname, buttons, new Dialog.dlgResult(dlgResponse));
    }

    protected virtual void dlgResponse(int which) {
        VoiceoverSoundControl.Stop();

        string action = string.Empty;
        // When the entry has no responses, its selector supplies the next step.
        if (respset.Length > 0) {
            RandomEntry.Response resp = respset[which];
            action = resp.reaction;
        } else {
            action = current.selector;
        }

        // A reaction that names an entry in this area continues the dialog; anything else is
        // handed to the callback.
        if (dlg.ContainsKey(action)) {
            current = dlg[action];
            currentid = action;
            execute();
        } else {
            cb(action);
        }
    }

    /* RandomEntry */
    public class RandomEntry {
        public string id { get; private set; }
        public string area { get; private set; }
        public string selector { get; private set; }
        public string partner { get; private set; }
        public Dictionary<int, List<Response>> response;
        public List<string> text;

        /// <summary>
        /// Reads text1, text2 and so on up to the first missing or empty one, so the numbering must
        /// have no gaps; a type other than request throws FormatException.
        /// </summary>
        public RandomEntry(XmlNode e) {
            id = XmlTools.tryGetChild(e, "id", string.Empty);
            area = XmlTools.tryGetChild(e, "area", string.Empty);
            string type = XmlTools.tryGetChild(e, "type", string.Empty);

            if (type != "request")
                throw new System.FormatException(string.Format("RandomEntry: type of Randomentry should be \"request\", but is \"{0}\"", type));

            selector = XmlTools.tryGetChild(e, "selector", string.Empty);
            text = new List<string>();
            response = new Dictionary<int, List<Response>>();

            int tn = 1;
            while (true) {
                string res = XmlTools.tryGetChild(e, "text" + tn.ToString(), string.Empty);
                if (res == string.Empty) break;
                text.Add(res);
                tn++;
            }
        }
        /// <summary>
        /// Adds a response node's options to the group given by its selector, which is 0 when
        /// absent; each textN is paired with gotoN. The node must be of type response and carry
        /// this entry's id, or a FormatException is thrown.
        /// </summary>
        public void addResponse(XmlNode e) {
            string type = XmlTools.tryGetChild(e, "type", string.Empty);
            if (type != "response")
                throw new System.FormatException(string.Format("RandomEntry: type of Randomentry should be \"response\", but is \"{0}\" in: {1}", type, e.OuterXml));

            string mid = XmlTools.tryGetChild(e, "id", string.Empty);
            if (mid != id)
                throw new System.FormatException(string.Format("RandomEntry: id should be \"{0}\", but is \"{1}\" in: {2}", id, mid, e.OuterXml));

            int msid = XmlTools.tryGetChildInt(e, "selector", 0);
            if (!response.ContainsKey(msid))
                response.Add(msid, new List<Response>());

            int tn = 1;
            while (true) {
                string res = XmlTools.tryGetChild(e, "text" + tn.ToString(), string.Empty);
                if (res == string.Empty) break;
                string reaction = XmlTools.tryGetChild(e, "goto" + tn.ToString(), string.Empty);

                response[msid].Add(new Response(res, reaction));
                tn++;
            }
        }

        public int randomtextid;
        public string randomtext() {
            randomtextid = UnityEngine.Random.Range(0, text.Count);
            return LanveLio.Loca(text[randomtextid]);
        }
        public Response[] randomResponses() {
            List<Response> result = new List<Response>();
            // Takes one random option from groups 1, 2 and so on, stopping at the first missing
            // number, so group 0 and any group after a gap are never used.
            for(int i = 1; response.ContainsKey(i);i++) {
                result.Add(response[i][UnityEngine.Random.Range(0, response[i].Count)]);
            }
            return result.ToArray();
        }

        public string[] makeButtons(Response[] list) {

            int validbtnlength = 1;
            string[] btns = null;
            if (list.Length > 0) {
                btns = new string[list.Length];
                validbtnlength = 0;
                for (int i = 0; i < list.Length; i++) {
                    btns[i] = LanveLio.Loca(list[i].text);
                    if (btns[i] == string.Empty) validbtnlength++;
                }
            }
            // When there are no responses, or any option localizes to empty, a single continue
            // button is shown instead.
            return validbtnlength >= 1 ? new string[] { LanveLio.Loca("text_continue") } : btns;
        }

        /* RandomEntry:Response */
        public struct Response {
            public Response(string t, string g) {
                text = t;
                reaction = g;
            }
            public string text { get; private set; }
            public string reaction { get; private set; }
        }
    }

}
