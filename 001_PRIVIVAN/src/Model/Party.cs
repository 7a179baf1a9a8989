using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PRIVIVAN.Model
{
    /// <summary>
    /// The whole player party and what it knows; the game saves it with XmlSerializer. It may be
    /// split into several parts, of which ap is the one the player moves.
    /// </summary>
    [Serializable]
    public class Party
    {
        public List<PartyPart> partypart;
        public int activeParty;
        public BattleState bs;
        public DSATime ctime;
        public Journey journey;
        public Journey savedJourney;
        public WeatherForecast weather;
        public WeatherForecast.Area area;
        public DifficultySetting diff;
        public SerializableStringDictionary<QuestState> queststate;
        /// <summary>
        /// Keyed "town.building", the form scripts use to name a building.
        /// </summary>
        public SerializableStringDictionary<BuildingState> bldstate;
        public SerializableStringDictionary<QBTipArea> tips;
        public List<string> knownEvents;
        public List<string> knownRecipes;
        public List<int> knownPlaces;

        public Party()
        {
            partypart = new List<PartyPart>();
            ctime = new DSATime();
            weather = new WeatherForecast();
            diff = new DifficultySetting();
            queststate = new SerializableStringDictionary<QuestState>();
            bldstate = new SerializableStringDictionary<BuildingState>();
            tips = new SerializableStringDictionary<QBTipArea>();
            knownEvents = new List<string>();
            knownRecipes = new List<string>();
            knownPlaces = new List<int>();
        }

        public PartyPart ap { get { return partypart[activeParty]; } }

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

        /// <returns>index in partypart, -1 when the character is in no part</returns>
        public int getPartypartForCharacter(PlayerCharacter pc)
        {
            return partypart.FindIndex(pp => pp.character.Contains(pc));
        }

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
        }

        /// <summary>
        /// A building not seen before gets a fresh state, which is kept.
        /// </summary>
        public BuildingState getBuildingState(string town, string id)
        {
            BuildingState bs;
            if (!bldstate.TryGetValue(town + "." + id, out bs))
            {
                bs = new BuildingState();
                bldstate.Add(town + "." + id, bs);
            }
            return bs;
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

        public void addDurableEffect(string intname, bool ignoreerrors = false)
        {
            ap.addDurableEffect(intname, ignoreerrors);
        }

        public void removeDurableEffect(string intname, bool removeAll = true)
        {
            ap.removeDurableEffect(intname, removeAll);
        }
    }
}
