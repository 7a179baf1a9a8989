/*
 * Plugs quest loading into AbstractSettingsLoader. The start hook replaces the static quest and
 * trigger collections with empty ones. Each loaded quests.xml root then contributes one
 * QuestDefinition per quest element, registered by id through AddIncremental, and the finish hook
 * logs the count. The trigger lists stay empty here until initGlobalTriggers fills them.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using PRIVIVAN.Model;
namespace PRIVIVAN.Model
{
    public class QuestDefinitionLoader : AbstractSettingsLoader
    {
        protected override string DataFile { get { return "quests.xml"; } }
        protected override string RootNode { get { return "quests"; } }

        protected override void OnInitializeLoading()
        {
            QuestDefinition.quest = new Dictionary<string, QuestDefinition>();
            QuestDefinition.trigger = new List<QuestDefinition.HouseTrigger>();
            QuestDefinition.alltiptriggers = new List<QuestDefinition.TipTrigger>();
        }

        protected override void OnLoadIncremental(ContentType contentType, XmlNode root, string fullFilePath)
        {
            XmlNodeList tmpnode = root.SelectNodes("quest");
            foreach (XmlNode x in tmpnode)
            {
                QuestDefinition q = new QuestDefinition(x);
                AddIncremental(QuestDefinition.quest, q.id, q, contentType, fullFilePath);
            }
        }

        protected override void OnFinalizeLoading() 
        { 
            Debug.Log("Read " + QuestDefinition.quest.Count + " Quests");
        }
    }
}
