/*
 * Skill pairs a skill type, looked up by name in SkillDefinition, with a character's numeric
 * value, stored by XmlSerializer as name and value attributes. Assigning skillname during
 * deserialization restores the type. MagicSkill does the same against the spell table and adds the
 * cast cycle: prepare builds an effect, setSpellSetting may adjust it, and then exec on success or
 * fail/forcedcost on failure deducts AE from the caster's cAE attribute.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using UnityEngine;
using PRIVIVAN;

namespace PRIVIVAN.Model
{
    [Serializable]
    public class Skill
    {
        /// <summary>
        /// The parameterless constructor starts with an empty SkillType. An unknown name in the
        /// setter keeps whatever type was already there.
        /// </summary>
        protected SkillType sktype;
        protected int _val;
        [XmlAttribute("name")]
        public virtual string skillname { get
            {
                return sktype.intname;
            }
            set
            {
                try
                {
                    // An unknown name throws KeyNotFoundException from the dictionary, which is
                    // caught and only logged.
                    this.sktype = SkillDefinition.skills[value];
                }
                catch (KeyNotFoundException ex)
                {
                    Debug.LogWarning("Key " + value + " not found in Standardskills");
                }
            }
        }
        public SkillType type { get { return sktype; } }

        [XmlAttribute("value")]
        public int val {
            get
            {
                return _val;
            }
            set
            {
                _val = value;
            }
        }
        public Skill()
        {
            sktype = new SkillType();
        }
        public Skill(SkillType type)
        {
            sktype = type;
            this._val = 0;
        }
    }

    [Serializable]
    public class MagicSkill: Skill
    {
        protected MagicSkillType msktype;
        [XmlIgnore]
        public BaseMagicEffect eff { get; private set; }
        [XmlAttribute("name")]
        public override string skillname {
            get
            {
                // msktype stays null until a known name or a type is assigned, so the getter
                // returns an empty string meanwhile instead of throwing.
                return msktype != null ? msktype.intname : "";
            }
            set
            {
                try
                {
                    // Both fields are set, so members of the base class see the same spell type.
                    sktype = SkillDefinition.magicskills[value];
                    this.msktype = SkillDefinition.magicskills[value];
                }
                catch (KeyNotFoundException)
                {
                    Debug.LogWarning("Key " + value + " not found in Magicskills");
                }
            }
        }
        /// <summary>
        /// group, range and rangezfw need msktype to be set, either by the typed constructor or by
        /// a known skillname.
        /// </summary>
        public int group { get { return msktype.groupid; } }
        public int range { get {
                if(msktype.rangezfw)
                {
                    // For zfw spells the reach is the skill value, but at least 1: val 7 gives 7,
                    // and val 0 or -2 gives 1.
                    return Mathf.Max(1, val);
                }
                return msktype.range;
            } }
        public bool rangezfw { get { return msktype.rangezfw; } }

        /// <summary>
        /// Builds a penalty. Example: difficulty 3 on a resistMR spell against a target with MR 5
        /// gives -3 - 5 = -8, before the prepared effect's additionalModifier is subtracted.
        /// </summary>
        public int getModifier(Character target)
        {
            int res = -msktype.difficulty;
            if (msktype.resistMR)
                res -= target.attr("MR");
            if(eff != null) // should not be false in combat. ;-)
            {
                res -= eff.additionalModifier(target);//negative effect on res here,.
            }
            return res;
        }

        //für serialisierung/deserialisierung.
        public MagicSkill()
        {
        }
        public MagicSkill(MagicSkillType type)
            : base(type)
        {
            // Both fields hold the same object, so Skill and MagicSkill members agree.
            this.msktype = type;
            this.sktype = type;
        }

        /// <summary>
        /// With a prepared effect, the cost is the effect cost plus spellcostmod, at least 1: cost
        /// 4 with mod -5 gives 1. Without one, it is the type's cost text as an integer, or 0 if it
        /// does not parse, and spellcostmod is ignored.
        /// </summary>
        public int calculateCost(int spellcostmod = 0)
        {
            if(eff != null) // should not be false in combat. ;-)
            {
                return Mathf.Max(1, eff.cost + spellcostmod);
            }
            else
            {
                int res = 0;
                int.TryParse(msktype.cost, out res);
                return res;
            }
        }

        /// <summary>
        /// Must run before setSpellSetting, exec and the non-forced path of fail, because these
        /// read eff without a null check.
        /// </summary>
        public void prepare(int effVal, Character caster)
        {
            eff = this.msktype.executor(effVal, caster);
        }

        public void setSpellSetting(int x)
        {
            // -99 means "keep the effect's current setting".
            if(x != -99) {
                eff.setting = x;
            }
        }

        public void exec(Dice.SkillRoll res, Character target, Character _caster )
        {
            // The caster is assigned before applyEffect runs, so the effect works with the actual
            // caster.
            eff.caster = _caster;
            eff.applyEffect(res, target);
            // Uses effectiveCost, which is read after applyEffect, plus the caster's spellcostmod.
            // Example: 5 + (-2) = 3. The result is raised to 1 unless CanHaveNegativeCost, and it
            // is not capped at the caster's current cAE.
            int cost = eff.effectiveCost + _caster.getEffect("spellcostmod");
            if (!eff.CanHaveNegativeCost)
                cost = Mathf.Max(1, cost);
            _caster.attribs["cAE"].val -= cost;
            MCPIF.LogDiceroll(string.Format("Spell {0} final cost {1}AE", this.skillname, cost), ConsoleLogType.magic);
            Debug.Log(string.Format("MagicSkill execute _caster {0}, cAE current {1}, original cost {2}, final cost {3}, delta {4}", _caster.shortname, _caster.attribs["cAE"].val, eff.cost, eff.effectiveCost, (eff.cost-cost).ToString()));
        }

        public string fail(Dice.SkillRoll res, Character _caster, int forcecost = 0)
        {
            int cost = 0;

            int costmod = _caster.getEffect("spellcostmod");
            string msg = "";
            // A nonzero forcecost replaces the effect's failureCost. Otherwise a bad fail doubles
            // it: failureCost 3 with mod +1 gives 7.
            if (forcecost != 0)
            {
                cost = forcecost + costmod;
            }
            else
            {
                if (res.isBadFail)
                {
                    cost = eff.failureCost * 2 + costmod;
                    msg = "bad fail ";
                }
                else
                {
                    cost = eff.failureCost + costmod;
                }
            }
            // The cost is clamped between 1 and the caster's current cAE. A cost of 7 against 5
            // cAE charges 5, and a caster with 0 cAE pays nothing.
            cost = Mathf.Min(_caster.attribs["cAE"].val, Mathf.Max(1, cost)); //min: 1
            _caster.attribs["cAE"].val -= cost;
            // Returns a fragment for the caller to append to its message. The costmod suffix shows
            // +2 or -2 and stays empty for 0.
            string fmt = string.Format(", {2}final cost {1}AE", this.skillname, cost, msg);
            if (costmod != 0)
            {
                fmt += string.Format("(incl. {0:+#;-#;} spellcostmod)", costmod);
            }
            return fmt;
        }

        /// <summary>
        /// Same deduction as the forced branch of fail, but it never reads eff, so it works without
        /// prepare. A forcecost of 0 with no modifier is still charged as 1 if cAE allows.
        /// </summary>
        public string forcedcost(Character _caster, int forcecost)
        {
            int cost = 0;
            int costmod = _caster.getEffect("spellcostmod");
            cost = forcecost + costmod;
            cost = Mathf.Min(_caster.attribs["cAE"].val, Mathf.Max(1, cost)); //min: 1
            _caster.attribs["cAE"].val -= cost;
            string fmt = string.Format(", final cost {1}AE", this.skillname, cost);
            if (costmod != 0)
            {
                fmt += string.Format("(incl. {0:+#;-#;} spellcostmod)", costmod);
            }
            return fmt;

        }
    }
}
