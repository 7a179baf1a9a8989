/*
 * Fills SkillDefinition's two tables from skills.xml through the AbstractSettingsLoader hooks.
 * OnInitializeLoading creates empty dictionaries. OnLoadIncremental adds each StandardSkill/skill
 * node as a SkillType and each StandardSkill/spell node as a MagicSkillType, keyed by intname.
 * OnFinalizeLoading logs the counts.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using System;

namespace PRIVIVAN.Model
{

    public class SkillDefinitionLoader : AbstractSettingsLoader
    {
        protected override string DataFile
        {
            get
            {
                return "skills.xml";
            }
        }

        protected override string RootNode
        {
            get
            {
                return "SkillDefinition";
            }
        }

        protected override void OnInitializeLoading()
        {
            // The tables are static, so this null check is what stops a second load from mixing
            // into data already loaded; it throws instead.
            if (SkillDefinition.skills != null)
                throw new System.Exception("Skill Definitions already loaded. Not loading twice.");

            SkillDefinition.skills = new Dictionary<string, SkillType>();
            SkillDefinition.magicskills = new Dictionary<string, MagicSkillType>();
        }

        protected override void OnLoadIncremental(ContentType contentType, XmlNode root, string fullFilePath)
        {
            XmlNodeList xnl = root.SelectNodes("StandardSkill/skill");
            SkillType stype = null;
            foreach (XmlNode nd in xnl)
            {
                stype = new SkillType(nd);
                // A node without an intname attribute is keyed by the empty string, because
                // SkillType defaults intname to "".
                AddIncremental(SkillDefinition.skills, stype.intname, stype, contentType, fullFilePath);
            }
            xnl = root.SelectNodes("StandardSkill/spell");
            MagicSkillType stype2 = null;
            foreach (XmlNode nd in xnl)
            {
                stype2 = new MagicSkillType(nd);
                AddIncremental(SkillDefinition.magicskills, stype2.intname, stype2, contentType, fullFilePath);
            }
        }

        protected override void OnFinalizeLoading()
        {
            Debug.Log(string.Format("Read {0} Skills and {1} Spells", SkillDefinition.skills.Count, SkillDefinition.magicskills.Count));
        }
    }
}
