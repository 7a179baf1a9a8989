using UnityEngine;
using System.Collections.Generic;
using System;

namespace PRIVIVAN.Model.MagicEffect
{ 
    /// <summary>
    /// Summons one creature into the running battle for at least two rounds, paying a fixed cost of
    /// 11. applyEffect checks conjuresetting, picks a random creature id from that spell setting
    /// (falling back to id 6), and checks the id against NPCDefinition.repo. Only when a battle
    /// exists, and the caster is the acting character, is the creature spawned at the caster's
    /// position. It is stored in spawn and timed by a "conjuredcreature_borrowedtime" effect.
    /// </summary>
    public class Skelettarius : BaseMagicEffectSpawn
    {
        public Skelettarius(int skill, Character _caster) : base(skill, _caster) { cost = 11; }
        public override bool needTarget { get {return false;} }

      	public override void applyEffect(Dice.SkillRoll res, Character chara)
		{
			casterDamage = 0; effectiveCost = cost;
			// RestSkill 6 gives 6 rounds, and RestSkill 1 or lower gives 2.
			int lifetime = Math.Max(2, res.restskill);
			
			//resolve Monsterset etc.
            if (conjuresetting == "") { throw new RPGException("need magicsetting other than \"\" to work"); }
            if (!GlobalSettings.magic.spellsettings.ContainsKey(conjuresetting)) { throw new RPGException("magicsetting " + conjuresetting + " is not defined in globalsettings/magic/spellsettings section"); }
            List<int> creaturenames = GlobalSettings.magic.spellsettings[conjuresetting].numlist;
            if (creaturenames.Count == 0) { creaturenames = new List<int>(); creaturenames.Add(6); }
            // The index runs from 0 to Count-1, because the integer overload of Random.Range
            // excludes its upper bound.
            int selectedmonster = creaturenames[UnityEngine.Random.Range(0, creaturenames.Count)];
            if (!NPCDefinition.repo.ContainsKey(selectedmonster)) { throw new RPGException("Unknown Monsterid " + selectedmonster); }
			
			logDice(String.Format("Casting Skelettarius with Lifetime {0} (RestSkill {1}), MonsterID {2})", lifetime, res.restskill, selectedmonster));
			
			if (MCPIF.cp.bs != null)
            {
                BattleState bs = MCPIF.cp.bs;
                // The spawn uses bs.curChar's position and isnpc flag, so a cast by anyone else
                // throws.
                if (bs.curChar.chara.shortname != caster.shortname) { throw new RPGException("Caster != currentChar"); } // sanity..
                BattleCharacter spawner = bs.curChar;

                spawn = bs.spawnNewMonster(selectedmonster, spawner.position, spawner.isnpc, true);
                DurableEffect de = spawn.chara.addDurableEffect("conjuredcreature_borrowedtime",true);
                if (de == null) { return; } // can be null due battleduplicatedeffect/battlestackcount
                de.effectDuration = lifetime;
            }
        }
    }
}
