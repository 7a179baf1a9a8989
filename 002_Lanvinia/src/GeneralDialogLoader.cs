/*
 * Loads dialog partners and then the texts that belong to them, and defines the entry types that
 * GeneralDialog runs. Starting a load first runs the nested partner loader, which creates
 * GeneralDialog.dialog; each text node then becomes a DialogEntry attached to the partner named in
 * it. DialogEntry parses the request, its numbered responses and its script, notes which script
 * hooks the script defines, and builds button captions on demand. With the location overload,
 * getBtCap also records which response each shown button stands for.
 */
using System.Collections.Generic;
using System.Xml;
using PRIVIVAN.Model;
using UnityEngine;

public class GeneralDialogLoader : AbstractSettingsLoader {

    private GeneralDialogPartnerLoader DialogPartnerLoader {
        get;
        set;
    }

    public GeneralDialogLoader()
        : base() {
    }

    protected override string DataFile {
        get {
            return "de_dlgtext.xml";
        }
    }

    protected override string RootNode {
        get {
            return "dialog";
        }
    }

    /// <summary>
    /// Partners have to be loaded before any text, because text entries are attached to partners
    /// that already exist.
    /// </summary>
    protected override void OnInitializeLoading() {
        if (DialogPartnerLoader == null) {
            DialogPartnerLoader = new GeneralDialogPartnerLoader();
        }
        DialogPartnerLoader.Load();
    }

    protected override void OnLoadIncremental(ContentType contentType, XmlNode root, string fullFilePath) {
        XmlNodeList list = root.SelectNodes("text");
        foreach (XmlNode node in list) {
            DialogEntry entry = new DialogEntry(node);
            // Entries with no partner element go to the partner "general".
            if (GeneralDialog.dialog.ContainsKey(entry.partner)) {
                AddIncremental(GeneralDialog.dialog[entry.partner].data, entry.id, entry, contentType, fullFilePath);
            } else {
                // A text for an unknown partner is logged and skipped; loading goes on.
                MCP.LogError("Error assigning " + entry.partner + ", it is unknown: " + node.OuterXml);
            }
        }
    }

    protected override void OnFinalizeLoading() {
        int textCount = 0;
        foreach (DialogPartner data in GeneralDialog.dialog.Values) {
            textCount += data.data.Count;
        }
        Debug.Log("Read " + GeneralDialog.dialog.Count + " Dialog Partners and " + textCount + " Dialog Texts");
    }

    /// <summary>
    /// Loads partner nodes into a new GeneralDialog.dialog table, which replaces any earlier one.
    /// </summary>
    class GeneralDialogPartnerLoader : AbstractSettingsLoader {

        public GeneralDialogPartnerLoader()
            : base() {
        }

        protected override string DataFile {
            get {
                return "de_dlgpartner.xml";
            }
        }

        protected override string RootNode {
            get {
                return "dialogpartner";
            }
        }

        protected override void OnInitializeLoading() {
            GeneralDialog.dialog = new Dictionary<string, DialogPartner>();
        }

        protected override void OnLoadIncremental(ContentType contentType, XmlNode root, string fullFilePath) {
            XmlNodeList list = root.SelectNodes("partner");
            foreach (XmlNode node in list) {
                DialogPartner item = new DialogPartner(node);
                AddIncremental(GeneralDialog.dialog, item.id, item, contentType, fullFilePath);
            }
        }
    }
}

public class DialogEntry {

    public List<Response> response;

    /// <summary>
    /// Maps a displayed button index to a response index; rebuilt by every call of the location
    /// overload of getBtCap and read by GeneralDialog.dlgResponse.
    /// </summary>
    public Dictionary<int, int> buttonGotoMap = new Dictionary<int, int>(4);

    public DialogEntry(System.Xml.XmlNode e) {
        id = XmlTools.tryGetChild(e, "id", string.Empty, true);
        action = XmlTools.tryGetChild(e, "adddata", string.Empty, true);
        // Only the exact text "true" marks an empty entry.
        isEmpty = XmlTools.tryGetChild(e, "empty", "false", true) == "true";
        partner = XmlTools.tryGetChild(e, "partner", "general", true);
        text = XmlTools.tryGetChild(e, "request", string.Empty, true);
        response = new List<Response>();
        int i = 1;
        System.Xml.XmlNode x;
        // Reads response1, response2 and so on, stopping at the first missing number; for example,
        // with response1, response2 and response4, only two responses are read.
        do {
            x = e.SelectSingleNode("response" + i.ToString());
            if (x != null) {
                response.Add(new Response(x.InnerText, XmlTools.tryGetAttribute(x.Attributes["goto"], string.Empty)));
            }
            i++;
        } while (x != null);
        // Hook detection is a plain substring search and runs only for scripts longer than 3
        // characters; for example, the marker action "255" has 3 characters, so all four flags
        // stay false.
        if (action.Length > 3) {
            hasbefore = action.Contains("function before");
            hasafter = action.Contains("function after");
            hasresponse = action.Contains("function hasresponse");
            hasprocess = action.Contains("function processtext");
        } else {
            hasbefore = false;
            hasafter = false;
            hasresponse = false;
            hasprocess = false;
        }
    }

    public bool isEmpty {
        get;
        private set;
    }
    public string id {
        get;
        private set;
    }
    public string text {
        get;
        private set;
    }
    public string action {
        get;
        private set;
    }
    public string partner {
        get;
        private set;
    }
    public bool hasbefore {
        get;
        private set;
    }
    public bool hasafter {
        get;
        private set;
    }
    public bool hasresponse {
        get;
        private set;
    }
    public bool hasprocess {
        get;
        private set;
    }

    public string[] getBtCap(PartyPart p) {
        string[] result = new string[response.Count];
        int continuebuttons = 0;
        for (int i = 0; i < response.Count; i++) {
            result[i] = LanveLio.Loca(response[i].text);
            result[i] = string.Format(result[i], p.activeCount);
            // Puts the party's active count into {0}; an empty caption becomes the localized
            // continue caption.
            if (string.IsNullOrEmpty(result[i])) {
                result[i] = LanveLio.Loca("text_continue");
                continuebuttons++;
            }
        }
        // Two or more empty captions collapse into a single continue button.
        if (continuebuttons > 1) {
            return new string[] { LanveLio.Loca("text_continue") };
        }
        return result;
    }

    /// <summary>
    /// Same as the overload above, but {0} is filled with the given string.
    /// </summary>
    public string[] getBtCap(string repwith) {
        string[] result = new string[response.Count];
        int continuebuttons = 0;
        for (int i = 0; i < response.Count; i++) {
            result[i] = LanveLio.Loca(response[i].text);
            result[i] = string.Format(result[i], repwith);
            if (result[i] == string.Empty) {
                result[i] = LanveLio.Loca("text_continue");
                continuebuttons++;
            }
        }
        if (continuebuttons > 1) {
            return new string[] { LanveLio.Loca("text_continue") };
        }
        return result;
    }

    public string[] getBtCap(PartyPart p, LocationView lv) {
        List<string> result = new List<string>();
        int continuebuttons = 0;
        // Cleared first, so the map only holds the buttons from this call.
        buttonGotoMap.Clear();
        for (int i = 0; i < response.Count; i++) {
            // With a hasresponse hook, each response is shown only if the hook, called with the
            // 1-based response number, returns true.
            bool showit = !hasresponse || lv.enginereturn<bool>("hasresponse", i + 1);
            if (showit) {
                // The text is formatted with the number of party characters and is not passed
                // through localization here.
                string resp = string.Format(response[i].text, p.character.Count);
                string respout = resp;
                if (hasprocess) {
                    // processtext gets the 1-based response number and the caption; 0 is kept for
                    // the entry text.
                    respout = lv.enginereturn<string>("processtext", i + 1, respout);
                }
                // An empty caption turns into a continue button; a null result is replaced by the
                // formatted caption below.
                if (respout == string.Empty) {
                    respout = LanveLio.Loca("text_continue");
                    continuebuttons++;
                }
                // Records which response the button belongs to; for example, with three responses
                // and the second hidden, button 0 maps to 0 and button 1 maps to 2.
                buttonGotoMap.Add(result.Count, i);
                if (respout == null) {
                    respout = resp;
                }
                result.Add(respout);
            }
        }
        // With no visible response, or two or more continue buttons, a single continue button is
        // returned; its index 0 goes through whatever map was recorded.
        if (continuebuttons > 1 || result.Count == 0) {
            return new string[] { LanveLio.Loca("text_continue") };
        }
        return result.ToArray();
    }

    /// <summary>
    /// One answer option: its caption and the goto target that doReaction resolves.
    /// </summary>
    public struct Response {

        public Response(string t, string g) {
            text = t;
            reaction = g;
        }
        public string text {
            get;
            private set;
        }
        /// <summary>
        /// An entry id, a "partner:entry" target or a special word such as "leave".
        /// </summary>
        public string reaction {
            get;
            private set;
        }
    }
}

public class DialogPartner {

    public string headline;

    public Dictionary<string, DialogEntry> data;

    public DialogPartner(System.Xml.XmlNode e) {
        // Missing fields fall back to fixed markers: "-1" for the id and "-none-" for the name and
        // the image id.
        id = XmlTools.tryGetChild(e, "id", "-1", true);
        name = XmlTools.tryGetChild(e, "name", "-none-", true);
        // The headline starts as the raw name; GeneralDialog shows it unless overrideHeadline is
        // set.
        headline = name;
        // GeneralDialog.start treats the "-none-" marker as "no image".
        oldimgid = XmlTools.tryGetChild(e, "bildid", "-none-", true);
        data = new Dictionary<string, DialogEntry>();
    }

    public string id {
        get;
        private set;
    }
    public string name {
        get;
        private set;
    }
    public string oldimgid {
        get;
        private set;
    }
}
