/*
 * Describes quests read from XML and keeps them, together with flattened trigger lists, in static
 * collections shared across the game. Each QuestDefinition parses its house triggers, tip triggers
 * and steps, tagging every trigger with the owning quest id so it can be matched against that
 * quest's saved QuestState. initGlobalTriggers rebuilds the two global trigger lists from quest,
 * cleanupTriggers prunes entries made obsolete by quest progress, and getHouseTriggers and
 * getTipTriggers filter them for a location. The static collections must exist before use, and the
 * trigger lists reflect quest only after initGlobalTriggers has run.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

namespace PRIVIVAN.Model
{
    /// <summary>
    /// Saved progress of one quest, written as XML attributes. A step of 0 means the quest has not
    /// started.
    /// </summary>
    [Serializable]
    public class QuestState
    {
        [System.Xml.Serialization.XmlAttributeAttribute("step")]
        public int step;
        [System.Xml.Serialization.XmlAttributeAttribute("adata")]
        public string addData;//Additional Data, for example a Role to be spoken to for a multicast Event

        public QuestState()
        {
            step = 0;
            addData = "";
        }
        public QuestState(int s)
        {
            step = s;
            addData = "";
        }
        public bool started { get { return step > 0; } }
    }

    public class QuestDefinition
    {
        /// <summary>
        /// Quests keyed by id. trigger and alltiptriggers are flat lists derived from these quests
        /// by initGlobalTriggers.
        /// </summary>
        public static Dictionary<string, QuestDefinition> quest;
        public static List<HouseTrigger> trigger;
        public static List<TipTrigger> alltiptriggers;
        /// <summary>
        /// Clears and refills both global lists from every loaded quest, so calling it again
        /// discards any earlier pruning by cleanupTriggers.
        /// </summary>
        public static void initGlobalTriggers()
        {
            trigger.Clear();
            alltiptriggers.Clear();
            foreach (QuestDefinition q in quest.Values)
            {

                foreach (HouseTrigger h in q.housetrigger)
                {
                    trigger.Add(h);
                }
                foreach (TipTrigger tt in q.tiptrigger)
                {
                    alltiptriggers.Add(tt);
                }
            }

        }

        /// <summary>
        /// Prunes the global lists against saved quest states. A house trigger is dropped once its
        /// quest's saved step exceeds the trigger's step, unless that quest sets
        /// preventCleanupTriggers; for example, a trigger at step 2 goes when the saved step is 3.
        /// A tip trigger is dropped as soon as its quest has any saved state, whatever the step.
        /// </summary>
        public static void cleanupTriggers(SerializableStringDictionary<QuestState> queststate)
        {
            int i = 0;
            while (i < trigger.Count)
            {
                if (queststate.ContainsKey(trigger[i].triggers))
                {
                    if (queststate[trigger[i].triggers].step > trigger[i].atstep)
                    {
                        if (!quest[trigger[i].triggers].preventCleanupTriggers)
                        {
                            trigger.RemoveAt(i);
                            // continue skips i++ because RemoveAt shifted the next trigger into
                            // slot i.
                            continue;   
                        }
                    }
                }
                i++;
            }
            i = 0;
            while (i < alltiptriggers.Count)
            {
                if (queststate.ContainsKey(alltiptriggers[i].triggers))
                {
                    alltiptriggers.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }
        }

        /// <summary>
        /// Returns the house triggers that fire now for a building, matched by town (name),
        /// building type (house) and houseid, where "any" in a trigger matches everything. The
        /// quest's current step must equal the trigger's atstep. immediate selects one of two
        /// disjoint groups: atchance above 100 is returned only in immediate checks, without a
        /// roll, and atchance of 100 or less only in non-immediate checks. Every decision is
        /// appended to m and logged once at the end.
        /// </summary>
        public static HouseTrigger[] getHouseTriggers(string house, string name, string houseid = "", bool immediate = false)
        {
            List<HouseTrigger> l = new List<HouseTrigger>();
            string m = "Checking Housetriggers for " + house + "/" + name + "/" + houseid + "\n";
            foreach (QuestDefinition.HouseTrigger t in trigger)
            {
                string orig;
                if ((t.town == "any") || (t.town == name))
                {
                    if ((t.type == "any") || (t.type == house))
                    {
                        if ((t.houseid == "any") || (t.houseid == houseid))
                        {
                            orig = m;
                            m += "getHouseTrigger: Checking trigger " + t.triggers + " " + t.atstep + " " + t.atchance + " " + t.script;
                            QuestState cqs = MCPIF.cp.getQuestState(t.triggers);
                            if (t.atstep == cqs.step)
                            {
                                m += "\ncorrect step, checking chance";
                                //corresponding step
                                if (immediate && (t.atchance > 100))//Immediate check for Triggers that can never fail because of Chancecheck
                                {
                                    m += "\nAtChance > 100 and Immediate only, found one";
                                    l.Add(t);
                                }
                                else
                                    if (!immediate && (t.atchance <= 100))
                                {
                                    // Chances below 100 roll 0 to 99, so atchance 30 passes on
                                    // rolls 0 through 29, which is 30 percent of the time.
                                    // atchance of exactly 100 skips the roll.
                                    int r = ((t.atchance < 100)) ? UnityEngine.Random.Range(0, 100) : 0;
                                    if ((t.atchance == 100) || (r < t.atchance))
                                    {
                                        m += "\nChance met or atchance == 100, found one";
                                        l.Add(t);
                                    }
                                    else
                                    {
                                        m += "\nChanceroll missed with " + r;
                                    }
                                }
                                else if (immediate)
                                {
                                    m += "\nOnly looking for immediate events";
                                }
                                else if (t.atchance > 100)
                                {
                                    m += "\nNot including atchance > 100 in nonimmediate Checks";
                                }
                            }
                            else
                            {
                                m += "\nnot at the right step";
                            }

                            m += "\n";
                            // Skips the no-match note below for triggers whose filters matched,
                            // even if the step or chance then failed.
                            continue;
                        }
                    }
                }
                m += "No match for Quest " + t.triggers + " with props " + t.town + "/" + t.type + "/" + t.houseid + "\n";
            }
            Debug.Log(m);
            // Orders results so triggers with "any" come first, comparing houseid, then type, then
            // town; generic triggers precede more specific ones. List.Sort is not stable, so
            // triggers the comparer treats as equal can come out in any order.
            l.Sort(delegate(HouseTrigger ht1, HouseTrigger ht2)
            {
                if (ht1.houseid == "any" && ht1.houseid != ht2.houseid) return -1;
                if (ht2.houseid == "any" && ht1.houseid != ht2.houseid) return 1;
                if (ht1.type == "any" && ht1.type != ht2.type) return -1;
                if (ht2.type == "any" && ht1.type != ht2.type) return 1;
                if (ht1.town == "any" && ht1.town != ht2.town) return -1;
                if (ht2.town == "any" && ht1.town != ht2.town) return 1;
                return 0;
            });
            return l.ToArray();
        }

        /// <summary>
        /// Collects triggers for several building types by calling the main overload with houseid
        /// "" and immediate false. Only triggers whose houseid is "any" or empty can match, and
        /// only those with atchance of 100 or less. Results follow the order of house and are not
        /// re-sorted across types.
        /// </summary>
        public static QuestDefinition.HouseTrigger[] getHouseTriggers(string[] house, string name)
        {
            List<HouseTrigger> l = new List<HouseTrigger>();
            foreach (string s in house)
            {
                l.AddRange(getHouseTriggers(s, name));
            }
            return l.ToArray();
        }

        /// <summary>
        /// Returns every tip trigger for the given town or for "any"; no quest step or chance is
        /// checked here.
        /// </summary>
        public static TipTrigger[] getTipTriggers(string name)
        {
            List<TipTrigger> l = new List<TipTrigger>();
            foreach (TipTrigger t in alltiptriggers)
            {

                if ((t.town == "any") || (t.town == name))
                {
                    l.Add(t);
                }
                else
                {
                    Debug.Log("NOT adding tiptrigger " + t.town + "_" + t.id + " to search for " + name);
                }
            }
            return l.ToArray();
        }

        public string id;
        public string category;
        public string caption;
        public bool canAskTavern;
        public bool canMeetTavern;
        public bool isFemale;
        public bool preventCleanupTriggers;

        public List<HouseTrigger> housetrigger;
        public List<TipTrigger> tiptrigger;
        public List<QuestStep> steps;
        /// <summary>
        /// 0 means not started, and a value n means steps[n - 1] is the current step.
        /// </summary>
        public int cstep;

        /// <summary>
        /// Reads settings from child elements; for the flags, 1 means true and any other value
        /// false.
        /// </summary>
        public QuestDefinition(XmlNode x)
        {
            cstep = 0;
            id = XmlTools.tryGetChild(x, "id", "", true);
            category = XmlTools.tryGetChild(x, "category", "", true);
            caption = XmlTools.tryGetChild(x, "caption", "", true);
            canAskTavern = XmlTools.tryGetChildInt(x, "canAskTavern", 0, true) == 1;
            canMeetTavern = XmlTools.tryGetChildInt(x, "canMeetTavern", 0, true) == 1;
            isFemale = XmlTools.tryGetChildInt(x, "isFemale", 0, true) == 1;
            preventCleanupTriggers = XmlTools.tryGetChildInt(x, "preventCleanupTriggers", 0, true) == 1;

            housetrigger = new List<HouseTrigger>();
            tiptrigger = new List<TipTrigger>();
            steps = new List<QuestStep>();
            XmlNodeList l = x.SelectNodes("housetrigger");
            foreach (XmlNode n in l)
            {
                HouseTrigger h = new HouseTrigger(n);
                // HouseTrigger is a struct, so the quest id is set on the local copy before Add
                // copies it into the list.
                h.triggers = id;
                housetrigger.Add(h);
            }
            l = x.SelectNodes("tiptrigger");
            foreach (XmlNode n in l)
            {
                TipTrigger h = new TipTrigger(n);
                h.triggers = id;
                tiptrigger.Add(h);
            }
            l = x.SelectNodes("steps/step");
            foreach (XmlNode n in l)
            {
                QuestStep st = new QuestStep(n);
                steps.Add(st);
            }
        }

        /// <summary>
        /// Parsed from attributes with defaults: type, town and houseid "any", step 0, chance 100.
        /// The element text is the script, and triggers holds the owning quest id.
        /// </summary>
        public struct HouseTrigger
        {
            public string type;
            public string town;
            public string houseid;
            public string script;
            public int atstep;
            public int atchance;
            public string triggers;
            public HouseTrigger(XmlNode x)
            {
                type = XmlTools.tryGetAttribute(x.Attributes["type"], "any");
                town = XmlTools.tryGetAttribute(x.Attributes["town"], "any");
                houseid = XmlTools.tryGetAttribute(x.Attributes["houseid"], "any");
                atstep = XmlTools.tryGetAttributeInt(x.Attributes["step"], 0, true);
                atchance = XmlTools.tryGetAttributeInt(x.Attributes["chance"], 100, true);
                script = x.InnerText;
                triggers = "";
            }
        }
        public struct TipTrigger
        {
            public string town;
            public int id;
            public string textid;
            public string triggers;
            public TipTrigger(XmlNode x)
            {
                town = XmlTools.tryGetAttribute(x.Attributes["town"], "any");
                textid = x.InnerText;
                // Non-numeric text gives id -1, while textid keeps the raw text.
                if (!int.TryParse(textid, out id)) id = -1;
                triggers = "";
            }

        }
        public struct QuestStep
        {
            public string town;
            public string bld;
            public string script;
            public bool endstate;
            public QuestStep(XmlNode x)
            {
                town = XmlTools.tryGetAttribute(x.Attributes["town"], "");
                bld = XmlTools.tryGetAttribute(x.Attributes["bld"], "");
                script = x.InnerText;
                // Only the exact value "1" marks a step as ending the quest.
                endstate = (XmlTools.tryGetAttribute(x.Attributes["endstate"], "0") == "1");
            }
        }

        public bool started { get { return cstep > 0; } }
        /// <summary>
        /// Complete once started and either at or beyond the last step, or on a step flagged
        /// endstate. With 3 steps, cstep 3 counts as complete, and cstep 2 does too if
        /// steps[1].endstate is set.
        /// </summary>
        public bool completed { get { return (started) && ((cstep >= steps.Count) || (steps[cstep - 1].endstate)); } }

        /// <summary>
        /// Valid only while cstep is between 1 and steps.Count.
        /// </summary>
        public QuestStep currentstep { get { return steps[cstep - 1]; } }
    }
}
