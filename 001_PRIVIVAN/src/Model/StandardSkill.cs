/*
 * Skill subclass for standard-type skills that adds only Skill's two constructors.
 */
using System;
using PRIVIVAN;

namespace PRIVIVAN.Model
{
    [Serializable]
    public class StandardSkill: Skill
    {
        public StandardSkill()
        {

        }
        public StandardSkill(SkillType type)
            :base(type)
        {
        }
    }
}
