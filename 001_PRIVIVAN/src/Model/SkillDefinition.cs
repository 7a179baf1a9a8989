/*
 * Holds the global skill and spell tables, keyed by internal name, which SkillDefinitionLoader
 * fills. Each init method builds a per-character skill set from them: one new skill object per
 * matching definition, stored under the same name and replacing any existing entry. getSkillLoca
 * gives a skill's localized name.
 */
using System;
using System.Collections.Generic;

namespace PRIVIVAN.Model
{
    public static class SkillDefinition
    {
        public static Dictionary<string, SkillType> skills;
        public static Dictionary<string, MagicSkillType> magicskills;
        public static void initStandardSkills(SerializableStringDictionary<StandardSkill> charskills)
        {
            StandardSkill stemp;
            foreach (string skillname in skills.Keys)
            {
                // A failure for one skill is logged, and the loop continues with the remaining
                // skills.
                try
                {
                    if (skills[skillname].sktype == BaseType.standard)
                    {
                        stemp = new StandardSkill(skills[skillname]);
                        charskills[skillname] = stemp;
                    }
                }
                catch (Exception e)
                {
                    MCPIF.LogError("Exception on initStandardSkills: " + e.Message + " when assigning " + skillname);
                }
            }
        }

        public static void initWeaponSkills(SerializableStringDictionary<WeaponSkill> charskills)
        {
            WeaponSkill stemp;
            foreach (string skillname in skills.Keys)
            {
                // Both waffe and fernwaffe types become WeaponSkill objects. standard and magie
                // types are skipped.
                if ((skills[skillname].sktype == BaseType.waffe)
                    || (skills[skillname].sktype == BaseType.fernwaffe))
                {
                    stemp = new WeaponSkill(skills[skillname]);
                    charskills[skillname] = stemp;
                }
            }

        }

        public static void initSpells(SerializableStringDictionary<MagicSkill> charskills)
        {
            MagicSkill stemp;
            // Every spell definition is added, with no type filter.
            foreach (string skillname in magicskills.Keys)
            {
                stemp = new MagicSkill(magicskills[skillname]);
                charskills[skillname] = stemp;
            }
        }

        public static string getSkillLoca(string skillname)
        {
            // Returns the raw name for anything not in skills. That includes spell names, which
            // live in magicskills.
            if (SkillDefinition.skills.ContainsKey(skillname))
                return SkillDefinition.skills[skillname].getLoca();
            else
                return skillname;
        }
    }
}
