using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

namespace PRIVIVAN.Model
{
    /// <summary>
    /// The whole player party and what it knows; the game saves it with XmlSerializer. It may be
    /// split into several parts, of which ap is the one the player moves. Members that mirror
    /// PartyPart's act on every part.
    /// </summary>
    [Serializable]
    public class Party : ISaveLoad
    {
        /// <summary>
        /// Written into savedVersion by doSave; doLoad does not read it, the game's loading (MCP,
        /// SaveLoadControl) mends older saves by it.
        /// </summary>
        public const int CURRENTVERSION = 137;

        public int savedVersion;
        public List<PartyPart> partypart;
        public int activeParty;
        public BattleState bs;
        public DSATime ctime;
        public DSATime lastTimedTrigger;
        public Journey journey;
        public Journey savedJourney;
        public WeatherForecast weather;
        /// <summary>
        /// The day before's weather, for get48hTemp.
        /// </summary>
        public WeatherForecast yesterdayWeather;
        public WeatherForecast.Area area;
        public DifficultySetting diff;
        public SerializableStringDictionary<QuestState> queststate;
        public SerializableStringDictionary<QBTipArea> tips;
        public SerializableStringDictionary<TownState> townstate;
        public SerializableStringDictionary<DungeonState> dungeonstate;
        public MapState mapstate;
        public SchickmapState schickmap;
        public SerializableStringDictionary<GeneralState> generalstate;
        /// <summary>
        /// The gods' grace, keyed by GodChoice name.
        /// </summary>
        public SerializableStringDictionary<GeneralState> godstate;
        public SerializableStringDictionary<CompanionState> companionstate;
        /// <summary>
        /// Name of the companion in the party, "" for none.
        /// </summary>
        public string cCompanion;
        /// <summary>
        /// The inside scene (and its building's ut1) the party is in, restored on load.
        /// </summary>
        public string ISactive;
        public string ISid;
        /// <summary>
        /// Character ids of the last camp's three watches, -1 for none.
        /// </summary>
        public int[] guardlist;
        public bool ignoreTimeout;
        public bool dungeonhint;
        public List<string> knownEvents;
        public List<string> knownRecipes;
        public List<int> knownPlaces;
        [XmlIgnore]
        public bool isLoading;
        [XmlIgnore]
        public int damagedisplay;

        public event Action<string> queststatechanged;

        public Party()
        {
            partypart = new List<PartyPart>();
            ctime = new DSATime();
            lastTimedTrigger = new DSATime();
            weather = new WeatherForecast();
            yesterdayWeather = new WeatherForecast();
            diff = new DifficultySetting();
            queststate = new SerializableStringDictionary<QuestState>();
            tips = new SerializableStringDictionary<QBTipArea>();
            townstate = new SerializableStringDictionary<TownState>();
            dungeonstate = new SerializableStringDictionary<DungeonState>();
            mapstate = new MapState();
            schickmap = new SchickmapState();
            generalstate = new SerializableStringDictionary<GeneralState>();
            godstate = new SerializableStringDictionary<GeneralState>();
            companionstate = new SerializableStringDictionary<CompanionState>();
            cCompanion = "";
            ISactive = "";
            ISid = "";
            guardlist = new int[] { -1, -1, -1 };
            knownEvents = new List<string>();
            knownRecipes = new List<string>();
            knownPlaces = new List<int>();
        }

        public PartyPart ap { get { return partypart[activeParty]; } }

        public PartyPart active()
        {
            return ap;
        }

        public bool inBattle { get { return bs != null; } }

        /// <summary>
        /// Game time in days; ctime holds it.
        /// </summary>
        [XmlIgnore]
        public float currentTime
        {
            get { return ctime.timestamp; }
            set { ctime = new DSATime(value); }
        }

        public int TotalWealth
        {
            get
            {
                int w = 0;
                foreach (PartyPart pp in partypart) w += pp.totalWealth;
                return w;
            }
        }

        /// <summary>
        /// Items of unknown id that the last doLoad dropped.
        /// </summary>
        public int DidIgnoreItems
        {
            get
            {
                int n = 0;
                foreach (PartyPart pp in partypart)
                    foreach (PlayerCharacter pc in pp.character) n += pc.DidIgnoreItems;
                return n;
            }
        }

        public void doSave()
        {
            savedVersion = CURRENTVERSION;
            foreach (PartyPart pp in partypart) pp.doSave();
        }

        /// <summary>
        /// Also rebuilds the quests' trigger lists, without those the saved quest states have passed.
        /// </summary>
        public void doLoad()
        {
            foreach (PartyPart pp in partypart) pp.doLoad();
            if (bs != null) bs.doLoad();
            QuestDefinition.initGlobalTriggers();
            QuestDefinition.cleanupTriggers(queststate);
        }

        public void loadingComplete()
        {
            isLoading = false;
        }

        /// <summary>
        /// Debug party: one part of six plain characters.
        /// </summary>
        public void filldummydata()
        {
            partypart.Add(new PartyPart());
            activeParty = 0;
            for (int i = 1; i <= 6; i++) ap.addCharacter(new PlayerCharacter("Dummy" + i, "Dummy " + i));
        }

        /// <returns>index in partypart, -1 when the character is in no part</returns>
        public int getPartypartForCharacter(PlayerCharacter pc)
        {
            return partypart.FindIndex(pp => pp.character.Contains(pc));
        }

        public PartyPart byGUID(string guid)
        {
            return partypart.Find(pp => pp.guid == guid);
        }

        /// <summary>
        /// The characters leave the active part for a new one at the same place.
        /// </summary>
        /// <returns>guid of the new part</returns>
        public string createPartyPart(List<PlayerCharacter> chars)
        {
            PartyPart pp = new PartyPart();
            pp.setLocation(ap.loc.coords, ap.loc.rotation, ap.loc.dungeon);
            foreach (PlayerCharacter pc in chars)
            {
                ap.removeCharacter(pc);
                pp.character.Add(pc);
            }
            partypart.Add(pp);
            return pp.guid;
        }

        public void addCharacter(PlayerCharacter pc)
        {
            ap.addCharacter(pc);
        }

        public void setLocation(Vector3 coords, float rot, string dungeon = "")
        {
            ap.setLocation(coords, rot, dungeon);
        }

        public void setDungeon(string dungeon)
        {
            ap.loc.dungeon = dungeon;
        }

        #region companions
        public CompanionState getCompanionState(string which)
        {
            CompanionState cs;
            if (!companionstate.TryGetValue(which, out cs))
            {
                cs = new CompanionState(which);
                companionstate.Add(which, cs);
            }
            return cs;
        }

        /// <summary>
        /// The companion joins the active part; the first time it comes from Data/which.dsa1char.
        /// It stays at least conf.minStay days.
        /// </summary>
        public PlayerCharacter addCompanion(string which)
        {
            CompanionState cs = getCompanionState(which);
            if (cs.pc == null)
            {
                using (FileStream fs = File.OpenRead(GlobalSettings.GetDataPath() + which + ".dsa1char"))
                    cs.pc = (PlayerCharacter)new XmlSerializer(typeof(PlayerCharacter)).Deserialize(fs);
                cs.pc.doLoad();
            }
            cs.pc.isCompanion = true;
            cs.nextEvent = new DSATime(ctime.timestamp + cs.conf.minStay);
            ap.addCharacter(cs.pc);
            cCompanion = which;
            return cs.pc;
        }

        /// <summary>
        /// The companion leaves with what it has become; it can be met again after
        /// conf.afterLeaveDelay days.
        /// </summary>
        public PlayerCharacter removeCompanion(string which)
        {
            CompanionState cs = getCompanionState(which);
            foreach (PartyPart pp in partypart)
            {
                PlayerCharacter pc = pp.character.Find(c => c.isCompanion);
                if (pc != null)
                {
                    pp.removeCharacter(pc);
                    cs.pc = pc;
                }
            }
            cs.nextEvent = new DSATime(ctime.timestamp + cs.conf.afterLeaveDelay);
            cCompanion = "";
            return cs.pc;
        }

        /// <summary>
        /// Whether the companion leaves in the active part's town: only in its leaveTown towns and
        /// after minStay days; then surely after maxStay, before that when leaveProb rolls 1.
        /// </summary>
        public bool checkCompanionLeave()
        {
            if (cCompanion == "") return false;
            CompanionState cs = getCompanionState(cCompanion);
            if (!cs.conf.leaveTown.Contains(ap.loc.dungeon) || ctime < cs.nextEvent) return false;
            return ctime.timestamp >= cs.nextEvent.timestamp - cs.conf.minStay + cs.conf.maxStay || cs.conf.leaveProb.roll() == 1;
        }
        #endregion

        #region rules handed on to the parts
        public void awardXP(string reason, int amount, bool divide = false, bool needcanact = true)
        {
            foreach (PartyPart pp in partypart) pp.awardXP(reason, amount, divide, needcanact);
        }

        public void dealDamage(string reason, Dice amount, Damagetype tp = Damagetype.physical, bool mandatory = false)
        {
            foreach (PartyPart pp in partypart) pp.dealDamage(reason, amount, tp, mandatory);
        }

        public void dealDamage(string reason, int fixedamount, Damagetype tp = Damagetype.physical, bool mandatory = false)
        {
            foreach (PartyPart pp in partypart) pp.dealDamage(reason, fixedamount, tp, mandatory);
        }

        public void healDamage(Dice amount)
        {
            foreach (PartyPart pp in partypart) pp.healDamage(amount);
        }

        /// <returns>number of weapons damaged</returns>
        public int DamageWeapon(string reason, int amount = 1, bool meleeonly = true, bool mandatory = true)
        {
            int n = 0;
            foreach (PartyPart pp in partypart) n += pp.DamageWeapon(reason, amount, meleeonly, mandatory);
            return n;
        }

        public void addDurableEffect(string intname, bool ignoreerrors = false)
        {
            foreach (PartyPart pp in partypart) pp.addDurableEffect(intname, ignoreerrors);
        }

        public void removeDurableEffect(string intname, bool removeAll = true)
        {
            foreach (PartyPart pp in partypart) pp.removeDurableEffect(intname, removeAll);
        }

        public void SanitizeParty()
        {
            foreach (PartyPart pp in partypart) pp.SanitizeParty();
        }

        public bool partyIsDead()
        {
            foreach (PartyPart pp in partypart)
                if (!pp.PartyIsDead()) return false;
            return true;
        }

        /// <summary>
        /// Frees every character from its camp duty.
        /// </summary>
        public void resetBusy()
        {
            foreach (PartyPart pp in partypart)
                foreach (PlayerCharacter pc in pp.character) pc.campDuty = "";
        }

        /// <summary>
        /// Moves the clock on and lets hunger, thirst, effects and items of every part run out.
        /// Each new day rolls its weather from the season and the area.
        /// </summary>
        /// <returns>the messages, with who null for "charupdate"/"itemupdate"; null for none</returns>
        public List<WhoWhat> advanceCurrentTime(int seconds)
        {
            long day = ctime.dateFractionLong;
            ctime.timestamplong += seconds;
            for (; day < ctime.dateFractionLong; day++)
            {
                yesterdayWeather = weather;
                weather = WeatherForecast.roll(ctime.season, area);
            }
            List<WhoWhat> msg = new List<WhoWhat>();
            foreach (PartyPart pp in partypart)
            {
                List<WhoWhat> hs = pp.runHungerAndThirst(seconds);
                if (hs != null) msg.AddRange(hs);
                if (pp.runEffectExpiration()) msg.Add(new WhoWhat(null, "charupdate"));
                if (pp.runItemExpiration()) msg.Add(new WhoWhat(null, "itemupdate"));
            }
            return msg.Count > 0 ? msg : null;
        }

        /// <summary>
        /// Hourly temperatures from midnight yesterday to the end of today, from yesterday's and
        /// today's weather.
        /// </summary>
        public float[] get48hTemp()
        {
            float[] t = new float[48];
            for (int i = 0; i < 48; i++) t[i] = (i < 24 ? yesterdayWeather : weather).getTemp((i % 24) / 24f);
            return t;
        }
        #endregion

        #region quests, tips and states
        /// <summary>
        /// Quests of QuestDefinition.quest get their state on first ask; unknown names give null.
        /// </summary>
        public QuestState getQuestState(string quest)
        {
            QuestState qs;
            if (!queststate.TryGetValue(quest, out qs) && QuestDefinition.quest != null && QuestDefinition.quest.ContainsKey(quest))
            {
                qs = new QuestState();
                queststate.Add(quest, qs);
            }
            return qs;
        }

        public void setQuestState(string quest, int step)
        {
            QuestState qs = getQuestState(quest);
            if (qs == null)
            {
                qs = new QuestState();
                queststate.Add(quest, qs);
            }
            qs.step = step;
            if (queststatechanged != null) queststatechanged(quest);
        }

        /// <summary>
        /// Started, unfinished quests, their definitions set to the party's step.
        /// </summary>
        List<QuestDefinition> activeQuests()
        {
            List<QuestDefinition> l = new List<QuestDefinition>();
            foreach (KeyValuePair<string, QuestState> kv in queststate)
            {
                QuestDefinition qd;
                if (!QuestDefinition.quest.TryGetValue(kv.Key, out qd)) continue;
                qd.cstep = kv.Value.step;
                if (qd.started && !qd.completed) l.Add(qd);
            }
            return l;
        }

        /// <summary>
        /// Active quests whose current step is in the town; bldonly keeps those at a building.
        /// </summary>
        public QuestDefinition[] getActiveQuestsByTown(string town, bool bldonly = false)
        {
            return activeQuests().FindAll(q => q.currentstep.town == town && (!bldonly || q.currentstep.bld != "")).ToArray();
        }

        /// <summary>
        /// Towns where an active quest goes on, for the map's quest markers.
        /// </summary>
        public List<string> getTownsOfInterest()
        {
            List<string> l = new List<string>();
            foreach (QuestDefinition q in activeQuests())
                if (q.currentstep.town != "" && !l.Contains(q.currentstep.town)) l.Add(q.currentstep.town);
            return l;
        }

        public void addTip(int tipid, string area)
        {
            if (!tips.ContainsKey(area)) tips.Add(area, new QBTipArea());
            tips[area].addTip(tipid, area);
        }

        /// <summary>
        /// A random tip of the traders' tip areas (tipswaffen, tipskraeuter, tipsgemischt), which
        /// the party then knows.
        /// </summary>
        public string getGeneralTip(string area)
        {
            int max = area == "tipswaffen" ? GlobalSettings.tipsWaffenMax : area == "tipskraeuter" ? GlobalSettings.tipsKraeuterMax : GlobalSettings.tipsGemischtMax;
            int id = UnityEngine.Random.Range(0, max + 1);
            addTip(id, area);
            return LanveLio.Loca(area + "_" + id);
        }

        /// <summary>
        /// hint is the language key of a tip, "area_id" as QBTipArea.addTip builds it.
        /// </summary>
        public bool tipKnown(string hint)
        {
            foreach (QBTipArea area in tips.Values)
            {
                if (area.tiplist.Exists(t => t.locastring == hint))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A state not asked for before is made and kept.
        /// </summary>
        public GeneralState getGeneralState(string which)
        {
            return getOrAdd(generalstate, which);
        }

        /// <summary>
        /// The state kept under key; one not asked for before is made and kept.
        /// </summary>
        static T getOrAdd<T>(SerializableStringDictionary<T> states, string key) where T : new()
        {
            T state;
            if (!states.TryGetValue(key, out state)) states.Add(key, state = new T());
            return state;
        }

        public bool hasGeneralState(string which)
        {
            return generalstate.ContainsKey(which);
        }

        public GeneralState getGodState(GodChoice god)
        {
            return getOrAdd(godstate, god.ToString());
        }

        public void modifyGodState(GodChoice god, int delta)
        {
            getGodState(god).val += delta;
        }

        public void modifyAllGodState(int delta)
        {
            foreach (GodChoice god in Enum.GetValues(typeof(GodChoice))) modifyGodState(god, delta);
        }

        public TownState getTownState(string town)
        {
            return getOrAdd(townstate, town);
        }

        /// <summary>
        /// A building not seen before, or whose state has expired, gets a fresh state, which is kept.
        /// </summary>
        public BuildingState getBuildingState(string town, string id)
        {
            TownState ts = getTownState(town);
            if (!hasBuildingState(town, id)) ts.bldstate.Add(id, new BuildingState());
            return ts.bldstate[id];
        }

        /// <summary>
        /// A state whose expires has passed is dropped here.
        /// </summary>
        public bool hasBuildingState(string town, string id)
        {
            BuildingState bs;
            if (!townstate.ContainsKey(town) || !townstate[town].bldstate.TryGetValue(id, out bs)) return false;
            if (bs.expires == null || bs.expires >= ctime) return true;
            removeBuildingState(town, id);
            return false;
        }

        public void removeBuildingState(string town, string id)
        {
            if (townstate.ContainsKey(town)) townstate[town].bldstate.Remove(id);
        }
        #endregion
    }
}
