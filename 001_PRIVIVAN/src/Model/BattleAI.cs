/*
 * Picks and issues one battle action per call for an AI-controlled character on a tile grid: a
 * melee strike, a ranged shot, a spell, a move toward a target or an exit, or a wait. think is the
 * entry point: it runs gate checks for incapacity, too few BP and fleeing, picks an attack mode,
 * then picks a target and issues a command through IBattleController. teamList and lastTarget are
 * parallel lists indexed by team position, and each lastTarget value is an index into
 * viableTargetList, which think points at the opponents or, under one effect, at the own team.
 * Path costs and line of sight come from BattleState, with 9999 meaning unreachable or not yet
 * computed. The reasoning trace builds up in a string and goes to the Unity console when a final
 * decision is logged.
 */
using KGFMapTile;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace PRIVIVAN.Model
{
    using weaponType = cAttackType;

    /// <summary>
    /// XmlIgnore keeps both character lists and the battle state out of XML, so after
    /// deserialization they hold the constructor's empty lists or null and must be refilled before
    /// think runs; lastTarget is serialized.
    /// </summary>
    [Serializable]
    public class BattleAI
    {

        /// <summary>
        /// A candidate tile and its cost. The meaning of targetid depends on the caller: an index
        /// into viableTargetList for attack positions and LOS targets, -1 for exits, the number of
        /// LOS targets in the approach search, and -999 for the search's origin dummy.
        /// </summary>
        struct targetDist
        {
            /// <summary>
            /// Board coordinate of the candidate tile.
            /// </summary>
            public Point tgt;

            /// <summary>
            /// Path or line-of-sight cost; 9999 stands for unreachable or not yet computed.
            /// </summary>
            public int dist;

            public int targetid;

            public targetDist(Point pt, int d, int tid)
            {
                tgt = pt;
                dist = d;
                targetid = tid;
            }
        }

        [XmlIgnore]
        public List<BattleCharacter> opponentList;

        [XmlIgnore]
        public List<BattleCharacter> teamList;

        [XmlIgnore]
        public BattleState bs;

        /// <summary>
        /// Holds one entry per team member at the same index as teamList; -1 means no current
        /// target, otherwise an index into viableTargetList.
        /// </summary>
        public List<int> lastTarget;

        /// <summary>
        /// Refers to opponentList or teamList itself, not a copy; think reassigns it on every call,
        /// so stored indices are only meaningful for the list chosen that turn.
        /// </summary>
        List<BattleCharacter> viableTargetList;

        /// <summary>
        /// Lines accumulate here until thinkLog is called with purge, which prints them as one
        /// block and empties the buffer.
        /// </summary>
        private string thinklog = "";

        /// <summary>
        /// Holds uniqueids that chooseLOSTarget skips. The spell search fills it so that repeated
        /// chooseLOSTarget calls move on to the next-nearest target. It is cleared at the start of
        /// think and after each search pass.
        /// </summary>
        private List<int> excludedRangedTarget = new List<int>();

        /// <summary>
        /// Holds uniqueids of characters the acting character will not target this turn; think
        /// reloads it from the "horriphobus_origin" effect list.
        /// </summary>
        private List<int> horrorList = new List<int>();

        /// <summary>
        /// Only the player-character branch of think reads this flag; setting it to false makes
        /// player characters skip the spell search, while NPCs ignore it.
        /// </summary>
        public bool UseMagic
        {
            get;
            set;
        }

        public delegate void WeaponChangedDelegate(BattleCharacter battleCharacter);
        /// <summary>
        /// Raised by TryChangeWeapon after an inventory move completes without an RPGException.
        /// </summary>
        public event WeaponChangedDelegate OnWeaponChanged;

        public BattleAI()
        {
            opponentList = new List<BattleCharacter>();
            teamList = new List<BattleCharacter>();
            lastTarget = new List<int>();
            UseMagic = true;
        }
        /// <summary>
        /// Rebuilds lastTarget with one -1 per current team member, restoring the index alignment
        /// with teamList when teamList was filled without addTeamMember.
        /// </summary>
        public void initAI()
        {
            lastTarget.Clear();
            for (int i = 0; i < teamList.Count; i++)
            {
                lastTarget.Add(-1);
            }
        }

        /// <summary>
        /// A character already in the team is ignored. Otherwise a -1 is appended to lastTarget
        /// alongside the new member, so both lists keep equal length.
        /// </summary>
        public void addTeamMember(BattleCharacter bc)
        {
            if (!teamList.Contains(bc))
            {
                teamList.Add(bc);
                lastTarget.Add(-1);
            }
        }

        public void addOpponent(BattleCharacter bc)
        {
            if (!opponentList.Contains(bc))
            {
                opponentList.Add(bc);
            }
        }
        /// <summary>
        /// Every decision path ends with a purge call, so one console entry carries the whole
        /// reasoning for one action.
        /// </summary>
        private void thinkLog(string txt, bool purge = false)
        {
            thinklog=thinklog+txt+"\n";
            if (purge)
            {
                UnityEngine.Debug.Log("AILog: " + thinklog);
                thinklog = "";
            }
        }

        /// <summary>
        /// Sorts ascending by dist, closest first. List.Sort is not stable, so entries with equal
        /// cost may come out in any order.
        /// </summary>
        private void sortTarget(List<targetDist> targets)
        {
            targets.Sort
            (
                (a, b) => a.dist.CompareTo(b.dist)
            );
        }
        /// <summary>
        /// Returns the orthogonal neighbours of the target at index oppid in viableTargetList that
        /// exist on the board and are passable, each with placeholder cost 9999. For a target at
        /// (5,5) the candidates are (4,5), (5,4), (6,5) and (5,6); diagonal tiles are never
        /// offered.
        /// </summary>
        private List<targetDist> findAttackPositions(int oppid)
        {
            List<targetDist> attackPositions = new List<targetDist>();
            BattleCharacter opp = viableTargetList[oppid];
            // Runs with i = -1 and i = +1; each pass adds one horizontal and one vertical
            // neighbour.
            for (int i = -1; i <= 1; i += 2)
            {
                Point pt = new Point(opp.position.X + i,
                                   opp.position.Y);
                if (bs.board.ContainsKey(pt) && bs.board[pt].Passable)
                {
                    attackPositions.Add(new targetDist(pt, 9999, oppid));
                }
                pt = new Point(opp.position.X,
                                   opp.position.Y + i);
                if (bs.board.ContainsKey(pt) && bs.board[pt].Passable)
                {
                    attackPositions.Add(new targetDist(pt, 9999, oppid));
                }
            }
            return attackPositions;
        }
        /// <summary>
        /// Returns the total path cost from posfrom to pos, or 9999 when calculatePath finds no
        /// path.
        /// </summary>
        private int findSingleDistance(Point posfrom, Point pos)
        {
            int dist = 9999;
            Path<Tile> p = bs.calculatePath(posfrom, pos);
            if (p != null)
            {
                dist = p.TotalCost;
            }
            return dist;
        }
        /// <summary>
        /// Replaces each placeholder cost with the real path cost from pos and removes every entry
        /// that has no path, so only reachable tiles remain.
        /// </summary>
        private void findDistances(ref List<targetDist> targets, Point pos)
        {
            int i = 0;
            while (i < targets.Count)
            {
                // targetDist is a struct, so the element is copied out, changed, and written back
                // through the indexer; changing the list element in place would not compile.
                targetDist lpt = targets[i];
                string msg = "Calculating cost to destination " + lpt.tgt + " ";
                if (pos.Equals(lpt.tgt))
                {
                    msg = msg + "cost is 0, standing on top of it";
                    // The character already stands on this tile, so no path is calculated and the
                    // cost is 0.
                    lpt.dist = 0;
                    targets[i] = lpt;
                    i++;
                }
                else
                {
                    Path<Tile> path = bs.calculatePath(pos, lpt.tgt);
                    if (path != null)
                    {
                        msg = msg + "cost is " + path.TotalCost;
                        lpt.dist = path.TotalCost;
                        targets[i] = lpt;
                        i++;
                    }
                    else
                    {
                        msg = msg + "unreachable";
                        // The index is not advanced here: RemoveAt shifts the next entry into slot
                        // i, which the next loop pass then examines.
                        targets.RemoveAt(i);
                    }
                }
                thinkLog(msg);
            }
        }
        /// <summary>
        /// Strikes the target stored in lastTarget for this character, so lastTarget must already
        /// hold a valid viableTargetList index. With fewer than 3 BP it waits instead.
        /// </summary>
        private void executeAttack(BattleCharacter who, IBattleController bc)
        {
            // The team index is looked up by reference here rather than passed in, so it must
            // match the charid used when the target was stored.
            int charid = teamList.IndexOf(who);
            BattleCharacter lt = viableTargetList[lastTarget[charid]];
            string msg = "Target " + lt.cname + " is in range";
            if (who.currBP >= 3)
            {
                msg = msg + ", got enough BP, attacking --- done";
                bc.execAttackCharacterAt(lt);
            }
            else
            {
                msg = msg + ", not enough BP, waiting --- done";
                bc.execWait();
            }
            thinkLog(msg,true);
        }

        /// <summary>
        /// Returns the cheapest reachable escape tile. When there are no escape points, or none is
        /// reachable, it returns the sentinel (-1,-1) with cost 9999.
        /// </summary>
        private targetDist findClosestExit(BattleCharacter who)
        {
            List<targetDist> Exits = new List<targetDist>();
            foreach (Point p in bs.escape)
            {
                Exits.Add(new targetDist(p, 9999, -1));
            }
            if (Exits.Count > 0)
            {
                findDistances(ref Exits, who.position);
            }
            if (Exits.Count > 0)
            {
                sortTarget(Exits);
                return Exits[0];
            }
            else
            {
                return new targetDist(new Point(-1, -1), 9999, -1);
            }
        }

        /// <summary>
        /// Returns false once a move command has been issued, which ends the turn for the caller.
        /// Returns true only when no exit is reachable, so the caller goes on to fight.
        /// </summary>
        public bool handleEscape(BattleCharacter who, IBattleController bc)
        {
            targetDist exit = findClosestExit(who);
            // The first test must come first: a reachable exit within current BP gets a move with
            // the true flag, and only exits further away fall through to the false-flag move.
            if (exit.dist <= who.currBP)
            {
                thinkLog("Escaping right away at " + exit.tgt, true);
                bc.execMoveCharacterTo(bs.board[exit.tgt], true);
                return false;
            }
            // Any cost below the 9999 sentinel means a path exists, though it is longer than the
            // BP left this turn.
            if (exit.dist < 9999)
            {
                // We Can Escape!!
                thinkLog("Escaping towards " + exit.tgt, true);
                bc.execMoveCharacterTo(bs.board[exit.tgt], false);
                return false;
            }
            // No way out!!!
            thinkLog("No route to escape, need to fight");
            return true;
        }

        /// <summary>
        /// Returns false after issuing a wait when the character is grounded or cannot act; true
        /// lets think continue.
        /// </summary>
        bool checkGrounded(int charid, BattleCharacter who, IBattleController bc)
        {
            if (who.grounded)
            {
                // Both lists lose the entry at the same index to stay aligned. Later team members
                // shift down by one, and their lastTarget entries shift with them.
                teamList.RemoveAt(charid);
                lastTarget.RemoveAt(charid);
                thinkLog("current character is dead, doing bcwait", true);
                bc.execWait();
                return false;
            }
            if (!who.chara.canAct)
            {
                thinkLog("cant act right now, going on", true);
                bc.execWait();
                return false;
            }
            thinkLog("Grounded check passed");
            return true;
        }

        /// <summary>
        /// With 0 or 1 BP the character waits; false tells think the turn is already used.
        /// </summary>
        bool checkCanDoSomething(int charid, BattleCharacter who, IBattleController bc)
        {
            if (who.currBP <= 1)
            {
                thinkLog("Too few BP to do anything useful, waiting for next turn --- done", true);
                bc.execWait();
                return false;
            }
            if (!who.chara.canAct)
            {
                thinkLog("Cant act because of a state, skipping", true);
                bc.execWait();
                return false;
            }
            thinkLog("CanDoSomething check passed");

            
            return true;
        }
        /// <summary>
        /// Returns true when the character does not flee, or when it wants to flee but has no
        /// route. Returns false when an escape move was issued.
        /// </summary>
        bool checkEscaping(int charid, BattleCharacter who, IBattleController bc)
        {
            // The cast to NonPlayerCharacter relies on short-circuit &&: it runs only after isnpc
            // is true. Example: an NPC at cLE 4 with escapeat 5 tries to flee.
            if (who.isnpc && who.chara.attr("cLE") <= ((NonPlayerCharacter)who.chara).def.escapeat)
            {
                thinkLog("Escaping because of low cLE: " + who.chara.attr("cLE")+" <= "+((NonPlayerCharacter)who.chara).def.escapeat);
                return handleEscape(who,bc);
            }
            if (who.chara.getEffect("horriphobus") >= MagicEffect.Horriphobus.FleeThreshold)
            {
                thinkLog("Escaping because of horriphobus");
                return handleEscape(who, bc);
            }

            thinkLog("Escaping check passed");
            return true;
        }
        /// <summary>
        /// Continues toward the stored target: it attacks when the target is in melee reach and
        /// otherwise moves to the nearest reachable tile next to it. It clears the target when that
        /// target is grounded or has no reachable attack tile. The target is read from
        /// opponentList, while attack positions are computed through viableTargetList with the same
        /// index.
        /// </summary>
        bool checkLastTarget(int charid,BattleCharacter who, IBattleController bc)
        {

            if (lastTarget[charid] != -1)
            {
                BattleCharacter lt = opponentList[lastTarget[charid]];
                thinkLog("Got lastTarget " + lt.cname + ", current position " + lt.position);
                if (lt.grounded)
                {
                    lastTarget[charid] = -1;
                    thinkLog("lastTarget " + lt.cname + " is dead, looking for another");
                }
                else
                {
                    if (who.canAttack(lt, weaponType.melee))
                    {
                        executeAttack(who, bc);
                        return false;
                    }
                    else
                    {
                        thinkLog("out of range, walking to it");
                        List<targetDist> pos = new List<targetDist>();
                        pos.AddRange(findAttackPositions(lastTarget[charid]));
                        if (pos.Count > 0)
                        {
                            findDistances(ref pos, who.position);
                        }
                        if (pos.Count > 0)
                        {
                            sortTarget(pos);
                            targetDist td = pos[0];
                            // Moves to the closest free tile beside the target; the strike happens
                            // on a later turn once canAttack succeeds.
                            bc.execMoveCharacterTo(bs.board[td.tgt], false);
                            thinkLog("found " + pos.Count + " valid attack positions, closest at " + td.dist + " (" + td.tgt + "), moving --- done", true);
                            return false;
                        }
                        else
                        {
                            thinkLog("No attack positions, looking for another target");
                            lastTarget[charid] = -1;
                        }
                    }
                }

            }
            return true;
        }

        /// <summary>
        /// Stores the first candidate, which is the one with the lowest viableTargetList index;
        /// targets must not be empty.
        /// </summary>
        private void selectTarget(int charid, BattleCharacter who,IBattleController bc,List<int> targets)
        {
            // for now, just select the first target
            lastTarget[charid] = targets[0];
        }

        /// <summary>
        /// Collects every viable character this one can already strike in melee from where it
        /// stands, skipping grounded targets, those with a positive oppIgnoreTarget attribute, and
        /// those in horrorList. Returns true after storing one of them in lastTarget.
        /// </summary>
        private bool chooseAdjacentTarget(int charid, BattleCharacter who, IBattleController bc)
        {
            List<int> targets = new List<int>();
            for (int i = 0; i<viableTargetList.Count; i++)
            {
                BattleCharacter ac = viableTargetList[i];
                if (ac.grounded) continue;
                if (ac.chara.attr("oppIgnoreTarget") > 0) continue;
                if (horrorList.Contains(ac.uniqueid)) continue;
                if(who.canAttack(ac, weaponType.melee))
                {
                    targets.Add(i);
                }
            }
            if (targets.Count == 0)
            {
                return false;
            }
            else
            {
                selectTarget(charid, who, bc, targets);
                return true;
            }
        }
        /// <summary>
        /// Gathers the free tiles around every non-grounded, non-horror character in
        /// viableTargetList, prices them by path cost, and moves to the cheapest. It waits when no
        /// tile is reachable.
        /// </summary>
        void chooseAndApproachMeleeTarget(int charid, BattleCharacter who, IBattleController bc)
        {
            thinkLog("Trying to choose and approach a melee target");
            List<targetDist> pos = new List<targetDist>();
            for (int i=0;i<viableTargetList.Count;i++)
            {
                BattleCharacter ac = viableTargetList[i];
                if (ac.grounded) continue;
                // The acting character can appear in viableTargetList when that list points at its
                // own team, so it is excluded here.
                if (ac.uniqueid == who.uniqueid) continue;
                if (horrorList.Contains(ac.uniqueid)) continue; 
                pos.AddRange(findAttackPositions(i));
                
            }
            // An empty list passes through unchanged, which leads to the wait branch.
            findDistances(ref pos, who.position);
            if (pos.Count>0)
            {
                sortTarget(pos);
                targetDist td = pos[0];
                bc.execMoveCharacterTo(bs.board[td.tgt],false);
                // The target is reset so that the next turn chooses again from the new position.
                lastTarget[charid] = -1;
                thinkLog("found "+pos.Count+" valid attack positions, closest at "+td.tgt+" (dist: "+td.dist+"), moving --- done", true);
            }
            else
            {
                thinkLog("No attack positions, waiting --- done", true);
                bc.execWait();
            }

        }

        /// <summary>
        /// Counts how many viable characters could be seen from pos, using the same LOS rule as
        /// chooseLOSTarget. The result depends on who.chosenaction as it is set at call time.
        /// </summary>
        int countLOSTargets(Point pos, BattleCharacter who)
        {
            ActionChoice ac = who.chosenaction;
            int count = 0;
            for (int i = 0; i < viableTargetList.Count; i++)
            {
                BattleCharacter att = viableTargetList[i];
                if (att.grounded) continue;
                if (att.uniqueid == who.uniqueid) continue;
                if (horrorList.Contains(att.uniqueid)) continue;
                Path<Tile> p = bs.calculateLOS(pos, att.position);
                // Line of sight counts only when the traced LOS path ends exactly on the target's
                // tile; a path stopping short is blocked.
                if (p.LastStep.LocationStraight.X == att.position.X && p.LastStep.LocationStraight.Y == att.position.Y)
                {
                    if ((ac == ActionChoice.magic) || (p.TotalCost > 1)) count++; // Has LOS, add it to our personal Targets if LOS really passes through Fields
                }
            }
            return count;
        }

        /// <summary>
        /// Picks the viable character with the cheapest line of sight from the current position and
        /// stores its viableTargetList index in lastTarget. Returns false and leaves lastTarget
        /// untouched when there is none.
        /// </summary>
        bool chooseLOSTarget(int charid, BattleCharacter who, IBattleController bc)
        {
            thinkLog("  chooseLOSTarget: got " + viableTargetList.Count + " viable Targets");
            List<targetDist> losTargets = new List<targetDist>();
            for(int i=0;i<viableTargetList.Count;i++)
            {
                BattleCharacter att = viableTargetList[i];
                if (att.grounded) {
                    thinkLog("  chooseLOSTarget: " + att.chara.shortname + " not viable, grounded");
                    continue;
                }
                if (att.uniqueid == who.uniqueid)
                {
                    continue;
                }
                if (excludedRangedTarget.Contains(att.uniqueid))
                {
                    thinkLog("  chooseLOSTarget: "+att.cname+" not viable, in excluedRangedTarget list");
                    continue;
                }
                if (horrorList.Contains(att.uniqueid))
                {
                    thinkLog("  chooseLOSTarget: " + att.cname + " not viable, in horrorList");
                    continue;
                }
                // For anything other than magic, a cost of 1 (an adjacent target) is excluded, so
                // ranged attacks only consider targets at least two steps away along the LOS path.
                Path<Tile> p = bs.calculateLOS(who.position, att.position);
                if (p.LastStep.LocationStraight.X == att.position.X && p.LastStep.LocationStraight.Y == att.position.Y) {
                    if ((who.chosenaction == ActionChoice.magic) || (p.TotalCost > 1)) losTargets.Add(new targetDist(att.position,p.TotalCost,i));
                }
            }
            if (losTargets.Count > 0)
            {
                sortTarget(losTargets);
                thinkLog("Found " + losTargets.Count + " Enemies with line of sight");
                for (int i = 0; i < 10; i++) //Show only first 10 entries
                {
                    if (i >= losTargets.Count) break;
                    thinkLog(string.Format("Top {0}: Pos{1} / Dist{2} / Targetid{3}: {4}", i + 1, losTargets[i].tgt, losTargets[i].dist,losTargets[i].targetid,viableTargetList[losTargets[i].targetid]));
                }
                // After sorting, index 0 is the nearest visible target.
                lastTarget[charid] = losTargets[0].targetid;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Searches tiles around the character for a spot to move to that gives line of sight to as
        /// many targets as possible while leaving 3 BP for the attack. Returns true once a move is
        /// issued and false when no suitable tile exists.
        /// </summary>
        bool chooseAndApproachLOSAttackPosition(int charid, BattleCharacter who, IBattleController bc)
        {
            thinkLog("trying to Approach for LOS-Attack, origin "+who.position);
            // Example: 8 BP gives maxdist 5; with 3 BP or fewer the search is skipped.
            int maxdist = who.currBP - 3;
            if (maxdist <= 0)
            {
                thinkLog(string.Format("Maximum Distance for approach is {0} (BP left {1}), no LOS-approaching", maxdist,who.currBP));
                return false;
            }
            thinkLog(string.Format("Maximum Distance for approach is {0}", maxdist));
            Dictionary<Point, targetDist> distances = new Dictionary<Point, targetDist>(26);
            // The dictionary includes the origin dummy, so at most 50 real tiles are examined,
            // each costing one path calculation plus one LOS check per viable target.
            int maxnodes = 51; //Line of Sight is quite rare, costing a lot of AP.
            // The origin is added as a dummy so neighbour expansion never queues the starting tile
            // again; it is removed after the search.
            distances.Add(who.position, new targetDist(who.position, 0, -999));
            Queue<Tile> tq = new Queue<Tile>();
            foreach (Tile t in bs.board[who.position].Neighbours)
            {
                if (t.Passable) tq.Enqueue(t);
            }
            while ((distances.Count < maxnodes) && (tq.Count > 0))
            {
                Tile t = tq.Dequeue();
                string msg = "Checking position " + t.LocationStraight;
                // The path cost is calculated before the duplicate check, so a tile that is
                // already known still costs a pathfinding call.
                int dist = findSingleDistance(who.position, t.LocationStraight);
                if (!distances.ContainsKey(t.LocationStraight))
                {
                    if (dist < 9999)
                    {
                        targetDist next = new targetDist(t.LocationStraight, dist, countLOSTargets(t.LocationStraight, who));
                        distances.Add(t.LocationStraight, next);
                        msg = msg + " viable, distance " + dist + ", count " + next.targetid;
                    }
                    else
                    {
                        msg = msg + " NOT viable, distance " + dist + ", already in " + distances.ContainsKey(t.LocationStraight);
                        // Unreachable tiles are stored with cost 9999 and count 0; the cleanup
                        // after the loop drops them.
                        distances.Add(t.LocationStraight, new targetDist(t.LocationStraight, dist, 0));
                        // Not Viable, but we still want to remember it to avoid recalculation
                    }
                }
                thinkLog(msg);
                // Always go at least 2 steps more
                if (dist <= (maxdist + 2))
                {
                    // Check Neighbours for unchecked fields if still in range
                    foreach (Tile tn in t.Neighbours)
                    {
                        // Tiles reached at up to maxdist + 2 are expanded, so tiles slightly
                        // beyond the budget can still enter the dictionary. tq.Contains is a
                        // linear scan of the queue.
                        if ((!tq.Contains(tn)) && !distances.ContainsKey(tn.LocationStraight) && tn.Passable) tq.Enqueue(tn);
                    }
                }
            }
            distances.Remove(who.position); // Delete the dummy
            //Delete unreachable points
            List<Point> unreachable = new List<Point>();
            foreach (Point pt in distances.Keys)
            {
                // Tiles with no path or with zero visible targets cannot serve as an attack
                // position, so they are dropped.
                if ((distances[pt].dist == 9999) || (distances[pt].targetid == 0)) unreachable.Add(pt);
            }
            foreach (Point pt in unreachable)
            {
                distances.Remove(pt);
            }
            if (distances.Count == 0)
            {
                thinkLog("did NOT find any viable fields to approach to, cancelling LOS-approach");
                return false;
            }
            thinkLog("found " + distances.Count + " viable fields");
            List<targetDist> tpos = new List<targetDist>();
            tpos.AddRange(distances.Values);
            // Tiles within maxdist sort first, ordered by more visible targets and then by lower
            // cost; tiles beyond maxdist go last in no particular order. Example with maxdist 5: A
            // (cost 3, 2 targets), B (cost 2, 1 target), C (cost 6, 3 targets) sort as A, B, C.
            tpos.Sort((a, b) =>
            {
                //Ignore distance above maximum
                if (a.dist > maxdist)
                {
                    return (b.dist > maxdist) ? 0 : 1;
                }
                if (b.dist > maxdist) return -1;
                if (a.targetid == b.targetid) return a.dist.CompareTo(b.dist); //The Amount of LOS-Targets is the same, smaller distance wins. (= only out of range move)
                return b.targetid.CompareTo(a.targetid); // More Targets wins
            }
            );
            for (int i = 0; i < 10; i++) //Show only first 10 entries
            {
                if (i >= tpos.Count) break;
                thinkLog(string.Format("Top {0}: Pos{1} / Dist {2} / Targets {3}", i + 1,tpos[i].tgt,tpos[i].dist,tpos[i].targetid));
            }
            // When every remaining tile lies beyond maxdist, tpos[0] is one of those tiles and the
            // character is still sent toward it.
            targetDist td = tpos[0];
            thinkLog("found at least one field to move to " + td.tgt + ", do it", true);
            bc.execMoveCharacterTo(bs.board[td.tgt], false);
            return true;
        }

        /// <summary>
        /// Fires at the stored LOS target. For NPCs the current weapon is set first: the shooting
        /// weapon when shooting ammo is left, otherwise the throwing weapon. With fewer than 3 BP
        /// it waits.
        /// </summary>
        private void executeRangedAttack(int charid, BattleCharacter who, IBattleController bc)
        {
            BattleCharacter lt = viableTargetList[lastTarget[charid]];
            string msg = "Target " + lt.cname + " is in LOS, attacking ranged";
            who.chosenaction = ActionChoice.ranged;
            if (who.isnpc)
            {
                
                if (who.npc.ammoshoot > 0) {
                    who.npc.currentWeapon = weaponType.ranged;
                }
                else
                {
                    who.npc.currentWeapon = weaponType.throwing;
                }
            }
            if (who.currBP >= 3)
            {
                msg = msg + ", got enough BP, attacking ranged --- done";
                bc.execAttackCharacterAt(lt);
            }
            else
            {
                msg = msg + ", not enough BP, waiting --- done";
                bc.execWait();
            }
            thinkLog(msg, true);
        }

        /// <summary>
        /// Looks for a pair of target and spell that the character can use now. On success it
        /// leaves the spell name in who.selSpell and the target index in lastTarget[charid]. Player
        /// characters use their class's AI spell list with their own magic skills. NPCs use every
        /// spell of their magic class, in random order.
        /// </summary>
        bool hasViableMagicalTarget(BattleCharacter who, IBattleController bc)
        {
            int charid = teamList.IndexOf(who);

            // Stays null when a player's class defines no AI spell list; the check below then
            // returns false.
            string[] spells = null;
            SerializableStringDictionary<MagicSkill> mskills = null;
            thinkLog("Checking for viable Magical target");
            if (!who.isnpc)
            {
                spells = who.pc.klasse.viableAIspells;
                
                if (spells != null)
                {
                    thinkLog("  Viable AI Spells for class " + who.pc.klasse.id + " = " + spells.JoinToString(", "));
                }
                else
                {
                    thinkLog("  Viable AI Spells for class " + who.pc.klasse.id + " empty");
                }
                    mskills = who.pc.magicskills;
            }
            else
            {
                thinkLog("  trying to retrieve NPC magic class "+who.npc.def.mclass);
                mskills = GlobalSettings.magic.getClass(who.npc.def.mclass);
                thinkLog("  Number of Spells available: "+mskills.Count);
                List<string> shuffle = new List<string>(mskills.Count);
                shuffle.AddRange(mskills.Keys); // Only Use Spells which are added to this class.
                thinkLog("  Adding keys to Spell-List: "+mskills.Keys.JoinToString(", "));
                // Shuffling the key list gives NPCs a random spell preference on each call,
                // because the first spell that passes all checks wins.
                shuffle.Shuffle();
                thinkLog("  Shuffled order: "+shuffle.JoinToString(", "));
                spells = shuffle.ToArray();
            }
            if ((spells == null)||(spells.Length == 0))
            {
                thinkLog("  No Spells available");
                return false;
            }
            // An empty selSpell marks "nothing chosen"; both loops and the return value test for
            // it.
            who.selSpell = "";
            bool strictCheck = true;
            bool foundTargetSpell = false;
            // Runs at most two passes. The first pass is strict and skips targets that already
            // carry a possession or badspell effect. When it finds nothing, the second pass
            // repeats the search without that rule.
            while (true)
            {
                // Each call returns the nearest remaining LOS target. A target that no spell fits
                // is added to excludedRangedTarget, so the next call returns the next-nearest one,
                // until none are left.
                while (chooseLOSTarget(charid, who, bc)) //Of more than one possible target
                {
                    BattleCharacter lt = viableTargetList[lastTarget[charid]];
                    int d = bs.calculateDistance(who.position, lt.position);
                    thinkLog("  Checking " + lt.cname + " as a magical Target, distance " + d);
                    int ae = who.chara.attr("cAE");
                    foreach (string s in spells)
                    {
                        if (mskills.ContainsKey(s))
                        {
                            MagicSkill ms = mskills[s];
                            // A spell skill value below -5 rules the spell out; -5 itself is
                            // allowed.
                            if (ms.val < -5)
                            {
                                thinkLog(string.Format("  Possible Spell {0} has value {1}, but needs -5", s, ms.val));
                                continue;
                            }
                            // Example: a spell with range 4 against a target at distance 6 is
                            // skipped.
                            if (ms.range < d)
                            {
                                thinkLog(string.Format("  Possible Spell {0} only has range of {1}", s, ms.range));
                                continue;
                            }
                            // The check uses the cost at setting 0 against the current cAE;
                            // variable settings are not priced here.
                            int cost = ms.calculateCost(0);
                            if (cost > ae)
                            {
                                thinkLog(string.Format("  Possible Spell {0} has a base cost of {1}AE, but cAE only is {2}", s, cost, ae));
                                continue;
                            }
                            if (strictCheck)
                            {
                                if (lt.chara.hasDurableEffectOfType(DurableEffectBase.Type.possession))
                                {
                                    thinkLog(string.Format("  Target already has a possession effect, skipping for now"));
                                    continue;
                                }
                                if (lt.chara.hasDurableEffectOfType(DurableEffectBase.Type.badspell))
                                {
                                    thinkLog(string.Format("  Target already has a badspell effect, skipping for now"));
                                    continue;
                                }
                            }
                            thinkLog("  Possible Spell " + s + " chosen");
                            
                            who.selSpell = s;
                            
                            if (s == "ignifaxius")
                            {
                                // The strength setting is random between 1 and min(cAE/4, skill
                                // value). Example: cAE 20 and skill 7 give min(5,7) = 5, and
                                // Unity's exclusive upper bound yields 1 to 5.
                                int settingcost = Math.Min(ae / 4, ms.val);
                                who.selSpellSetting = UnityEngine.Random.Range(1, settingcost + 1);
                                thinkLog("  Ignifaxius setting " + who.selSpellSetting + " chosend");
                            }
                            // The first spell that passes all checks is taken, so the order of the
                            // spell array decides the choice.
                            break;
                        }
                        thinkLog("  Possible Spell " + s + " not found in mslist");
                        continue;
                    }
                    if (who.selSpell == "")
                    {
                        thinkLog("  Excluding Character " + lt.chara.shortname + " for this round as viable target");
                        excludedRangedTarget.Add(lt.uniqueid); //Exclude this target, no spell is availabe against it
                    } 
                    else
                    {
                        foundTargetSpell = true;
                        break;
                    }
                    //check another target
                }
                // The exclusions are cleared after each pass so the relaxed pass, and the later
                // chooseLOSTarget call in think, can see every target again.
                excludedRangedTarget.Clear();
                if (!foundTargetSpell) // We didn't find a spell at all for the possible targets, ignore strict cast and look for normal casts
                {
                    if (strictCheck) //If there are more checks which can be bypassed
                    {
                        strictCheck = false;
                        continue; // Retry all these spell choices, without the strict rules
                    }
                }
                break;
            }
            thinkLog((who.selSpell != "")?"  Found a target":"  Did not find a target");
            return (who.selSpell != "");
        }

        /// <summary>
        /// Casts who.selSpell at the stored target. If the cast throws, the exception is logged and
        /// the character waits, so the turn still ends with a controller command. With fewer than 3
        /// BP it waits.
        /// </summary>
        private void executeCastSpell(int charid, BattleCharacter who, IBattleController bc)
        {
            BattleCharacter lt = viableTargetList[lastTarget[charid]];
            string msg = "Target " + lt.cname + " is in LOS, attacking magically";
            who.chosenaction = ActionChoice.magic;
            if (who.currBP >= 3)
            {
                msg = msg + $", got enough BP, attacking by Magic {who.selSpell} (Setting {who.selSpellSetting}) --- done";
                try
                {
                    bc.execCastSpellAt(lt);
                }
                catch (RPGException e)
                {
                    msg += $"RPGException casting spell '{who.selSpell}': {e.Message}, waiting for now";
                    bc.execWait();
                }
                catch (Exception e)
                {
                    msg += $"General Exception casting spell '{who.selSpell}', waiting: {e}";
                    bc.execWait();
                }
            }
            else
            {
                msg = msg + ", not enough BP, waiting --- done";
                bc.execWait();
            }
            thinkLog(msg, true);
        }
        /// <summary>
        /// Decides and issues one action for who and always returns null; the IEnumerator return
        /// type carries no steps. The gates run in a fixed order: team membership, grounded or
        /// unable to act, too few BP, flight. Only then are the attack mode and target chosen.
        /// </summary>
        public IEnumerator think(BattleCharacter who, IBattleController bc, string teamname)
        {
            excludedRangedTarget.Clear();
            horrorList.Clear();
            // horrorList is rebuilt on every call from the character's current effects, so
            // characters it is afraid of drop out of every target search this turn.
            horrorList.AddRange(who.chara.getEffectList("horriphobus_origin"));
            thinkLog("Starting to Think for " + who.chara.shortname + " ID " + who.uniqueid + ", current BP " + who.currBP);
            // The team index locates this character's lastTarget slot; a character not in teamList
            // just waits.
            int charid = teamList.IndexOf(who);
            if (charid == -1)
            {
                thinkLog(who.cname + " is not on AI team " + teamname + ", waiting", true);
                bc.execWait();
                return null;
            }

            // Check if Character is grounded, remove from list if true
            if (!checkGrounded(charid,who,bc))
                return null;
            // The escape check runs after the BP check, so a character with 0 or 1 BP waits
            // instead of fleeing.
            if (!checkCanDoSomething(charid, who, bc))
                return null;
            if(!checkEscaping(charid,who,bc))
                return null;

            // Normally the targets are the opponents. A positive bannbaladin attribute points the
            // list at the AI's own team, so the same target searches then pick allies.
            viableTargetList = opponentList;
            if (who.chara.attr("bannbaladin") > 0)
            {
                thinkLog("Inverting List of viable Targets because of bannbaladin effect");
                viableTargetList = teamList;
            }

            // Melee is the fallback; each branch below overrides it when a better mode applies.
            cAttackType usedAT = weaponType.melee;
            if (who.isnpc) //Npcs decide automatically between magic, ranged or melee, biased on available weapon / spells
            {
                // Order of preference for NPCs: magic when possible and a target is found (cAE
                // above 5), then shooting ammo, then throwing ammo, then melee. The magic test
                // already stores the spell and the target.
                if (who.chara.canDoMagic && who.chara.attr("cAE") > 5 && hasViableMagicalTarget(who, bc)) // He reads the Spell Target in the call
                {
                    thinkLog("choosing Magic as means of attack, spell " + who.selSpell);
                    usedAT = weaponType.magic;
                    who.chosenaction = ActionChoice.magic;
                }
                else if (who.npc.ammoshoot > 0)
                {
                    thinkLog("choosing Ranged as means of attack");
                    usedAT = weaponType.ranged;
                    who.chosenaction = ActionChoice.ranged;
                }
                else if (who.npc.ammothrow > 0)
                {
                    thinkLog("choosing throwing as means of attack");
                    usedAT = weaponType.throwing;
                    who.chosenaction = ActionChoice.ranged;
                }
                else
                {
                    thinkLog("choosing melee as means of attack "+who.chara.canDoMagic+"/"+who.chara.attr("cAE")+"/"+who.npc.ammoshoot+"/"+who.npc.ammothrow);
                    who.chosenaction = ActionChoice.melee;
                }
            }
            else
            {
                // Player characters default to melee and switch to magic when allowed and a target
                // exists, or to ranged when isRanged is set; they have no throwing branch.
                who.chosenaction = ActionChoice.melee;
                PlayerCharacter pc = who.pc;
                if(pc!=null)
                {                
                    if (UseMagic && pc.canDoMagic && pc.attr("cAE") > 5 && hasViableMagicalTarget(who, bc)) // He reads the Spell Target in the call
                    {
                        thinkLog("choosing Magic as means of attack");
                        usedAT = weaponType.magic;
                        who.chosenaction = ActionChoice.magic;
                    }
                    else if (who.isRanged)
                    {
                        thinkLog("choosing Ranged as means of attack");
                        usedAT = weaponType.ranged;
                        who.chosenaction = ActionChoice.ranged;
                    }
                }
            }
            // Melee: strike an adjacent target when there is one, otherwise walk toward the
            // nearest free tile beside any target.
            if (usedAT == weaponType.melee)
            {
                thinkLog("trying to attack adjacent target");
                if (chooseAdjacentTarget(charid, who, bc))
                {
                    executeAttack(who, bc);
                }
                else
                {
                    thinkLog("No adjacent Target found, approaching");
                    chooseAndApproachMeleeTarget(charid, who, bc);
                }
                    return null;
            }
            else
            {
                thinkLog("trying to find target in LOS");
                // Ranged and magic both need a visible target; this call also overwrites
                // lastTarget with the nearest visible one.
                if (chooseLOSTarget(charid, who, bc))
                {
                    thinkLog("Found at least one");
                    if (usedAT != weaponType.magic)
                    {
                        if (who.isnpc)
                        {
                            executeRangedAttack(charid, who, bc);
                        }
                        else
                        {
                            string errorMessage = "";
                            // A player character only fires when a weapon is in hand and
                            // checkWeaponReady raises no RPGException. Otherwise it tries to equip
                            // a melee weapon and spends the turn waiting.
                            bool weaponReadyForAttack = CheckWeaponReady(who, out errorMessage);
                            bool hasWeaponInHand = CheckHasWeapon(who);
                            if (hasWeaponInHand && weaponReadyForAttack)
                            {
                                executeRangedAttack(charid, who, bc);
                            }
                            else
                            {
                                RequestSwitchCurrentWeaponToMelee(who.pc, who);
                                bc.execWait();
                                return null;
                            }
                        }
                    }
                    else
                    {
                        executeCastSpell(charid, who, bc);
                    }
                    return null;
                }
                else
                {
                    // With no target in sight, the character first tries to move to a tile with
                    // line of sight and falls back to approaching for melee.
                    if (chooseAndApproachLOSAttackPosition(charid, who, bc))
                    {
                        return null;
                    }
                    else
                    {
                        chooseAndApproachMeleeTarget(charid, who, bc);
                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// Scans the inventory slots whose keys start with "inventory" for weapons of the listed
        /// skills and for empty slots. It moves the first such weapon that moves without error into
        /// the "weapon" slot. If none does, it moves the item in "weapon" into the first empty
        /// slot, leaving the character empty-handed.
        /// </summary>
        private void RequestSwitchCurrentWeaponToMelee(PlayerCharacter playerCharacter, BattleCharacter battleCharacter)
        {
            List<string> meleeWeaponSlots = new List<string>();
            List<string> emptySlots = new List<string>();

            foreach (KeyValuePair<string, Item> item in playerCharacter.inventory)
            {
                if (item.Key.StartsWith("inventory"))
                {
                    if (item.Value != null)
                    {
                        WeaponDefinition w = item.Value.baseitem as WeaponDefinition;
                        if (w != null)
                        {
                            // The skill list includes "wurfwaffen", so a throwing weapon also
                            // counts as a candidate here.
                            if (w.skill == "hiebwaffen" || w.skill == "stichwaffen" || w.skill == "schwerter" || w.skill == "aexte"
                                || w.skill == "speere" || w.skill == "zweihaender" || w.skill == "wurfwaffen")
                            {
                                meleeWeaponSlots.Add(item.Key);
                            }
                        }
                    }
                    else
                    {
                        emptySlots.Add(item.Key);
                    }
                }
            }
            bool changedWeapom = false;
            foreach(string s in meleeWeaponSlots)
            {
                changedWeapom = TryChangeWeapon(playerCharacter, battleCharacter, s, "weapon");
                if (changedWeapom)
                {
                    break;
                }
            }

            if (!changedWeapom)
            {
                if (emptySlots.Count > 0)
                {
                    // This fallback runs only when no listed weapon could be equipped, and only
                    // when there is an empty slot to receive the current item.
                    TryChangeWeapon(playerCharacter, battleCharacter, "weapon", emptySlots[0]);
                }
            }

        }

        /// <summary>
        /// Moves the item in oldpos to newpos. Returns true when moveInventoryItem raises no
        /// RPGException, and then raises OnWeaponChanged. Other exception types propagate to the
        /// caller.
        /// </summary>
        private bool TryChangeWeapon(PlayerCharacter playerCharacter,BattleCharacter battleCharacter, string oldpos, string newpos)
        {
            bool success = false;
            string sBasePositionWeapon = oldpos;
            string sDefaultInventorySlot = newpos;
            try
            {
                playerCharacter.moveInventoryItem(sBasePositionWeapon, sDefaultInventorySlot);
                success = true;
                UnityEngine.Debug.Log("Attempted to swap ranged weapon with non ranged for character " + playerCharacter.shortname + ". Success = " + success);
                if (success && OnWeaponChanged != null)
                {
                    OnWeaponChanged(battleCharacter);
                }
            }
            catch (RPGException ex)
            {
                UnityEngine.Debug.Log("Caught exception while trying to swap ranged weapon with non ranged for character " + playerCharacter.shortname + ". Exception: " + ex);
            }
            return success;
        }

        /// <summary>
        /// Static helper that passes the question to the attacker's own canAttack check without a
        /// weapon type.
        /// </summary>
        public static bool CheckCanAttack(BattleCharacter attacker, BattleCharacter defender)
        {
            return attacker.canAttack(defender);
        }

        /// <summary>
        /// Requires more than 2 cAE, a lower threshold than the more-than-5 rule think uses before
        /// searching for spells.
        /// </summary>
        public static bool CheckCanDoMagic(BattleCharacter attacker)
        {
            return attacker.chara.canDoMagic && attacker.chara.attr("cAE") > 2;
        }

        /// <summary>
        /// Turns an RPGException from checkWeaponReady into false and passes its message out; other
        /// exceptions propagate.
        /// </summary>
        public static bool CheckWeaponReady(BattleCharacter attacker, out string errorMessage)
        {
            bool weaponReadyForAttack = true;
            errorMessage = "";
            try
            {
                attacker.checkWeaponReady();
            }
            catch (RPGException e)
            {
                weaponReadyForAttack = false;
                errorMessage = e.Message;
            }
            return weaponReadyForAttack;
        }

        public static bool CheckHasWeapon(BattleCharacter attacker)
        {
            return attacker.HasWeaponInHand();
        }

        /// <summary>
        /// Mirrors the 3-BP minimum used before every attack and cast in this class.
        /// </summary>
        public static bool CheckMovementPoints(BattleCharacter attacker)
        {
            if (attacker.currBP < 3)
            {
                return false;
            }
            return true;
        }

        private bool CheckLineOfSight(BattleCharacter attacker, BattleCharacter defender)
        {
            return CheckLineOfSight(attacker, defender, bs);
        }

        /// <summary>
        /// Same LOS rule as the target searches, without the minimum-distance condition: true when
        /// the traced path ends on the defender's tile.
        /// </summary>
        public static bool CheckLineOfSight(BattleCharacter attacker, BattleCharacter defender, BattleState bs)
        {
            Point pt = defender.position;
            Path<Tile> p = bs.calculateLOS(attacker.position, pt);
            if (p.LastStep.LocationStraight.X != pt.X || p.LastStep.LocationStraight.Y != pt.Y)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Uses the squared straight-line offset. Orthogonal neighbours give 1 and are rejected; a
        /// diagonal neighbour gives 2 and counts as ranged distance for a ranged attacker.
        /// </summary>
        public static bool CheckDistanceRanged(BattleCharacter attacker, BattleCharacter defender)
        {
            UnityEngine.Vector2 x = new UnityEngine.Vector2((float)attacker.position.X - (float)defender.position.X, (float)attacker.position.Y - (float)defender.position.Y);
            return attacker.isRanged && x.sqrMagnitude > 1;
        }

        /** only applicable when not weaponless */
        public static bool CheckDistanceMelee(BattleCharacter attacker, BattleCharacter defender)
        {
            // Exactly 1 holds only for the four orthogonal neighbours, matching the tiles that
            // findAttackPositions offers; diagonal neighbours do not qualify.
            UnityEngine.Vector2 x = new UnityEngine.Vector2((float)attacker.position.X - (float)defender.position.X, (float)attacker.position.Y - (float)defender.position.Y);
            return !attacker.isRanged && x.sqrMagnitude == 1;
        }
    }
}
