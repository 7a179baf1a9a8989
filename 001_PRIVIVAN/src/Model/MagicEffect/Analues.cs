/*
 * Analyses an inventory item of a party member. analysewhat must be filled in before applyEffect;
 * its originpc and originslot locate the item, which is then written back into analysewhat.item.
 * Items whose base item has "analues" conditions are operated on, and gotAddInfo is set.
 */
using System;
using UnityEngine;
using PRIVIVAN.Model;
using UI;

namespace PRIVIVAN.Model.MagicEffect
{
    public class Analues : BaseMagicEffect {
        public ItemSet.ItemEntry analysewhat;
        public Analues(int skill, Character _caster) : base(skill, _caster)
        {
            cost = 6;
        }

        public override bool needSettings { get { return true; } }
        public override bool needTarget { get { return false; } }

        /// <summary>
        /// This class's applyEffect writes it only to true, and only when the item had analues
        /// conditions.
        /// </summary>
        public bool gotAddInfo;

        public override void applyEffect(Dice.SkillRoll res, Character chara)
        {
            casterDamage = 0;
            effectiveCost = cost;
            isPositive = true;
            // originpc is an index into the active party, so it must be below the party count.
            if (MCPIF.cp.ap.character.Count <= analysewhat.originpc)
            {
                throw (new RPGException("Analys failed, Originpc " + analysewhat.originpc + " not in active Party"));
            }
            PlayerCharacter lOrigin = MCPIF.cp.ap.character[analysewhat.originpc];
            if (!lOrigin.inventory.ContainsKey(analysewhat.originslot))
            {
                throw (new RPGException("Analys failed, Originslot " + analysewhat.originslot + " unknown"));
            }
            // The slot key can exist with a null item, which is treated as an empty slot.
            if (lOrigin.inventory[analysewhat.originslot] == null)
            {
                throw (new RPGException("Analys failed, Originslot " + analysewhat.originslot + " empty"));
            }
            Item lItem = lOrigin.inventory[analysewhat.originslot];
            analysewhat.item = lItem;
            if (lItem.baseitem.getByCondition("analues").Count > 0)
            {
                lOrigin.operateItem(analysewhat, "analues", null);
                this.gotAddInfo = true;
            }
        }
    }
}
