/*
 * Defines the shared state of a spell effect: the caster, the skill value kept in sk, the chosen
 * setting, the cost values and the damage dealt. Subclasses set cost in their constructors and
 * override the virtual flags and ranges. applyEffect then writes effectiveCost, the damage fields
 * and isPositive as the result of one cast.
 */
using PRIVIVAN;
using UnityEngine;

namespace PRIVIVAN.Model
{
    public abstract class BaseMagicEffect {
        public virtual Character caster { get; set; }
        public abstract void applyEffect(Dice.SkillRoll res, Character chara);

        public virtual int setting {get;set;}
        protected int sk;
        public virtual bool CanHaveNegativeCost {get{return false;}}
        public virtual bool needSettings { get { return false; } }
        public virtual bool needTarget { get { return true; } }
        public virtual NPCType needTargetClass { get { return NPCType.any; } }
        public virtual int setMin { get { return 0; } }
        public virtual int setMax { get { return 0; } }
        public virtual string settingsText { get { return ""; } }
        public virtual int cost { get; protected set; }
        public virtual int effectiveCost { get; protected set; }
        public virtual int casterDamage { get; protected set; }
        public virtual int targetDamage { get; protected set; }
        /// <summary>
        /// Half of cost rounded up by integer math: cost 7 gives (7+1)/2 = 4, and cost 6 gives 3.
        /// </summary>
        public virtual int failureCost { get { return (cost + 1) / 2; } }
        public virtual bool isPositive { get; protected set; }


        public virtual bool isSpawn { get; protected set; }
        
        public virtual int additionalModifier(Character target) { return 0; }
        public BaseMagicEffect (int skill, Character _caster) {
            sk = skill;
            casterDamage = 0;
            targetDamage = 0;
            caster = _caster;
            isPositive = false;
            isSpawn = false;
        }

        /// <summary>
        /// Sends the text to the dice log on the magic channel.
        /// </summary>
        protected void logDice(string txt)
        {
            MCPIF.LogDiceroll(txt, ConsoleLogType.magic);
        }
    }
}
