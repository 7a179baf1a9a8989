/*
 * Runs the tavern conversation as a state machine over the entries of the "tavern_1" dialog, where
 * each entry's action string picks a handler in execute. A handler either returns a response
 * index, which execute follows through doReaction without showing anything, or returns -1, which
 * makes execute fill the entry's text and show it with buttons, then stop until the player
 * answers. Shared fields tie the steps together: fillstate and nextcost carry the tavern's fill
 * and the price of the next round between entries, curchar walks the party for the drinking
 * checks, and cquest holds a quest picked by the informer checks for later text and encounter
 * steps.
 */
using UnityEngine;
using PRIVIVAN.Model;

/* =================================================== TAVERN ============================*/
public class TavernDialog : GeneralDialog {
    /// <summary>
    /// Price multiplier for rounds, meals and cash checks; initializeDialog resets it to 1 on each
    /// start.
    /// </summary>
    public int priceclass;
    int curchar;
    /// <summary>
    /// How full the tavern is, as rolled by updateFillstate; -1 means not rolled yet, and
    /// initializeDialog does not reset it, so it carries over when this instance is started again.
    /// </summary>
    public int fillstate = -1;
    /// <summary>
    /// Makes the failed-carousing statistic count at most once per start.
    /// </summary>
    bool failedcarouse;
    /// <summary>
    /// Price of the pending round or bill: calcRound and incDrunkMod set it, and incDrunkMod and
    /// payBill charge it.
    /// </summary>
    int nextcost;
    /// <summary>
    /// The fill before the last roll; -1 until a fill is rolled here, which byFillDelta treats
    /// like the lowest level.
    /// </summary>
    private int prevFillstate = -1;
    private string currenttext = string.Empty;

    /// <summary>
    /// Quest picked by checkInformer or checkInformerMeet; null when there is none, and cleared
    /// again once replaceInformerRequest has advanced the quest.
    /// </summary>
    QuestDefinition cquest;

    public bool lockout { get; private set; }

    public TavernDialog(PartyPart activeParty, ResultCallback callback, LocationView loc)
        : base("tavern_1", activeParty, callback, loc) {
    }

    public void initializeDialog(string entry) {
        // Starts at -1 so the first nextChar step moves to the first party member; checkDrunk and
        // setDrunk need such a step before them.
        curchar = -1;
        failedcarouse = false;
        nextcost = 0;

        priceclass = 1;

        current = dlg.data[entry];
    }

    public override void start(string entry = "1") {
        initializeDialog(entry);
        execute();
    }

    private void updateFillstate() {
        prevFillstate = fillstate;
        fillstate = PRIVIVAN.Dice.roll(3);
    }

    int byFillState() {
        if (fillstate == -1) updateFillstate(); //no fillstate means no update, so for the first start ever we'll ask for the fillstate
        return fillstate - 1;
    }

    int checkRandom() {
        // Unity's integer Range excludes its upper bound, so every index of current.response can
        // be drawn and none lies past the end.
        return UnityEngine.Random.Range(0, current.response.Count);
    }

    int checkLockout() {
        // Response 0 when locked out, 1 otherwise.
        return lockout ? 0 : 1;
    }

    /// <summary>
    /// Returns 0 and sets cquest to the first active quest of the current town whose step is not
    /// tied to a building and that can be asked about in the tavern; returns 1 in every other case,
    /// with cquest left null.
    /// </summary>
    int checkInformer() {
        cquest = null;
        if (MCP.mInst.currentLocation is TownView) {
            QuestDefinition[] qlist = MCP.cp.getActiveQuestsByTown(MCP.mInst.currentLocation.intname);
            if (qlist.Length == 0) return 1;

            foreach (QuestDefinition q in qlist) {
                if (q.currentstep.bld != string.Empty) continue; //location-specific quest
                if (!q.canAskTavern) continue; //not in quest region/town
                cquest = q;
                return 0;
            }

            return 1; //no general quest found
        }

        return 1; //none in non-town location

    }

    /// <summary>
    /// Same search as checkInformer, except that the quest must allow a meeting in the tavern
    /// (canMeetTavern).
    /// </summary>
    int checkInformerMeet() {
        cquest = null;
        if (MCP.mInst.currentLocation is TownView) {
            QuestDefinition[] qlist = MCP.cp.getActiveQuestsByTown(MCP.mInst.currentLocation.intname);
            if (qlist.Length == 0) return 1;

            foreach (QuestDefinition q in qlist) {
                if (q.currentstep.bld != string.Empty) continue; //location-specific quest
                if (!q.canMeetTavern) continue; //not in quest region/town
                cquest = q;
                return 0;
            }

            return 1; //no general quest found
        }

        return 1; //none in non-town location

    }

    /// <summary>
    /// Fills {0} with the localized hint for cquest, whose key is the caption with its melretra_ or
    /// qs_ prefix swapped for hint_q_ (qs_x gives hint_q_x). It then moves that quest one step on
    /// and clears cquest; -1 lets the text be shown.
    /// </summary>
    int replaceInformerRequest() {
        if (cquest != null) {
            if (currenttext.Contains("{0}")) {
                string forms = cquest.caption.Replace("melretra_", "hint_q_");
                forms = forms.Replace("qs_", "hint_q_");
                currenttext = string.Format(currenttext, LanveLio.Loca(forms));
            }

            QuestState qs = MCP.cp.getQuestState(cquest.id);
            MCP.cp.setQuestState(cquest.id, qs.step + 1);
            cquest = null;
        }
        return -1;
    }

    /// <summary>
    /// Drinking check for the party member at curchar: only a member who can act, has a
    /// modifier_zechen effect and is not drunk yet is tested. Returns 1 when the summed zechen
    /// effect falls below a threshold derived from the skill and the skill check then fails;
    /// otherwise returns 0.
    /// </summary>
    int checkDrunk() {
        PlayerCharacter pc = ap.character[curchar];
        if (pc.canAct && pc.hasDurableEffect("modifier_zechen") && !pc.hasDurableEffect("betrunken")) {
            int skillval = pc.skillval("zechen");
            // Example: skill 7 gives -(7/3 + 1) = -3, so an effect of -4 or lower forces the
            // check, while -3 is shrugged off and only logged.
            int treshold = -(skillval / 3 + 1);
            int eff = pc.getEffect("zechen");
            if (pc.getEffect("zechen") < treshold) {
                if (!pc.checkSkill("zechen",1).isSuccess) {
                    if (!failedcarouse) {
                        failedcarouse = true;
                        MCP.mInst.StatsController.IncrementFailCarouse();
                    }
                    return 1;
                }
            } else {
                MCP.LogDiceroll("Skillval of " + skillval + " nullifies Zechen-Effect of " + eff);
            }
        }
        return 0;
    }

    int setDrunk() {
        PlayerCharacter pc = ap.character[curchar];
        // Fills {0} with the character's short name and {1} with a gendered third-person word
        // before marking the character drunk.
        currenttext = string.Format(currenttext, pc.shortname, LanveLio.Loca(pc.geschlecht == Gender.m ? "text_3rdperson_male" : "text_3rdperson_female"));
        pc.addDurableEffect("betrunken", true);
        DDCharacters.updateCharacterView(false);
        return -1;
    }

    /// <summary>
    /// Starts the companion's own npc_ dialog when TavernController reports one; that dialog's
    /// callback re-enters execute, which is why the caller stops its loop when this returns true.
    /// </summary>
    bool checkForCompanionDialog() {
        string comp = TavernController.checkForCompanion();
        if (comp == string.Empty) return false;

        GeneralDialog dlg = new GeneralDialog(string.Format("npc_{0}", comp), MCP.cp.ap, delegate(string act) {
            execute();
        }, MCP.mInst.currentLocation);
        dlg.start();

        if (MCP.mInst.currentControl is TavernController)
            (MCP.mInst.currentControl as TavernController).hadCompDlg = true;
        return true;
    }

    /// <summary>
    /// Set on the first pass over a newfill entry so that, when execute resumes after an
    /// intermezzo, the same entry is processed without checking again.
    /// </summary>
    bool checkedintermezzo = false;
    public void continueTavernDialog() {
        // Unsubscribes first, so one closed script message resumes the tavern only once.
        location.scriptMessageDisplayClosed -= continueTavernDialog;
        execute();
    }

    /// <summary>
    /// Interruption before a new fill: a companion dialog, or else the first tavern house trigger
    /// for this building, whose script runs and whose quest moves past the trigger step. True means
    /// execute must stop and wait to be resumed.
    /// </summary>
    bool checkIntermezzo() {

        if (checkForCompanionDialog()) return true;

        QuestDefinition.HouseTrigger[] trigger= QuestDefinition.getHouseTriggers("tavern",location.intname,MCP.mInst.currentControl.bdut1);
        if (trigger.Length > 0) {
            location.engine.Execute(trigger[0].script);
            MCP.cp.setQuestState(trigger[0].triggers, trigger[0].atstep + 1);
            location.scriptMessageDisplayClosed += continueTavernDialog;
            return true;
        }

        return false;
    }

    int nextChar() {
        curchar++;

        // 0 while curchar points at a party member, 1 once every member has been handled.
        if (curchar < ap.character.Count) return 0;
        return 1;
    }

    /// <summary>
    /// Finishes a round: each acting member gets another modifier_zechen effect and the party pays
    /// the price set earlier. nextcost then becomes members × priceclass for the following round,
    /// so 4 members at priceclass 1 gives 4. Thirst drops by 15 and a quarter hour passes.
    /// </summary>
    int incDrunkMod() {
        foreach (PlayerCharacter c in ap.character) {
            if (c.canAct)
                c.addDurableEffect("modifier_zechen", false);
        }
        ap.changeWealth(-nextcost);
        nextcost = ap.character.Count * priceclass;
        ap.modifyThirst(-15);
        DDCharacters.updateCharacterView(false);
        TimeController.advanceTime(0.25f * DSATime.oneHour, null);
        return -1;
    }

    /// <summary>
    /// Rolls a new fill and maps the change to a response: from level 1 or unset, 0 only if it is
    /// still 1; from 2, the new level minus 1; from 3, 0 if it dropped.
    /// </summary>
    int byFillDelta() {
        // Half an hour passes before the tavern's fill is rolled again.
        TimeController.advanceTime(0.5f * DSATime.oneHour, null);
        updateFillstate();
        if (prevFillstate <= 1)
            return (fillstate == 1) ? 0 : 1;
        else
        if (prevFillstate == 2)
            return fillstate - 1;
        else
            return (fillstate < 3) ? 0 : 1;
    }

    int payBill() {
        // Charges the round set last (nextcost), as incDrunkMod does.
        ap.changeWealth(-nextcost);
        ap.fillUsesType("water");
        return -1;
    }

    /// <summary>
    /// Prices a round as priceclass times the fill-level factor from GlobalSettings.tavern, with
    /// fill 1 or an unrolled fill using the level-1 factor, and then rounds up to a multiple of 10.
    /// Returns 1 when the party cannot afford it and 0 when it can.
    /// </summary>
    int calcRound() {
        nextcost = priceclass;
        var tav = GlobalSettings.tavern;
        string s = string.Format("Fillstate {0} / priceclass {1}\n",fillstate,priceclass);
        switch (fillstate) {
            case 2:
                nextcost *= tav.roundfill2;
                s += string.Format("roundfill {0} = totalcost {1}",tav.roundfill2,nextcost);
                break;
            case 3:
                nextcost *= tav.roundfill3;
                s += string.Format("roundfill {0} = totalcost {1}",tav.roundfill3,nextcost);
                break;
            case 1:
            default:
                nextcost *= tav.roundfill1;
                s += string.Format("roundfill {0} = totalcost {1}",tav.roundfill1,nextcost);
                break;
        }
        Debug.Log("Calcround "+s);

        // Example: a raw cost of 25 gives (25 + 9) / 10 * 10 = 30, while 30 stays 30.
        nextcost = (nextcost + 9) / 10 * 10; //round up to nearest 10 s

        return (nextcost > MCP.cp.ap.totalWealth) ? 1 : 0;
    }

    /// <summary>
    /// Replaces [tip] with the town's localized tip in yellow markup. Outside towns, or when the
    /// town tip is empty, it uses a random tavern thought instead, and thoughts that contain [tip]
    /// are rerolled, so the replacement adds no tag of its own.
    /// </summary>
    int replaceInfo() {
        var tav = GlobalSettings.tavern;
        string info = string.Empty;
        if (MCP.mInst.currentLocation is TownView) {
            TownView tv = MCP.mInst.currentLocation as TownView;
            string tip = LanveLio.Loca(tv.getTownTip());
            if (tip == string.Empty) {
                do {
                    // The +1 is needed because Unity's integer Range excludes its maximum; with
                    // it, randomThoughtEnd can be drawn.
                    info = LanveLio.Loca("dlgtavern_" + UnityEngine.Random.Range(tav.randomThoughtStart, tav.randomThoughtEnd + 1));
                } while (info.Contains("[tip]"));
            } else {
                info = "[FFFF00]" + tip + "[-]";
            }
        } else {
            do {
                info = LanveLio.Loca("dlgtavern_" + UnityEngine.Random.Range(tav.randomThoughtStart, tav.randomThoughtEnd + 1));
            } while (info.Contains("[tip]"));
        }

        currenttext = currenttext.Replace("[tip]", info);
        return -1;
    }

    bool randomIsFemale;
    string randomFirstName;
    string randomName;
    /// <summary>
    /// Picks the stranger for the encounter texts. When cquest allows a tavern meeting, its
    /// informer is used on a forced call or when roll(6) gives 1; otherwise the stranger is random
    /// and female when roll(6) is under 4. The names stay in the random* fields for later
    /// replaceRandomName steps.
    /// </summary>
    int generateRandomEncounter(bool forceInformer) {

        //generate encounter with informed quest as bait on a 1 in d6 chance if the quest is available
        bool forcedone = false;
        if (cquest != null && cquest.canMeetTavern) {
            if (forceInformer || PRIVIVAN.Dice.roll(6) == 1) { //replace possible informer 
                randomIsFemale = cquest.isFemale;
                randomName = LanveLio.Loca(cquest.caption);
                forcedone = true;
            }
        }

        if (!forcedone) { //generate random
            randomIsFemale = (PRIVIVAN.Dice.roll(6) < 4);
            randomName = RandomName.generateName(!randomIsFemale);
        }
        // The name must contain a space; the first name is everything before the first one.
        randomFirstName = randomName.Substring(0, randomName.IndexOf(" "));
        // Also formats the current text right away with the new names.
        replaceRandomName(false);

        return -1;
    }

    /// <summary>
    /// Clears nextcost and fills {0} with a random tavern thought, which itself gets the location's
    /// display name; any [tip] the thought brings is filled as well.
    /// </summary>
    int generateRandomThought() {
        nextcost = 0;
        var tav = GlobalSettings.tavern;
        int tn = UnityEngine.Random.Range(tav.randomThoughtStart, tav.randomThoughtEnd + 1);
        currenttext = string.Format(currenttext, LanveLio.Loca("dlgtavern_" + tn, MCP.mInst.currentLocation.displayname));
        if (currenttext.Contains("[tip]"))
            replaceInfo();
        return -1;
    }

    /// <summary>
    /// Fills five placeholders: {0} an unknown-person phrase, {1} the full name, {2} the first
    /// name, {3} and {4} gendered words. With forceinformer and a meetable cquest, it first makes
    /// that informer the stranger.
    /// </summary>
    int replaceRandomName(bool forceinformer=false) {
        if (forceinformer && (cquest != null && cquest.canMeetTavern)) {
            generateRandomEncounter(true);
        }

        string gender = randomIsFemale ? "female" : "male";

        currenttext = string.Format(currenttext,
            LanveLio.Loca("dlgtavern_unknown_" + (randomIsFemale ? "female" : "male")),
            randomName,
            randomFirstName,
            LanveLio.Loca("text_pp_"+gender),
            LanveLio.Loca("text_3rdperson_"+gender)
        );
        return -1;
    }

    int showBill() {
        // Fills {0} with nextcost as a localized price.
        currenttext = string.Format(currenttext, LanveLio.LocaPrice(nextcost, false, " "));
        return -1;
    }

    int eat() {
        // Meal quality is priceclass plus roll(6) minus 2: priceclass 1 and a roll of 5 give taste
        // 4. The result is clamped to 0..6 and picks a dlgtavern_taste_ text.
        int taste = priceclass + PRIVIVAN.Dice.roll(6) - 2;
        taste = Mathf.Clamp(taste, 0, 6);
        currenttext = string.Format(currenttext, LanveLio.Loca("dlgtavern_taste_" + taste));
        TimeController.advanceTime(DSATime.oneHour);
        ap.modifyHunger(-GlobalSettings.charset.maxHunger);
        return -1;
    }

    int checkCash() {
        // Example: with 3 members, priceclass 1 and nextcost 30, the party needs at least 33, and
        // anything less returns 1.
        if (MCP.cp.ap.totalWealth < nextcost + priceclass * MCP.cp.ap.character.Count)
            return 1;

        return 0;
    }

    int replaceLeaderName() {
        // Uses Replace rather than Format, so any other braces in the text stay untouched and only
        // {0} gets the first member's name.
        currenttext = currenttext.Replace("{0}", ap.character[0].shortname);
        return -1;
    }

    public override void execute() {

        // Each pass handles one entry. The loop goes on while handlers return a response and ends
        // when text is shown, the dialog closes, an exception is caught or an intermezzo takes
        // over.
        while (true) {
            if (current.action == "newfill" && !checkedintermezzo) {
                checkedintermezzo = true;
                if (checkIntermezzo())
                    break;
            }

            // Reset so the next newfill entry reached is checked again.
            checkedintermezzo = false;
            int response = -1;
            // Localized before the handler runs, because most handlers format or replace
            // placeholders in currenttext.
            currenttext = LanveLio.Loca(current.text);

            Debug.Log("Working TavernDlg id " + currentid + ": " + current.action);
            string outcome;
            try {

                switch (current.action) {
                    case "255":
                    case "random":    response = checkRandom(); break;
                    case "checklockout": response = checkLockout(); break;
                    case "checkinformer": response = checkInformer(); break;
                    case "checkinformermeet": response = checkInformerMeet(); break;
                    case "checkdrunk": response = checkDrunk(); break;
                    case "setdrunk": response = setDrunk(); break;
                    case "calcround": response = calcRound(); break;
                    case "nextchar":  response = nextChar(); break;
                    case "incdrunkmod": response = incDrunkMod(); break;
                    case "replaceleadername": response = replaceLeaderName(); break;
                    case "byfill": response = byFillState(); break;
                    case "eat": response = eat(); break;
                    case "newfill": response = byFillDelta();break;
                    case "paybill": response = payBill(); break;
                    case "showbill": response = showBill(); break;
                    case "checkcash": response = checkCash(); break;
                    case "replaceinformer": response = replaceInformerRequest(); break;
                    case "replaceRandomName": response = replaceRandomName();break;
                    case "replaceInformerName": response = replaceRandomName(true);break;
                    case "randomThought": response = generateRandomThought();break;
                    case "checkclose": response = 1;break;
                    case "randomEncounter": response = generateRandomEncounter(false);break;
                    case "informerEncounter": response = generateRandomEncounter(true);break;
                    case "128": Debug.LogWarning("Warning: unimplemented action " + current.action + " in entry " + current.id); break;
                    case "": //automatic first response (used for automatic steering after the text is finished)
                    case "0": break;
                    default: Debug.LogWarning("Warning: unknown command " + current.action); break;
                }

            } catch (RPGException e) {
                // An RPGException ends this run of the loop; its message is shown unless it is the
                // companion marker.
                if (e.Message != "companion")
                    Messagebox.show(e.Message,false);
                break;
            }

            // An entry with no content and exactly one response moves on by itself, overriding the
            // handler's -1.
            if (current.isEmpty && current.response.Count == 1)
                response = 0;

            if (response != -1) { //we have a custom reaction
                outcome = current.response[response].reaction;

                // When doReaction returns true, the dialog closes with that reaction; otherwise
                // the loop runs again.
                if (doReaction(outcome)) {
                    closeDialog(outcome);
                    return;
                }

                continue;
            } else { //we have no custom reaction, display the text
                MCP.HandleVoiceover("tavern_1_" + currentid, MCP.VoiceoverType.dialog);
                // Placeholders the handler left open are filled here: [tip] with info, and {0}
                // with the number of active members.
                if (currenttext.Contains("[tip]"))
                    replaceInfo();

                if (currenttext.Contains("{0}"))
                    currenttext = string.Format(currenttext, ap.activeCount);

                // responseinformer entries put the quest caption on their buttons, so an earlier
                // informer check must have set cquest.
                if (current.action == "responseinformer")
                    Dialog.show(currenttext, string.Empty, dlg.name, current.getBtCap(LanveLio.Loca(cquest.caption)), new Dialog.dlgResult(dlgResponse));
                else
                    Dialog.show(currenttext, string.Empty, dlg.name, current.getBtCap(ap), new Dialog.dlgResult(dlgResponse));
                break;
            }
        }
    }
}
