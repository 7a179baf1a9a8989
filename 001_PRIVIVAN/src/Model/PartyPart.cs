/*
 * Holds one group of player characters with their location, and applies party-wide actions by
 * looping over the character list and delegating to each PlayerCharacter. Money, XP, damage,
 * healing, inventory, effects, hunger, thirst and action points are handled member by member.
 * PartyPart itself only splits amounts, chooses which member gets something, or merges per-member
 * results into one value or ItemSet. Saving and loading cascade the same way, members first and
 * then the location. changeWealth, awardXP, lowestAU and avgLevel index the first member or divide
 * by the member count, so they expect a non-empty list. canMove and PartyIsDead handle an empty
 * list explicitly.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PRIVIVAN.Model
{
    [Serializable]
    public class PartyPart : ISaveLoad
    {
        /// <summary>
        /// Party members in order. Order matters because the first member receives the remainder of
        /// money gains and the first member that accepts an item gets it.
        /// </summary>
        public List<PlayerCharacter> character;
        public LocationState loc;
        public string lastTrigger;

        /// <summary>
        /// Set to a fresh random GUID string by the constructor.
        /// </summary>
        public string guid;
        /// <summary>
        /// Coordinates and rotation are always overwritten. The dungeon is only overwritten when a
        /// non-empty name is passed, so the default keeps the current dungeon.
        /// </summary>
        public void setLocation(Vector3 coords, float rot, string dungeon = "")
        {
            loc.coords = coords;
            loc.rotation = rot;
            if (dungeon != "") loc.dungeon = dungeon;
        }

        public PartyPart()
            : base()
        {
            character = new List<PlayerCharacter>();
            loc = new LocationState();
            lastTrigger = "";
            guid = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Saves every member before the location; doLoad below mirrors this order.
        /// </summary>
        public void doSave()
        {
            foreach (PlayerCharacter pc in character)
            {
                pc.doSave();
            }
            loc.doSave();
        }

        public void doLoad()
        {
            foreach (PlayerCharacter pc in character)
            {
                pc.doLoad();
            }
            loc.doLoad();
        }

        /// <summary>
        /// Sum of every member's "Geld" attribute value. It is recomputed on each read, so
        /// changeWealth re-evaluates it whenever it checks the total.
        /// </summary>
        public int totalWealth
        {
            get
            {
                int wealth = 0;
                for (int i = 0; i < character.Count; i++)
                {
                    wealth += character[i].attribs["Geld"].val;
                }
                return wealth;
            }
        }

        /// <summary>
        /// Adds or removes money across the party. A withdrawal larger than the party's total
        /// throws RPGException with a localized message before any balance changes.
        /// </summary>
        public void changeWealth(int amount)
        {
            if ((amount < 0) && (totalWealth < (amount * -1)))
            {
                throw new RPGException(LanveLio.Loca("text_notenoughmoney", LanveLio.LocaPrice(amount * -1, false), LanveLio.LocaPrice(totalWealth, false)));
            }
            if (amount >= 0)
            {
                // Positive amounts are split evenly and the integer remainder goes to the first
                // member. For example, 10 across 3 members gives 3 each plus 1 extra, ending 4, 3,
                // 3.
                int eachAmount = amount / character.Count;
                int rest = amount - (eachAmount * character.Count);

                character[0].attribs["Geld"].val += rest;
                foreach (PlayerCharacter pc in character)
                {
                    pc.attribs["Geld"].val += eachAmount;
                }
            }
            else
            {
                // withwealth counts members assumed to still hold money and is decremented as
                // members are emptied. It starts at the full count even if some members already
                // have 0.
                int withwealth = character.Count;
                // Taking exactly the whole total simply zeroes every member and returns.
                if (((amount * -1) == totalWealth))
                {
                    foreach (PlayerCharacter pc in character)
                    {
                        pc.attribs["Geld"].val = 0;
                    }
                    return;
                }
                // Otherwise the debt is drawn in passes. Each pass takes amount / withwealth
                // (truncated toward zero) from every member with money; once that share rounds to
                // 0, the whole remainder is taken from the next member with money. A member who
                // cannot cover the share is emptied and their money is credited against amount.
                // Example: -10 from 5, 5, 5 takes 3 from each (2, 2, 2, amount -1), then the next
                // pass takes 1 from the first member, ending at 1, 2, 2.
                while (amount < 0)
                {
                    int eachAmount = amount / withwealth;
                    if (eachAmount == 0) eachAmount = amount;
                    foreach (PlayerCharacter pc in character)
                    {
                        if (amount >= 0) break;
                        if (pc.attribs["Geld"].val > 0)
                        {
                            if (pc.attribs["Geld"].val + eachAmount <= 0)
                            {
                                amount += pc.attribs["Geld"].val;
                                pc.attribs["Geld"].val = 0;
                                withwealth--;
                            }
                            else
                            {
                                // Mathf.Max of two negative numbers picks the smaller withdrawal,
                                // so this member never loses more than what is still owed.
                                pc.attribs["Geld"].val += Mathf.Max(eachAmount, amount);
                                amount -= eachAmount;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Spread XP to party
        /// </summary>
        /// <param name="reason">Reason for XP-Gain. The one with lowest XP gets highest, if divided</param>
        /// <param name="amount">Amount of XP</param>
        public void awardXP(string reason, int amount, bool divide = false, bool needcanact = true)
        {
            // amount2 is the per-member share and rest is the remainder that the division leaves
            // over.
            int amount2 = amount;
            int rest = 0;
            int apCount = character.Count;
            if (needcanact)
            {
                //Only active ones get them if needcanact is set
                foreach (PlayerCharacter pc in character)
                {
                    if ((!pc.canAct) || pc.escaped)
                    {
                        apCount--;
                    }
                }
                // With no eligible members the award is dropped with a warning. This return also
                // keeps the division below from seeing a zero count when needcanact is set.
                if (apCount <= 0)
                {
                    MCPIF.LogWarning("Trying to award XP to an activeParty that is completely incapacitated, charcnt = " + apCount + "/" + (character.Count) + "!");
                    return;
                }
            }
            // With divide set, the share is the integer quotient and the remainder goes to one
            // member. For example, 100 XP over 3 eligible members gives 33 each and 34 to the
            // member chosen below.
            if (divide)
            {
                amount2 /= apCount;
                rest = amount % apCount;
            }

            // Despite the names, maxid and maxxp track the member with the lowest XP; strict <
            // keeps the earliest member on ties. Every member is considered here, eligible or not.
            int maxid = character[0].id;
            int maxxp = character[0].attr("XP", false);
            for (int i = 1; i < character.Count; i++)
            {
                if (character[i].attr("XP", false) < maxxp)
                {
                    maxid = character[i].id;
                    maxxp = character[i].attr("XP", false);
                }
            }
            foreach (PlayerCharacter pc in character)
            {
                // Eligibility matches the counting above: able to act and not escaped, or anyone
                // when needcanact is false.
                if (((pc.canAct) && (!pc.escaped)) || (!needcanact))
                {
                    if (pc.id == maxid)
                    {
                        pc.awardXP(reason, amount2 + rest);
                    }
                    else
                    {
                        pc.awardXP(reason, amount2);
                    }
                }
            }
        }

        /// <summary>
        /// Passes the same Dice object on to every member, unlike healDamage, which rolls here.
        /// </summary>
        public void dealDamage(string reason, Dice amount, Damagetype tp = Damagetype.physical, bool mandatory = false)
        {
            foreach (PlayerCharacter pc in character)
            {
                pc.dealDamage(reason, amount, tp, mandatory);
            }
        }

        /// <summary>
        /// Deals Damage to Weapon of Party, including Optional
        /// </summary>
        /// <param name="amount">How much damage</param>
        /// <param name="meleeonly">Can Be any weapon or only melee weapons?</param>
        /// <returns>Number of Weapons damaged</returns>
        public int DamageWeapon(string reason, int amount = 1, bool meleeonly = true, bool mandatory = true)
        {
            int wcount = 0;

            foreach (PlayerCharacter pc in character)
            {
                // Adds one for each member whose call returns true.
                wcount += (pc.DamageWeapon(reason, amount, meleeonly, mandatory)) ? 1 : 0;
            }
            return wcount;
        }

        /// <summary>
        /// Fixed-amount variant: every member is passed the same value.
        /// </summary>
        public void dealDamage(string reason, int fixedamount, Damagetype tp = Damagetype.physical, bool mandatory = false)
        {
            foreach (PlayerCharacter pc in character)
            {
                pc.dealDamage(reason, fixedamount, tp, mandatory);
            }
        }

        /// <summary>
        /// Rolls once per member, so each member gets an independent heal amount.
        /// </summary>
        public void healDamage(Dice amount)
        {
            foreach (PlayerCharacter pc in character)
            {
                pc.healDamage(amount.roll(), true, false);
            }
        }

        /// <summary>
        /// Gives the item to the first member whose addToInventory succeeds. A
        /// NotImplementedException is read as a full inventory and any other exception is logged;
        /// either way the next member is tried. If no member accepts it, including when the party
        /// is empty, NotImplementedException is thrown, so callers must be ready for it.
        /// </summary>
        public void addToInventory(Item itm)
        {
            foreach (PlayerCharacter pc in character)
            {
                try
                {
                    pc.addToInventory(itm);
                    return;
                }
                catch (NotImplementedException)
                {
                    //Nop, that one is full, try next
                }
                catch (Exception exc)
                {
                    MCPIF.LogError("Error adding to inventory of character " + pc.shortname + ": " + exc.Message);
                    //other problem? try next
                }
            }
            //Still here? All character are full, bail
            throw new NotImplementedException("No more Space in any inventory of any character in this party!");
        }

        /// <summary>
        /// Returns all items that characters in the party can sell
        /// </summary>
        public ItemSet getInventoryForSale(TraderData td)
        {
            // Concatenates every member's sale list in party order, passing each member's index in
            // character to its own query. getInventoryForRepair, getInventoryIdentified and
            // getInventorySelection follow the same pattern.
            ItemSet result = new ItemSet();
            for (int i = 0; i < character.Count; i++)
            {
                result.entry.AddRange(character[i].getInventoryForSale(td, i).entry);
            }
            return result;
        }

        /// <summary>
        /// Returns all items that party members can have repaired
        /// </summary>
        public ItemSet getInventoryForRepair(float basecost, float valueMult)
        {
            ItemSet result = new ItemSet();
            for (int i = 0; i < character.Count; i++)
            {
                result.entry.AddRange(character[i].getInventoryForRepair(basecost, valueMult, i).entry);
            }
            return result;
        }

        public ItemSet getInventoryIdentified(bool unrecognized = true)
        {
            ItemSet result = new ItemSet();
            for (int i = 0; i < character.Count; i++)
            {
                result.entry.AddRange(character[i].getInventoryIdentified(unrecognized, i).entry);
            }
            return result;
        }
        public void fillUsesType(string which)
        {
            foreach (PlayerCharacter pc in character)
            {
                pc.fillUsesType(which);
            }
        }

        public ItemSet getInventorySelection(bool notequiped = true, int[] filter = null)
        {
            ItemSet result = new ItemSet();
            for (int i = 0; i < character.Count; i++)
            {
                result.entry.AddRange(character[i].getInventorySelection(i, notequiped, filter).entry);
            }
            return result;
        }

        /// <summary>
        /// Returns complete itemcount of a specific items across all characters
        /// </summary>
        /// <param name="itemid">unique Item-ID (DB-ID)</param>
        /// <param name="includeWorn">Include Worn-Flag while counting</param>
        public int getItemCount(int itemid, bool includeWorn = false)
        {
            int result = 0;
            foreach (PlayerCharacter pc in character)
            {
                result += pc.getItemCount(itemid, includeWorn);
            }
            return result;
        }

        /// <summary>
        /// Removes a certain amount of an item from the group
        /// </summary>
        /// Throws an exception if not enough count is left!
        ///<param name="itemid">unique Item-ID (DB-ID)</param>
        /// <param name="count">how many should be removed</param>
        /// <param name="includeWorn">include worn-flag while searching</param>
        public void removeInventoryItem(int itemid, int count, bool includeWorn = false)
        {
            // Checks the party total first, so a shortfall throws before any member loses items.
            // The Item is built only to name it in that message.
            int tc = getItemCount(itemid, includeWorn);
            Item i = new Item(itemid);
            if (tc < count)
            {
                throw new RPGException(LanveLio.Loca("text_notenoughitems",i.name,tc, count));
            }

            // Then removes from members in order until the count is met. Example: removing 5 when
            // the first member holds 3 and the second 4 takes all 3 from the first and 2 from the
            // second.
            foreach (PlayerCharacter pc in character)
            {
                tc = pc.getItemCount(itemid, includeWorn);
                if (tc > 0)
                {
                    if (tc > count)
                    {
                        tc = count;
                        count = 0;
                    }
                    else
                    {
                        count -= tc;
                    }
                    // The third argument is the inverse of includeWorn.
                    pc.removeItemFromInventory(itemid, tc, !includeWorn);
                    if (count == 0) break;
                }
            }
        }
        /// <summary>
        /// Returns null if no member has that id.
        /// </summary>
        public PlayerCharacter getByID(int id)
        {
            foreach (PlayerCharacter pc in character)
            {
                if (pc.id == id) return pc;
            }
            return null;
        }

        /// <summary>
        /// Adds the effect to each member in turn. With ignoreerrors set, an RPGException is logged
        /// and skipped. Otherwise it is rethrown and stops the loop, leaving earlier members with
        /// the effect and later ones without.
        /// </summary>
        public void addDurableEffect(string intname, bool ignoreerrors = false)
        {
            foreach (PlayerCharacter pc in character)
            {
                try
                {
                    pc.addDurableEffect(intname, false);
                }
                catch (RPGException rex)
                {
                    if (ignoreerrors)
                    {
                        Debug.LogException(rex);
                    }
                    else
                    {
                        throw rex;
                    }
                }
            }
        }
        public void removeDurableEffect(string intname, bool removeAll = true)
        {
            foreach (PlayerCharacter pc in character)
            {
                pc.removeDurableEffect(intname, removeAll);
            }
        }

        /// <summary>
        /// False when the party is empty, when any member's canMoveParty is false, or when every
        /// member needs carrying. One member that does not need carrying is enough for the party to
        /// move.
        /// </summary>
        public bool canMove
        {
            get
            {
                int count = character.Count;
                if (count == 0)
                {
                    Debug.LogError("PANIC: Partypart Character Count is zero, shouldn't happen!");
                    return false;
                }
                foreach (PlayerCharacter pc in character)
                {
                    if (!pc.canMoveParty)
                    {
                        return false;
                    }
                    if (pc.needCarry) count--;
                }
                if (count == 0) return false;
                return true;
            }
        }

        /// <summary>
        /// Repeats canMove's checks in the same order to report the first reason found. The text is
        /// plain English and is not localized.
        /// </summary>
        public string whyCantMove()
        {
            if (!canMove)
            {
                int count = character.Count;
                foreach (PlayerCharacter pc in character)
                {
                    if (!pc.canMoveParty)
                    {
                        return "Member " + pc.shortname + " blocks movement";
                    }
                    if (pc.needCarry) count--;
                }
                if (count == 0) return "Every Partymember needs carrying, no movement possible";

                return "canMove is False for no reason...";/*should only be triggered by a BIG bug*/
            }
            return "canMove is true";
        }

        /// <summary>
        /// Subtracts amount from the cAU of each member who can act, clamping at 0. Returns false
        /// if any acting member had amount or less before the subtraction, and true when all acting
        /// members still have some left or nobody can act. Example: amount 5 with 8 and 5 leaves 3
        /// and 0 and returns false.
        /// </summary>
        public bool removeAU(int amount)
        {
            bool req_moreAU = true;
            foreach (PlayerCharacter pc in character)
            {
                int cAU;
                if (pc.canAct)
                {
                    cAU = pc.attr("cAU", false);
                    if (cAU >= amount)
                    {
                        pc.attribs["cAU"].val -= amount;
                    }
                    else
                    {
                        pc.attribs["cAU"].val = 0;
                    }
                    if (cAU <= amount) req_moreAU = false;
                }
            }
            return req_moreAU;
        }
        /// <summary>
        /// Minimum cAU across all members, including those who cannot act. It reads character[0],
        /// so the party must have at least one member.
        /// </summary>
        public int lowestAU()
        {
            int result = character[0].attr("cAU", false);
            for (int i = 1; i < character.Count; i++)
            {
                result = Mathf.Min(result, character[i].attr("cAU", false));
            }
            return result;
        }

        /// <summary>
        /// Uses |= rather than || so every member's expiration runs even after one returns true.
        /// The result is true if any member returned true; runItemExpiration works the same way.
        /// </summary>
        public bool runEffectExpiration()
        {
            bool retval = false;
            foreach (PlayerCharacter pc in character)
            {
                retval |= pc.runEffectExpiration();
            }
            return retval;
        }
        public bool runItemExpiration()
        {
            bool retval = false;
            foreach (PlayerCharacter pc in character)
            {
                retval |= pc.runItemExpiration();
            }
            return retval;
        }

        /// <summary>
        /// Sums each member's effect value. With justmax it instead takes the maximum, starting
        /// from 0, so that mode never returns less than 0.
        /// </summary>
        public int getPartyEffect(string type, bool justmax = false)
        {
            int result = 0;
            foreach (PlayerCharacter pc in character)
            {
                if (justmax)
                {
                    result = Mathf.Max(result, pc.getEffect(type));
                }
                else
                {
                    result += pc.getEffect(type);
                }
            }
            return result;
        }

        public void modifyThirst(float mod)
        {
            foreach (PlayerCharacter pc in character)
            {
                pc.modifyThirst(mod);
            }
        }
        public void modifyHunger(float mod)
        {
            foreach (PlayerCharacter pc in character)
            {
                pc.modifyHunger(mod);
            }
        }

        /// <summary>
        /// Throws RPGException for null or for a character that is not in the list.
        /// </summary>
        public void removeCharacter(PlayerCharacter pc)
        {
            if (pc == null)
            {
                throw new RPGException("Can't remove null character");
            }
            else
            {
                int indr = character.IndexOf(pc);
                if (indr == -1)
                {
                    throw new RPGException("Character " + pc.ToString() + " not found in PartyPart");
                }
                else
                {
                    character.Remove(pc);
                }
            }
        }
        /// <summary>
        /// Null is silently ignored. The new member gets addCharRecalc only after it has joined the
        /// list.
        /// </summary>
        internal void addCharacter(PlayerCharacter pc)
        {
            if (pc != null)
            {
                character.Add(pc);
                pc.addCharRecalc();
            }
        }

        /// <summary>
        /// Returns null, not an empty list, when no member produced messages. Otherwise it returns
        /// one WhoWhat per message, paired with the member it came from, in party order.
        /// </summary>
        internal List<WhoWhat> runHungerAndThirst(int delta)
        {
            List<WhoWhat> accMessages = null;
            foreach (PlayerCharacter pc in character)
            {
                List<string> reslist = pc.applyHungerAndThirst(delta);
                if (reslist != null)
                {
                    if (accMessages == null) accMessages = new List<WhoWhat>();
                    foreach (string s in reslist)
                    {
                        accMessages.Add(new WhoWhat(pc, s));
                    }
                }
            }
            return accMessages;

        }

        /// <summary>
        /// True when a non-empty party has nobody able to act, or when every member isDead. An
        /// empty party also counts as dead, because the loop finds no survivor.
        /// </summary>
        public bool PartyIsDead()
        {
            //Not active+dead - Kill'em all
            if ((character.Count > 0) && (activeCount == 0)) return true;
            //Regular check
            foreach (PlayerCharacter pc in character)
            {
                if (!pc.isDead)
                {
                    return false;
                }
            }
            return true;
        }

        public void SanitizeParty()
        {
            foreach (PlayerCharacter pc in character)
            {
                pc.SanitizeEffects();
            }
        }

        /// <summary>
        /// Counts members with canAct, including escaped ones, unlike the XP eligibility test.
        /// </summary>
        public int activeCount
        {
            get
            {
                int i = 0;
                foreach (PlayerCharacter pc in character)
                {
                    if (pc.canAct)
                    {
                        i++;
                    }
                }
                return i;
            }
        }

        /// <summary>
        /// Integer average truncated toward zero: levels 3, 4, 4 give 11 / 3 = 3. It divides by the
        /// member count, so it needs a non-empty party.
        /// </summary>
        public int avgLevel
        {
            get
            {
                int a = 0;
                foreach (PlayerCharacter pc in character)
                {
                    a += pc.level;
                }
                return a / character.Count;
            }
        }
    }
}
