/*
 * Holds the whole state of a grid battle: tiles keyed by point, every combatant in chars, an
 * initiative queue of indices into chars, the XP earned so far and the weapons used. Setup goes
 * initializeBoard first, then initializeChars and initializeOpps, both of which throw if the board
 * is missing. initializeAI then registers the characters with the two BattleAI sides. During play,
 * rollInitiative and advanceIni drive the turn order and release delayed monsters from
 * MonsterSpawnQueue. calculateAttack and calculateSpell resolve actions and leave their outcome in
 * the catk* fields for the caller to read, and after the battle awardxp and postBattleHandling
 * apply XP and weapon wear.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using PRIVIVAN;
using System.IO;
using System.Xml.Serialization;

namespace PRIVIVAN.Model
{
	/// <summary>
	/// Fields marked XmlIgnore (board, start positions, last-action results, spawn) are not written
	/// by XmlSerializer and must be rebuilt after loading; doLoad only re-registers the loaded
	/// characters with the AIs.
	/// </summary>
	public class BattleState : ISaveLoad
	{
		/// <summary>
		/// Keyed by each tile's LocationStraight; lookups elsewhere build new Point objects, so
		/// they match through Point's Equals and GetHashCode.
		/// </summary>
		[XmlIgnore]
		public Dictionary<Point, Tile> board;
		/// <summary>
		/// Monsters whose startin is above 1 wait here until rollInitiative reaches their round, or
		/// until the enemy side runs low.
		/// </summary>
		public List<FightMonster> MonsterSpawnQueue { get; set; }
		[XmlIgnore]
		public List<Point> startposition;
		[XmlIgnore]
		public int startposRadius;
		/// <summary>
		/// Tiles used as spawn points for reinforcements when onEscapeFields is true.
		/// </summary>
		public List<Point> escape;

		public string arenaname;

		/// <summary>
		/// Characters are only ever added here, never removed, so the indices stored in
		/// initiativequeue keep pointing at the same character.
		/// </summary>
		public List<BattleCharacter> chars;
		public int round;
		/// <summary>
		/// Indices into chars in acting order; entry 0 is the character whose turn it is (see
		/// curChar).
		/// </summary>
		public List<int> initiativequeue;
		/// <summary>
		/// Sum of the AP granted by handleNPCDeath; awardxp pays it out on victory.
		/// </summary>
		public int xp;
		public int avgPartyLevel;

		public ItemSet loot;
		[XmlIgnore]
		public Point boardsize {get; private set;}
		[XmlIgnore]
		public string catkResult;
		[XmlIgnore]
		public int catkDamage;
		[XmlIgnore]
		public int catkSpecial;
		[XmlIgnore]
		public string catkNoDamageReason = "";
		[XmlIgnore]
		public bool catkDidBlock;
		[XmlIgnore]
		public BattleResult result;

		public BattleAI npcai;
		public BattleAI pcai;

		/// <summary>
		/// Incremented for each created character so that every uniqueid differs.
		/// </summary>
		public int uniqueidcounter;

		public event Action OnSupplyEnemiesSpawned;
		public event Action OnWeaponBroken;

		/// <summary>
		/// Null until chosen; initializeOpps compares the NPC start against it to keep the two
		/// sides apart when several start positions exist.
		/// </summary>
		private Point startposPC;
		private Point startposNPC;

		/// <summary>
		/// One entry per character shortname and item, kept unique by addUsedWeapon;
		/// postBattleHandling rolls wear for each entry.
		/// </summary>
		public List<usedWeap> weaponsUsed;
		[XmlIgnore]
		public BattleCharacter spawn;

		/// <summary>
		/// Set when a critical fail or a spawn can change the turn order; advanceIni resorts the
		/// queue before moving on.
		/// </summary>
		public bool queueNeedResort;

		/// <summary>
		/// Start positions stay null so that the first initializeChars or initializeOpps call draws
		/// them at random.
		/// </summary>
		public BattleState()
		{
			this.chars = new List<BattleCharacter>();
			this.loot = new ItemSet();
			this.pcai = new BattleAI();
			this.npcai = new BattleAI();
			xp = 0;
			this.uniqueidcounter = 0;
			this.round = 0;
			this.avgPartyLevel = 1;

			startposPC = null;
			startposNPC = null;

			this.weaponsUsed = new List<usedWeap>();
			this.MonsterSpawnQueue = new List<FightMonster>();
		}

		public void doSave()
		{
		}

		public void doLoad()
		{
			initializeAI();
		}

		/// <summary>
		/// Builds the lookup and derives boardsize as one past the largest X and Y seen; e.g. tiles
		/// reaching (9,4) give a size of (10,5). A duplicate location makes Dictionary.Add throw.
		/// </summary>
		public void initializeBoard(Tile[] tiles)
		{
			board = new Dictionary<Point, Tile>(tiles.Length);
			Point minmaxsize = new Point(0, 0);
			foreach (Tile t in tiles)
			{
				board.Add(t.LocationStraight, t);
				if (t.LocationStraight.X + 1 > minmaxsize.X)
				{
					minmaxsize.X = t.LocationStraight.X + 1;
				}

				if (t.LocationStraight.Y + 1 > minmaxsize.Y)
				{
					minmaxsize.Y = t.LocationStraight.Y + 1;
				}
			}
			this.boardsize = minmaxsize;
		}

		/// <summary>
		/// Needs the board. A forced index picks that start position directly; otherwise it redraws
		/// at random until a PC start is set that differs from an already chosen NPC start. Only
		/// PCs that can act, or that carry the spectator effect, are placed.
		/// </summary>
		public void initializeChars(List<PlayerCharacter> pcs, int forcestartpos = -1)
		{
			if (board == null)
			{
				throw new MissingReferenceException("Board uninitialized!");
			}

			if (forcestartpos != -1)
			{
				startposPC = startposition[forcestartpos];
			}
			else
			{
				while(startposPC == null || (startposPC != null && startposNPC != null && startposPC.X == startposNPC.X && startposPC.Y == startposNPC.Y))
				{
					startposPC = startposition[UnityEngine.Random.Range(0,startposition.Count)];
				}
			}

			string logString = "Current Board contains: \n";
			foreach(Point p in board.Keys)
			{
				logString += p + " ";
			}
			Debug.LogWarning(logString);
			
			int sumlevel = 0;
			foreach (PlayerCharacter pc in pcs)
			{
				if (pc.canAct || pc.hasDurableEffect("endbattle_spectator"))
				{	
					sumlevel += pc.EffectiveLevel;
					pc.escaped = false;
					BattleCharacter bc = new BattleCharacter(pc);
					// Forwards each character's weapon-break event to this state's OnWeaponBroken.
					bc.OnWeaponBroken += OnWeaponBrokenCallback;
					bc.teamnpc = false;
					bc.uniqueid = uniqueidcounter++;
					Point tryStartPos = GenerateRandomSpawnPos(startposPC, startposRadius, bc.cname);
					bc.setPosition(tryStartPos, board);
					
					this.chars.Add(bc);
					
				}
			}
			// Divides by every PC passed in, including those skipped above; e.g. levels 4 and 6
			// plus one skipped PC give round(10/3) = 3.
			avgPartyLevel = Mathf.RoundToInt(sumlevel * 1f / pcs.Count);
		}
		/// <summary>
		/// The retry loop reads startposPC once an NPC start is set, so initializeChars is expected
		/// to run first. The loop only avoids a shared start when more than one position exists.
		/// Monsters with startin of 1 or less spawn now, the rest are queued.
		/// </summary>
		public void initializeOpps(List<FightMonster> npcs, int forcestartpos = -1)
		{
			if (board == null)
			{
				throw new MissingReferenceException("Board uninitialized!");
			}

			if (forcestartpos != -1)
			{
				startposNPC = startposition[forcestartpos];
			}
			else
			{
				while(startposNPC == null || (startposNPC != null && startposition.Count > 1 && startposPC.X == startposNPC.X && startposPC.Y == startposNPC.Y))
				{
					startposNPC = startposition[UnityEngine.Random.Range(0,startposition.Count)];
				}
			}
			
			foreach (FightMonster fightMonster in npcs)
			{
				if (fightMonster.startin <= 1)
				{
					SpawnFightMonster(fightMonster);
				}
				else
				{
					Debug.Log("Adding monster (id: " + fightMonster.monsterid + ") to delayed spawn queue. spawnRound: " + fightMonster.startin);
					MonsterSpawnQueue.Add(fightMonster);
				}
			}
		}

		/// <summary>
		/// Builds and initialises the monster, places it around startposNPC (or on an escape tile),
		/// then adds it to chars and to both AIs. A failed placement throws RPGException before the
		/// character reaches chars or the AIs.
		/// </summary>
		void SpawnFightMonster(FightMonster fightMonster, bool onEscapeFields = false)
		{
				NonPlayerCharacter npc = new NonPlayerCharacter();
				npc.monsterid = fightMonster.monsterid;
				npc.IsDebugNPC = fightMonster.IsDebugMonster;
				npc.initMonster();
				MCPIF.LogDiceroll(string.Format("Created new Monster: {0} ({1}): LE {2}/{5} AE {3}/{6} MU {4}", 
				                                npc.shortname,
				                                npc.monsterid,
				                                npc.attr("LE", false),
				                                npc.attr("AE", false),
				                                npc.attr("MU", false),
				                                npc.attr("cLE", false),
				                                npc.attr("cAE", false)),
				                  ConsoleLogType.general);

				BattleCharacter bc = new BattleCharacter(npc);
				bc.uniqueid = uniqueidcounter++;
				bc.teamnpc = true;
				Point tryStartPos = GenerateRandomSpawnPos(startposNPC, startposRadius, bc.cname, onEscapeFields);
				bc.setPosition(tryStartPos, board);
				chars.Add(bc);

				AddBattleCharacterToAI(bc);
		}

		/// <summary>
		/// Catches RPGException so a blocked spawn is logged and the battle goes on.
		/// </summary>
		void SpawnFightMonsterSafe(FightMonster fightMonster, bool onEscapeFields = false)
		{
			try
			{
				SpawnFightMonster(fightMonster, onEscapeFields);
			}
			catch(RPGException ex)
			{
				Debug.LogError("Failed to spawn monster (id: ). Exception: " + ex.ToString());
			}
		}

		/// <summary>
		/// Makes up to 100 random draws and returns the first one that lies on the board and is
		/// passable. In normal mode each coordinate is drawn from the inclusive square around the
		/// centre, since Random.Range's int maximum is exclusive; e.g. centre (5,5) with radius 2
		/// gives 3..7. In escape mode it picks a random escape tile, falling back to the square
		/// when escape is empty. If every draw fails it logs each rejected field and throws
		/// RPGException.
		/// </summary>
		Point GenerateRandomSpawnPos(Point startPosCenter, int radius, string characterLogName, bool onEscapeFields = false)
		{
			bool success = false;
			int tries = 100;
			// The same Point is reused and mutated each try, and it is the object returned on
			// success.
			Point outpt = new Point(0,0);
			string logMessages = "";
			while (!success && tries > 0)
			{
				tries--;
				if (onEscapeFields && escape.Count > 0)
				{
					Point escpt = escape[UnityEngine.Random.Range(0, escape.Count)];
					outpt.X = escpt.X;
					outpt.Y = escpt.Y;
				}
				else
				{
					outpt.X = UnityEngine.Random.Range(startPosCenter.X - radius, startPosCenter.X + radius + 1);
					outpt.Y = UnityEngine.Random.Range(startPosCenter.Y - radius, startPosCenter.Y + radius + 1);
				}
				
				
				if (board.ContainsKey(outpt) && board[outpt].Passable)
				{
					success = true;
				}
				else if (!board.ContainsKey(outpt))
				{
					logMessages += "Field " + outpt + " not on the board for " + characterLogName + "\n";
				}
				else
				{
					logMessages += "Field " + outpt + " impassable or nonexist for " + characterLogName + ": " + board[outpt].hasCharacter + " / " + board[outpt].hasObstacle + "\n";
				}
			}

			if (!success)
			{
				Debug.LogError("Passing log: \n" + logMessages);
				throw new RPGException("No start position found with " + startPosCenter + " / " + radius);
			}

			return outpt;
		}
		/// <summary>
		/// In exact mode the tile itself must be on the board and passable, or it throws. In search
		/// mode it scans whole squares of growing radius in x-major order, skipping the tile whose
		/// hash code equals startpos's, and takes the first passable one. safetylock counts
		/// rejected tiles across all rings and is only checked between rings.
		/// </summary>
		private void setCharacterPosition(BattleCharacter bc, Point startpos, bool findaroundpoint = false)
		{
			if (!findaroundpoint)
			{
				if (board.ContainsKey(startpos) && board[startpos].Passable)
				{
					bc.position = startpos;
				}
					else
				{
					throw new RPGException("Start Position " + startpos + " is occupied, no spawn of " + bc.chara.shortname + " possible");
				}

			}
			else
			{
				int radius = 1;
				bool success = false;
				int safetylock = 100;
				while (!success && safetylock > 0)
				{
					for(int x = startpos.X - radius; x <= startpos.X + radius; x++)
					{
						for(int y = startpos.Y - radius; y <= startpos.Y + radius; y++)
						{
							Point tryp = new Point(x,y);
							if (tryp.GetHashCode() == startpos.GetHashCode())
							{
								continue;
							}
							if(board.ContainsKey(tryp) && board[tryp].Passable)
							{
								bc.position = tryp;
								success = true;
								break;
							}
							safetylock--;
						}
						if (success)
						{
							break;
						}
					}
					if(success)
					{
						break;
					}
					radius++;
				}
				if (!success)
				{
					throw new RPGException("Start Position " + startpos + " searched until radius " + radius + ", all occupied, no spawn of " + bc.chara.shortname + " possible");
				}
			}
		}

		/// <summary>
		/// Creates a monster mid-battle on the given team, registering it by teamnpc rather than
		/// isnpc, and rolls its initiative at once. It is not put into initiativequeue here; a
		/// later resortIniQueue or rollInitiative adds it. A failed placement throws before the
		/// monster is added.
		/// </summary>
		public BattleCharacter spawnNewMonster(int monsterid, Point startpos, bool teamnpc, bool findaroundpoint = false)
		{
			NonPlayerCharacter npc = new NonPlayerCharacter();
			npc.monsterid = monsterid;
			npc.initMonster();
			BattleCharacter bc = new BattleCharacter(npc);
			bc.uniqueid = uniqueidcounter++;
			bc.teamnpc = teamnpc;

			setCharacterPosition(bc, startpos, findaroundpoint);
			
			MCPIF.LogDiceroll(string.Format("Added new Monster: {0} ({1}): LE {2}/{5} AE {3}/{6} MU {4}",
			                                npc.shortname,
			                                npc.monsterid,
			                                npc.attr("LE", false),
			                                npc.attr("AE", false),
			                                npc.attr("MU", false),
			                                npc.attr("cLE", false),
			                                npc.attr("cAE", false)),
			                  ConsoleLogType.general);
			
			this.chars.Add(bc);
			
			if (teamnpc)
			{
				npcai.addTeamMember(bc);
				pcai.addOpponent(bc);
			}
			else
			{
				pcai.addTeamMember(bc);
				npcai.addOpponent(bc);
			}
			
			bc.rollIni();
			
			return bc;
		}

		/// <summary>
		/// Rolls initiative for all characters on board.
		/// </summary>
		public void rollInitiative()
		{
			this.round++;
			foreach (BattleCharacter bchar in this.chars)
			{
				bchar.chara.runEffectExpiration();
				if (bchar.NeedOccupationUpdate)
				{
					bchar.updateOccupation(this.board);
				}
				
				bchar.ResetForRoundStart();
			}

			if (MonsterSpawnQueue.Count > 0)
			{
				// Monsters whose startin equals the new round are released; e.g. startin 3 spawns
				// when round becomes 3. If none are due, at most one enemy can act and the round
				// is past 1, the head of the queue is forced in.
				List<FightMonster> spawnMonsters = MonsterSpawnQueue.FindAll(item => item.startin == this.round);
				if (spawnMonsters.Count <= 0 && this.NumEnemiesAlive() <= 1 && this.round > 1)
				{
					spawnMonsters.Add(MonsterSpawnQueue[0]);
				}
				foreach(FightMonster monster in spawnMonsters)
				{
					SpawnFightMonsterSafe(monster, true);
					// The monster leaves the queue even if its spawn failed, so a blocked
					// reinforcement is dropped, and the event below still fires.
					MonsterSpawnQueue.Remove(monster);
				}

				if (spawnMonsters.Count > 0)
				{
					if (OnSupplyEnemiesSpawned != null)
					{
							OnSupplyEnemiesSpawned();
					}
				}
			}
			
			this.resortIniQueue(true);
		}
		
		/// <summary>
		/// Must run after chars is populated; characters spawned later through SpawnFightMonster or
		/// spawnNewMonster register themselves.
		/// </summary>
		public void initializeAI()
		{
			pcai.bs = this;
			npcai.bs = this;
			foreach (BattleCharacter bc in this.chars)
			{
				AddBattleCharacterToAI (bc);
			}
			
			pcai.initAI();
			npcai.initAI();
		}

		/// <summary>
		/// Assigns sides by isnpc, so every NPC passed in here joins the npc side.
		/// </summary>
		private void AddBattleCharacterToAI (BattleCharacter battleCharacter) {
			if (battleCharacter.isnpc) {
				pcai.addOpponent (battleCharacter);
				npcai.addTeamMember (battleCharacter);
			}
			else {
				npcai.addOpponent (battleCharacter);
				pcai.addTeamMember (battleCharacter);
			}
		}

		private void logCombat(string txt)
		{
			MCPIF.LogDiceroll(txt, ConsoleLogType.general);
		}

		/// <summary>
		/// Pairs an item with its wielder; the parameterless constructor is what XmlSerializer
		/// needs to rebuild entries.
		/// </summary>
		public class usedWeap
		{
			public Item itm;
			public PlayerCharacter pc;

			public usedWeap(Item _itm, PlayerCharacter _pc)
			{
				this.itm = _itm;
				this.pc = _pc;
			}
			public usedWeap()
			{
				itm = null;
				pc = null;
			}
		}

		/// <summary>
		/// Skips the unarmed skill "waffenlos" and adds the equipped weapon once per shortname and
		/// item, compared with ==.
		/// </summary>
		private void addUsedWeapon(PlayerCharacter pc)
		{
			if (pc.currentWeaponSkill != "waffenlos")
			{
				foreach(usedWeap uw in this.weaponsUsed)
				{
					if (uw.pc.shortname == pc.shortname && uw.itm == pc.inventory["weapon"])
					{
						// Weapon already in List, out we go!
						return;
					}
				}

				this.weaponsUsed.Add(new usedWeap(pc.inventory["weapon"], pc));
			}
		}

		/// <summary>
		/// Resolves one weapon attack. It spends the attacker's move points, rolls AT against the
		/// target's oppAT or oppFK, and lets the target block (melee) or evade (ranged) while it
		/// has blocks left. On a hit it rolls and deals damage and applies any on-hit effect, then
		/// wears the attacker's weapon uses. The outcome goes into catkResult, catkDamage and
		/// catkNoDamageReason; inside the resolution catkDamage == 1 only means "roll damage" until
		/// dealDamage replaces it.
		/// </summary>
		public void calculateAttack(BattleCharacter at, BattleCharacter pa, bool isMelee, bool isThrow = false)
		{
			int attackOffset = isMelee ? pa.chara.attr("oppAT") : pa.chara.attr("oppFK");
			Dice.SingleRoll atRoll = at.chara.checkWeapon("AT", attackOffset);
			// Blocking needs a block left, a melee attack and a target that can act; it decides
			// which branch runs below.
			this.catkDidBlock = pa.blocksLeft > 0 && isMelee == true && pa.chara.canAct;

			// Melee costs 3 BP while melee actions remain and all BP after the last one; e.g.
			// currBP 5 with meleeLeft 2 leaves meleeLeft 1 and BP 2. Any ranged attack ends the
			// attacker's movement.
			if (isMelee)
			{
				at.meleeLeft--;
				if (at.meleeLeft > 0)
				{
					at.currBP -= 3;
					if (at.currBP < 0)
					{
						at.currBP = 0;
					}
				}
				else
				{
					at.currBP = 0;
				}
			}
			else
			{
				at.rangedLeft--;
				at.currBP = 0;
			}

			bool noRollDamage = true;
			this.catkNoDamageReason = "";
			if (atRoll.isSuccess)
			{
				if (isMelee)
				{
					// weapon skill
					if (at.isnpc == false)
					{
						this.addUsedWeapon(at.chara as PlayerCharacter);
					}

					if ( this.catkDidBlock )
					{
						
						bool canOnlyEvade = false;
						attackOffset = at.chara.attr("oppPA");
						Dice.SingleRoll defenseRoll;
						// Attackers with a defined size above 3 can only be evaded, not parried;
						// player characters can always be parried.
						if (at.isnpc == false || at.npc.def.size <= 3)
						{// not too big to block
							pa.blocksLeft--;
							// Runs when the roll succeeded with a res other than plain success,
							// e.g. criticalsuccess, and lowers the offset by half the defender's
							// PA with integer division; PA 15 subtracts 7.
							if (atRoll.res != Dice.RollResult.success)
							{ //not critical success, defender block gets worse
								attackOffset += (pa.chara.attr("PA") / 2) * -1;
							}

							defenseRoll = pa.chara.checkWeapon("PA", attackOffset);
						}
						else
						{
							logCombat(string.Format("Attacker {1} is Big, Defender {0} can only evade", pa.cname, at.cname));
							canOnlyEvade = true;
							if (atRoll.res != Dice.RollResult.success)
							{ //not critical success, defender block gets worse
								attackOffset += (pa.chara.evadeTarget / 2) * -1;
							}
							defenseRoll = pa.chara.checkWeapon("evade", attackOffset);
						}

						this.catkResult = "";
						// A won parry can still break weapons: a double critical breaks the
						// attacker's. A critical attack tries the defender's weapon first, and if
						// that weaponBreak returns true the block becomes a blockHit, otherwise
						// the attacker's breaks. A critical parry alone breaks the attacker's
						// weapon.
						if (defenseRoll.isSuccess)
						{ // defender blocked
							if (!canOnlyEvade)
							{
								if (atRoll.res == Dice.RollResult.criticalsuccess && defenseRoll.res == Dice.RollResult.criticalsuccess)
								{ //both crit
									at.weaponBreak(true);
								}
								else if (atRoll.res != Dice.RollResult.success)
								{ //attack crit
									if (pa.weaponBreak(true))
									{
										this.catkResult = "blockHit";
										this.catkDamage = 1;
									}
									else
									{
										at.weaponBreak(true);
									}
								}
								else if (defenseRoll.res != Dice.RollResult.success)
								{ //defense crit
									at.weaponBreak(true);
								}
							}
							else
							{
								if (atRoll.res == Dice.RollResult.criticalsuccess && defenseRoll.res == Dice.RollResult.criticalsuccess)
								{ //both crit
									this.catkResult = "miss";
								}
								else if(atRoll.res == Dice.RollResult.criticalsuccess)
								{
									this.catkResult = "hit";
									this.catkDamage = 1;
								}
								else
								{
									this.catkResult = "miss";
								}
							}

							// An empty result means no branch above overrode the parry, so it is a
							// clean block; a critical parry refunds the block it used.
							if (this.catkResult == "")
							{
								//block                                
								this.catkResult = "block";
								this.catkDamage = 0;
								this.catkNoDamageReason = "block";
								if (pa.isnpc == false)
								{
									this.addUsedWeapon(pa.chara as PlayerCharacter);
								}

								if (defenseRoll.res == Dice.RollResult.criticalsuccess && canOnlyEvade == false)
								{
									pa.blocksLeft++;
									logCombat(string.Format("Defender {0} block criticalsuccess, get another block", pa.cname));
								}
							}
						}
						else
						{    //blocked fail
							// A failed defence lets damage through; a bad fail also applies the
							// defender's critical fail and flags the queue for resorting, since
							// that can change initiative.
							this.catkResult = canOnlyEvade == true ? "hit" : "blockHit";
							this.catkDamage = 1;
							if (defenseRoll.isBadFail)
							{
								pa.applyCritFail(this);
								this.queueNeedResort = true;
								this.catkResult = "blockHitBumbler";
							}
						}
					}
					else
					{   //no block
						logCombat(string.Format("Defender {0} no more blocks available", pa.cname));
						this.catkResult = "hit";
						this.catkDamage = 1;
					}
				}
				else
				{
					//ranged and not spell
					bool canEvade = pa.chara.canAct == false || pa.blocksLeft <= 0 ? false : true;
					Dice.SingleRoll defenseRoll = new Dice.SingleRoll();
					if (canEvade)
					{
						if (atRoll.res != Dice.RollResult.success)
						{ //not critical success, defender evade gets worse
							attackOffset += (pa.chara.evadeTarget / 2) * -1;
						}
						defenseRoll = pa.chara.checkWeapon("evade", attackOffset);
						pa.blocksLeft--;
					}

					this.catkDamage = 1;
					if (canEvade && atRoll.res == Dice.RollResult.criticalsuccess && defenseRoll.res == atRoll.res)
					{   //both crit - miss anyways
						this.catkResult = "miss";
						this.catkDamage = 0;
						logCombat(string.Format("Target {0} ranged attack evaded CritHit with CritEvade", pa.cname));
					}
					else if (canEvade && atRoll.res == Dice.RollResult.criticalsuccess)
					{   //crithit
						this.catkResult = "hit";
						logCombat(string.Format("Target {0} ranged attack CritHit can only be evaded with CritEvade, hit anyways", pa.cname));
					}
					else if (canEvade && defenseRoll.isSuccess)
					{   //evaded
						this.catkResult = "miss";
						if (defenseRoll.res == Dice.RollResult.criticalsuccess)
						{   //crit evade - another block!
							pa.blocksLeft++;
							logCombat(string.Format("Target {0} ranged attack evaded critically, block saved", pa.cname));
						}
						else
						{
							logCombat(string.Format("Target {0} ranged attack evaded", pa.cname));
						}

						this.catkDamage = 0;
					}
					else if (canEvade)
					{   //missed
						this.catkResult = "hit";
						logCombat(string.Format("Target {0} ranged attack evasion failed", pa.cname));
					}
					else
					{   //no more evasions
						this.catkResult = "hit";
						logCombat(string.Format("Target {0} ranged attack no evasions left", pa.cname));
					}
				}
			}
			else
			{
				// A missed melee attack clears noRollDamage, so the weapon's uses are not consumed
				// below; a missed ranged attack still consumes them.
				noRollDamage = isMelee == false;

				this.catkResult = "miss";
				this.catkDamage = 0;
				this.catkNoDamageReason = "miss";
				if (atRoll.isBadFail)
				{
					this.catkNoDamageReason = "atbumbler";
					at.applyCritFail(this);
				}
			}

			if (this.catkDamage == 1)
			{
				Dice damagedice;
				string damageeffectstring = "";
				int damageeffectthres = 1;

				// NPCs use their current damage dice and spend thrown or shot ammo. Their damage
				// effect is only armed when damageEffectChance rolls exactly 1, and it then
				// carries its own threshold.
				if (at.isnpc)
				{
					damagedice = at.npc.currentDamage;
					if (isThrow)
					{
						at.npc.ammothrow--;
					}
					else if (isMelee == false)
					{
						at.npc.ammoshoot--;
					}

					if (at.npc.def.damageEffect != "")
					{
						int damageeffectcontroll = at.npc.def.damageEffectChance.roll();
						if (damageeffectcontroll == 1)
						{
							damageeffectstring = at.npc.def.damageEffect;
							damageeffectthres = at.npc.def.damageEffectThres;
						}
					}
				}
				else
				{
					// A player weapon with uses left and a varusestype adds the matching "poison_"
					// effect, with a threshold of 1.
					damagedice = at.pc.currentWeaponDamage;
					if (at.pc.inventory["weapon"] != null)
					{
						Item weapon = at.pc.inventory["weapon"];
						if (weapon.uses > 0 && weapon.varusestype != "")
						{
							damageeffectstring = "poison_" + weapon.varusestype;
						}
					}
				}

				int damage = damagedice.roll();
				string damageDescr = "Attack from " + at.cname;
				// A critical doubles the rolled damage; e.g. a roll of 7 deals 14.
				if (atRoll.res == Dice.RollResult.criticalsuccess)
				{
					damage *= 2;
					damageDescr += ", double Damage for criticalsuccess";
				}
				bool magicalWeapon = false;
				bool immuneToMundane = false;
				// Targets immune to mundane harm only take damage from a magical player weapon or
				// a demonic NPC attacker; otherwise the hit becomes "miss" with reason
				// "immunetomundane".
				if (pa.isnpc && pa.npc.def.immuneMundane)
				{
					immuneToMundane = true;
					if (at.isnpc == false)
					{
						Item weapon = at.pc.inventory["weapon"];
						if (weapon != null && weapon.isMagical)
						{
							magicalWeapon = true;
						}
					}
					else
					{
						if (at.npc.def.npcclass == NPCType.demonic)
						{
							magicalWeapon = true;
						}
					}
				}

				if (!immuneToMundane || magicalWeapon)
				{
					this.catkDamage = pa.chara.dealDamage (damageDescr, damage);
					if (this.catkDamage == 0)
					{
						this.catkNoDamageReason = "armor";
					}
				}
				else
				{
					this.catkDamage = 0;
					this.catkNoDamageReason = "immunetomundane";
					this.catkResult = "miss";
				}

				// Appends "Die" whenever the target is grounded after the hit, e.g. "hitDie", and
				// books an NPC target's death and XP.
				if (pa.grounded)
				{
					this.catkResult += "Die";
					if (pa.isnpc)
					{
						handleNPCDeath(pa);
						//dead
					}
				}
				// The effect is added only to a target still alive, when the damage dealt reaches
				// the threshold and the effect id exists in DurableEffect.repo.
				if (pa.IsDead == false && this.catkDamage >= damageeffectthres && damageeffectstring != "")
				{
					if (DurableEffect.repo.ContainsKey(damageeffectstring))
					{
						pa.chara.addDurableEffect(damageeffectstring);
					}
				}
			}

			// Weapon wear calculation
			if (at.isnpc == false)
			{
				if (at.pc.inventory["weapon"] != null)
				{
					if (noRollDamage)
					{
						Item wp = at.pc.inventory["weapon"];
						if (wp.uses > 0)
						{
							wp.uses--;
						}
						if (wp.uses == 0)
						{
							wp.varusestype = "";
						}
					}
				}
			}

			this.catkSpecial = 0;
		}
		/// <summary>
		/// Deals 1000 mental damage to every NPC, or to every PC when npc is false; handleNPCDeath
		/// runs for each NPC in chars whatever npc is.
		/// </summary>
		public void killemall(bool npc = true)
		{
			foreach (BattleCharacter bchar in this.chars)
			{
				if ((bchar.isnpc && npc != false) || (bchar.isnpc == false && npc == false))
				{
					bchar.chara.dealDamage("killemall", 1000, Damagetype.mental, true);
				}
				if (bchar.isnpc)
				{
					handleNPCDeath(bchar);
				}
			}
		}

		/// <summary>
		/// An NPC's spell is taken from its magic class and prepared on every cast, while a PC's is
		/// prepared only once, when it has no effect yet. Casting ends the caster's movement
		/// whether or not the check succeeds. On success the result follows the effect: positive
		/// gives "receive", spawn gives "spawn" (storing the new character and flagging a resort),
		/// damage gives "hit", anything else "suffer".
		/// </summary>
		public void calculateSpell(BattleCharacter at, BattleCharacter pa, string spellid, int spellSetting)
		{
			MagicSkill sk = null;
			if (at.isnpc)
			{
				sk = GlobalSettings.magic.getClass(at.npc.def.mclass)[spellid];
				sk.prepare(sk.val, at.chara);
			}
			else
			{
				sk = at.pc.magicskills[spellid];
				if (sk.eff == null)
				{
					sk.prepare(sk.val, at.chara);
				}
			}
			sk.setSpellSetting(spellSetting);
			Dice.SkillRoll skRoll = at.chara.checkSpell(sk.skillname, sk.getModifier(pa.chara), spellSetting);
			
			at.currBP = 0;
			if (skRoll.isSuccess)
			{
				sk.exec(skRoll, pa.chara, at.chara);
				
				if (sk.eff.isPositive)
				{
					this.catkResult = "receive";
				}
				else if (sk.eff.isSpawn)
				{
					this.catkResult = "spawn";
					this.spawn = (sk.eff as BaseMagicEffectSpawn).spawn;
					this.queueNeedResort = true;
				}
				else if(sk.eff.targetDamage > 0)
				{
					this.catkResult = "hit";
				}
				else
				{
					this.catkResult = "suffer";
				}
				this.catkDamage = sk.eff.targetDamage;

				// Here the death check uses the target's cLE falling below 5 rather than the
				// grounded flag used by calculateAttack.
				if (pa.chara.attr("cLE") < 5)
				{
					this.catkResult += "Die";

					if (pa.isnpc)
					{
						handleNPCDeath(pa);
					}
				}
			}
			else
			{
				this.catkResult = "miss";
				this.catkDamage = 0;
			}
		}

		/// <summary>
		/// Characters on the PC side, such as summoned allies, are only marked dead: they are not
		/// grounded and give no XP. Others grant baseap times the level-difference multiplier,
		/// rounded and at least 1; e.g. baseap 10 and multiplier 1.5 give 15, while baseap 1 and
		/// 0.3 give 1. The character stays in npcai's team list and is only dropped from pcai's
		/// opponents.
		/// </summary>
		void handleNPCDeath(BattleCharacter pa)
		{
			pa.IsDead = true;
			if (this.pcai.teamList.Contains(pa))
			{
				return;
			}
			
			NonPlayerCharacter pac = pa.npc;
			pa.grounded = true;
			int awp = 1;
			GlobalSettings.CharacterSettings cs =  GlobalSettings.charset;
			
			int baseap = pac.def.baseap;
			float mult = cs.getAPMultiplier(pac.level - this.avgPartyLevel);
			awp = Mathf.Max(1, Mathf.RoundToInt(baseap * mult));
			MCPIF.LogDiceroll(string.Format("Logging AP total for monster {1}: BaseAP {2} x Mult {3} = {0}",awp, pac.shortname, baseap, mult), ConsoleLogType.xplog);
			
			this.xp += awp;
			this.pcai.opponentList.Remove(pa);
		}

		/// <summary>
		/// An escaping NPC is booked like a death, so it still yields XP; an escaping PC is only
		/// flagged escaped.
		/// </summary>
		public void handleEscape(BattleCharacter pa)
		{
			pa.grounded = true;
			if (pa.isnpc)
			{
				handleNPCDeath(pa);
			}
			else
			{
				(pa.chara as PlayerCharacter).escaped = true;
			}
			pa.updateOccupation(this.board);
		}

		/// <summary>
		/// Takes the character's index out of the initiative queue but leaves it in chars, so the
		/// other stored indices stay valid.
		/// </summary>
		public void handleDeadCharacter(BattleCharacter bchar)
		{
			Debug.Log("Handling Death of Character " + bchar.chara.shortname);
			bchar.IsDead = true;
			
			// Remove the dead character from the initiative queue as it's no longer alive
			int posInAllBattleChars = this.chars.IndexOf(bchar);
			if (posInAllBattleChars != -1)
			{
				int posInInitiativeQueue = this.initiativequeue.IndexOf(posInAllBattleChars);
				if (posInInitiativeQueue != -1)
				{
					this.initiativequeue.RemoveAt(posInInitiativeQueue);
				}
			}
			
			bchar.updateOccupation(board);
		}
		
		/// <summary>
		/// Enemies are checked first, so if both sides are down the result is victory. A victory
		/// also kills the remaining incapacitated enemies for their XP.
		/// </summary>
		public bool battleOver()
		{
			int[] results = new int[2]{NumEnemiesAlive(),NumPlayerCharactersAlive()};
			if(results[0] == 0)
			{
				KillIncapacitatedEnemies();
				this.result = BattleResult.victory;
			} else if (results[1] == 0)
			{
				this.result = BattleResult.fleeordie;
			}
			
			return (results[0] == 0 || results[1] == 0);
		}
		
		/// <summary>
		/// Counts npc-side characters that are not grounded and can act; PC-side summons are
		/// counted by NumPlayerCharactersAlive instead.
		/// </summary>
		private int NumEnemiesAlive()
		{
			int counter = 0;
			foreach (BattleCharacter bchar in this.npcai.teamList)
			{
				if (!bchar.grounded && bchar.chara.canAct)
				{
					counter++;
				}
			}
			
			return counter;
		}

		private int NumPlayerCharactersAlive()
		{
			int counter = 0;
			foreach (BattleCharacter bchar in this.pcai.teamList)
			{
				if (!bchar.grounded && bchar.chara.canAct)
				{
					counter++;
				}
			}
			
			return counter;
		}
		
		/// <summary>
		/// initiativequeue is only created by resortIniQueue or by loading, so this returns 0
		/// before the first roll.
		/// </summary>
		public int InitiativeQueueCount
		{
			get
			{
				if (this.initiativequeue != null)
				{
					return this.initiativequeue.Count;
				}
				return 0;
			}
		}
		
		/// <summary>
		/// Requires initiativequeue to exist; returns null when it is empty.
		/// </summary>
		public BattleCharacter curChar
		{
			get
			{
				if (this.initiativequeue.Count > 0)
				{
					return this.chars[initiativequeue[0]];
				}
				return null;
			}
		}
		
		/// <summary>
		/// With reroll, every active character joins and rolls new initiative. Without it, only
		/// active characters with BP left join, and the current actor is put back at the front if
		/// it no longer qualifies; if it still qualifies it is sorted like the rest.
		/// </summary>
		private void resortIniQueue(bool reroll)
		{
			this.queueNeedResort = false;
			
			int bcchar = -1;
			if (!reroll && this.initiativequeue.Count > 0)
			{
				bcchar = this.initiativequeue[0];
			}
			
			this.initiativequeue = new List<int>(this.chars.Count);
			for (int i = 0; i < this.chars.Count; i++)
			{
				if (!this.chars[i].grounded && this.chars[i].chara.canAct)
				{
					if (this.chars[i].currBP > 0 || reroll)
					{
						this.initiativequeue.Add(i);
						if (reroll)
						{
							this.chars[i].rollIni();
						}
					}
				}
			}

			// Sorts in descending order by ini, then initiativeBase, then GE; e.g. ini 15, then
			// the ini-12 character with base 5, then the ini-12 character with base 3.
			this.initiativequeue.Sort ((a, b) => {
				int comp = this.chars [b].ini.CompareTo (this.chars [a].ini);
				if (comp == 0) {
					comp = this.chars [b].chara.initiativeBase.CompareTo(this.chars [a].chara.initiativeBase);
				}
				if(comp == 0){
					comp = this.chars[b].chara.attr("GE").CompareTo(this.chars[a].chara.attr("GE"));
				}
				return comp;
			});			

			if(bcchar > -1 && !this.initiativequeue.Contains(bcchar))
			{
				this.initiativequeue.Insert(0, bcchar);
			}
			

			if (!reroll)
			{
				string iniListString = "Resorted INI log:\n";
				for(int i = 0; i < this.initiativequeue.Count; i++)
				{
					iniListString += string.Format("{0} (Ini {1})\n", this.chars[this.initiativequeue[i]].chara.shortname, this.chars[this.initiativequeue[i]].ini);
				}
				MCPIF.LogDiceroll(iniListString, ConsoleLogType.general);
			}
		}

		/// <summary>
		/// A player-controlled actor may move behind everyone once: its ini becomes the last
		/// entry's ini minus 1, e.g. 8 becomes 7, and the queue is resorted without rerolling.
		/// AllowEnqueueAtEnd is then cleared.
		/// </summary>
		public bool EnqueueCurrentAtEnd()
		{
			if (this.initiativequeue.Count > 1)
			{
				int scheck = this.initiativequeue[0];
				int ecceck = this.initiativequeue[this.initiativequeue.Count - 1];
				BattleCharacter qc = this.chars[scheck];
				if (qc.aicontrolled == false && qc.AllowEnqueueAtEnd)
				{
					int endIni = this.chars[ecceck].ini;
					qc.ini = endIni - 1;
					this.resortIniQueue(false);
					DumpIniQueue();
					qc.AllowEnqueueAtEnd = false;
					return true;
				}
			}
			
			return false;
		}

		/// <summary>
		/// Moving forfeits the option of re-queueing at the end.
		/// </summary>
		public void OnCurrentBattleCharacterMoved()
		{
			curChar.AllowEnqueueAtEnd = false;
		}

		private void DumpIniQueue()
		{
			System.Text.StringBuilder result = new System.Text.StringBuilder();
			foreach(int i in this.initiativequeue)
			{
				BattleCharacter bcc = this.chars[i];
				result.Append(bcc.chara.shortname + " (ini: " + bcc.ini + "), ");
			}
			Debug.Log("IniQueue: " + result.ToString());
		}
		
		/// <summary>
		/// Moves the turn to the next usable character. If no enemy can act but monsters are
		/// queued, the first one spawns at a normal start position and a new round begins.
		/// Otherwise it pops entries until an active head appears, rolling a new round once if the
		/// queue runs dry. It returns true when the queue was resorted, an entry was skipped or a
		/// round was rolled, and false when the very next entry could act.
		/// </summary>
		public bool advanceIni()
		{
			bool didRoll = false;
			bool check = false;
			
			// this includes spawns
			if (NumEnemiesAlive() == 0 && MonsterSpawnQueue.Count > 0)
			{
				Debug.Log("All enemies have left, but some are still in spawn queue. Spawning this enemy now.");
				this.SpawnFightMonsterSafe(MonsterSpawnQueue[0], false);
				MonsterSpawnQueue.RemoveAt(0);
				if (OnSupplyEnemiesSpawned != null)
				{
					OnSupplyEnemiesSpawned();
				}
				this.rollInitiative();
				return true;
			}
			
			if (this.queueNeedResort)
			{
				this.resortIniQueue(false);
				didRoll = true;
			}
			
			string lg = "BS.advanceIni log\n";
			while(!check)
			{
				if (initiativequeue.Count > 0)
				{
					lg += "Removing " + this.chars[initiativequeue[0]].chara.shortname + " from queue\n";
					this.initiativequeue.RemoveAt(0);
					
					if (initiativequeue.Count > 0)
					{
						BattleCharacter nxtChar = this.chars[initiativequeue[0]];
						lg += "Checking " + nxtChar.chara.shortname + " ";
						if (nxtChar.chara.canAct && !nxtChar.grounded)
						{
							lg += "canAct + !grounded, turn placed\n";
							break;
						}
						else
						{
							lg += nxtChar.chara.canAct + " && " + !nxtChar.grounded + ", skipping\n";
						}
					}
				}
				
				didRoll = true;
				
				if (initiativequeue.Count == 0)
				{
					if (check == false)
					{
						lg += "Queue done, rerolling\n";
						rollInitiative();
						check = true;
					}
					else
					{
						lg += " Initiative Queue empty and already rolled\n";
						break;
					}
				}
			}
			
			Debug.Log(lg);
			
			// Process Necro Checks
			if (this.curChar.isnpc == false && this.curChar.pc.canAct && MCPIF.cp.diff.NecroChecks)
			{
				int numMonstersNecro = this.CountMonstersOfClass(NPCType.undead) + this.CountMonstersOfClass(NPCType.ghostly);
				if (numMonstersNecro > 0)
				{
					Dice.SingleRoll necroRoll = curChar.pc.checkAttribute("TA", Mathf.FloorToInt((numMonstersNecro - 1) / 2f));
					if (necroRoll.isSuccess)
					{
						curChar.visualMessages.Add("battletext_tafreeze");
						MCPIF.LogDiceroll(this.curChar.pc.shortname + " Necrophobia Freeze", ConsoleLogType.effect);
						advanceIni();
						return true;
					}
				}

				numMonstersNecro = this.CountMonstersOfClass(NPCType.demonic);
				if (numMonstersNecro > 0)
				{
					Dice.SingleRoll necroRoll = curChar.pc.checkAttribute("MU", -Mathf.FloorToInt((numMonstersNecro - 1) / 2f));
					if (!necroRoll.isSuccess)
					{
						curChar.visualMessages.Add("battletext_tafreeze");
						MCPIF.LogDiceroll(this.curChar.pc.shortname + " Demon Freeze", ConsoleLogType.effect);
						this.advanceIni();
						return true;
					}
				}
			}


			return didRoll;
		}
		
		/// <summary>
		/// Counts NPCs of the class that are not grounded, on either side.
		/// </summary>
		private int CountMonstersOfClass(NPCType which)
		{
			int ret = 0;
			foreach (BattleCharacter cchr_ in chars)
			{
				if (cchr_.isnpc && cchr_.grounded == false)
				{
					if (cchr_.npc.MonsterClass == which)
					{
						ret++;
					}
				}
			}
			
			return ret;
		}
		
		/// <summary>
		/// Returns an empty string when allowed, otherwise a message key. A move inside the
		/// backpack is free at any time. Other moves need the owner's turn and at least 2 BP, must
		/// involve the weapon or shield slot, and cost 2 BP.
		/// </summary>
		public string checkInventoryMove(PlayerCharacter pc, string oldpos, string newpos)
		{
			// gleiche Position - muss nichts getan werden
			if (oldpos == "inventory" && newpos == "inventory")
			{
				return "";
			}
			
			BattleCharacter bc = this.curChar;
			if (bc.chara != pc)
			{
				return "battletext_onlyequiponturn";   // battletext_onlyequiponturn
			}
			
			if (bc.currBP < 2)
			{
				return "battletext_notenoughbp"; //"battletext_notenoughbp";
			}
			
			if (oldpos != "weapon" && newpos != "weapon" && oldpos != "shield" && newpos != "shield")
			{
				return "battletext_onlychangeweapon"; //"battletext_onlychangeweapon"
			}
			
			bc.currBP -= 2;
			
			return "";
		}
		
		/// <summary>
		/// Same turn and 2-BP rule as checkInventoryMove, with the BP deducted on success.
		/// </summary>
		public string checkInventoryUse(PlayerCharacter pc)
		{
			BattleCharacter bc = this.curChar;
			if (bc.chara != pc)
			{
				return "battletext_onlyequiponturn";   // battletext_onlyequiponturn
			}
			
			if (bc.currBP < 2)
			{
				return "battletext_notenoughbp"; //"battletext_notenoughbp";
			}
			
			bc.currBP -= 2;
			
			return "";
		}

		/// <summary>
		/// V Obsolete V
		/// </summary>
		/// <returns>The by position.</returns>
		/// <param name="tx">Tx.</param>
		public BattleCharacter getByPosition(Tile tx)
		{
			foreach (BattleCharacter bchar in this.chars)
			{
				if (bchar.position.GetHashCode() == tx.LocationStraight.GetHashCode() && !bchar.grounded)
				{
					return bchar;
				}
			}

			return null;
		}
		
		/// <summary>
		/// Manhattan step cost passed to PathFinder; e.g. (1,2) to (4,0) is 5.
		/// </summary>
		public int adjacentDistance(Tile t1, Tile t2)
		{
			return Mathf.Abs(t1.X-t2.X) + Mathf.Abs(t1.Y - t2.Y);
		}
		
		/// <summary>
		/// Manhattan estimate measured from the current actor's position.
		/// </summary>
		public int estimate(Tile t1)
		{
			Point pos = this.curChar.position;
			return Mathf.Abs(t1.X-pos.X) + Mathf.Abs(t1.Y-pos.Y);
		}
		
		/// <summary>
		/// Both points must be board keys, or the dictionary indexer throws KeyNotFoundException.
		/// </summary>
		public Path<Tile> calculatePath (Point start, Point target) {
			Tile sc = board [start];
			Tile tc = board [target];
				
			return PathFinder.FindPath(sc, tc, adjacentDistance, estimate);
		}

		/// <summary>
		/// Pays the accumulated monster XP plus the extra only when the result is victory.
		/// </summary>
		public void awardxp(string battlename, int extraxp)
		{
			if (this.result == BattleResult.victory)
			{
				MCPIF.cp.ap.awardXP("Battle " + battlename + " won", this.xp + extraxp, true, true);
			}
		}

		/// <summary>
		/// Euclidean distance rounded up; (0,0) to (3,4) gives 5, and (0,0) to (1,1) gives 2.
		/// </summary>
		public int calculateDistance(Point viewer, Point target)
		{
			float dx = viewer.X - target.X;
			float dy = viewer.Y - target.Y;
			return Mathf.CeilToInt(Mathf.Sqrt(dx * dx + dy * dy));
		}

		/// <summary>
		/// Walks the Bresenham line from viewer to target, one step along the longer axis each time
		/// and a diagonal step when the error goes negative. It stops without adding a tile at the
		/// first off-board point, and stops after adding the first impassable tile; the target tile
		/// is added even if impassable. E.g. (0,0) to (4,2) visits (1,0), (2,1), (3,1), (4,2).
		/// </summary>
		public Path<Tile> calculateLOS (Point viewer, Point target) {
			Path<Tile> path = new Path<Tile>(board[viewer]);

			// Bresenham:
			int i;
			
			Point dist = new Point(target.X - viewer.X, target.Y - viewer.Y);
			Point LScanner = new Point(viewer.X, viewer.Y);
			int multx = (int)Mathf.Sign(dist.X);
			int multy = (int)Mathf.Sign(dist.Y);
			if (dist.X < 0)
			{
				dist.X *= -1;
			}
			
			if (dist.Y < 0)
			{
				dist.Y *= -1;
			}
			
			int ddx, ddy, pddx, pddy, dlong, dshort, fehler;
			if (dist.X > dist.Y)
			{
				ddx = multx;
				ddy = 0;
				pddx = multx;
				pddy = multy;
				dshort = dist.Y;
				dlong = dist.X;
			}
			else
			{
				ddx = 0;
				ddy = multy;
				pddx = multx;
				pddy = multy;
				dshort = dist.X;
				dlong = dist.Y;
			}
			
			
			// STARTPUNKT DES STRAHLS
			// im rasterbasierenden Script immer ein schwarzes Feld
			
			fehler = dlong / 2;
			for (i = 0; i < dlong; i++)
			{
				fehler -= dshort;
				if (fehler < 0)
				{
					fehler += dlong;
					LScanner.X += pddx;
					LScanner.Y += pddy;
				}
				else
				{
					LScanner.X += ddx;
					LScanner.Y += ddy;
				}
				if (!board.ContainsKey(LScanner))
				{
					return path;
				}

				if((LScanner.X == target.X && LScanner.Y == target.Y) 
				   || this.board[LScanner].Passable)
				{
					path = path.AddStep(this.board[LScanner], 1);
				}
				else
				{
					return path.AddStep(this.board[LScanner], 1);
				}
			}
			
			return path;
		}

		/// <summary>
		/// Each used weapon rolls the wear dice; a roll at or below the threshold raises BF by 1,
		/// but only for weapons whose BF is already 2 or more.
		/// </summary>
		public void postBattleHandling()
		{
			Dice wearDice = GlobalSettings.battle.wearRoll;
			int thres = GlobalSettings.battle.wearThreshold;

			foreach(usedWeap uswp in this.weaponsUsed)
			{
				int ret = wearDice.roll();
				if (uswp.itm.BF >= 2 && ret <= thres)
				{
					uswp.itm.BF += 1;
					MCPIF.LogDiceroll(string.Format("Wear on Weapon {0} of {1} (Roll {2} <= Thres {3}), BF now {4}",
					                                uswp.itm.name, 
					                                uswp.pc.shortname,
					                                ret,
					                                thres,
					                                uswp.itm.BF), ConsoleLogType.general);
				}
			}
		}

		/// <summary>
		/// Runs on victory so enemies that are down but not dead still count as killed and grant
		/// XP; characters already marked dead are skipped, so none pays twice here.
		/// </summary>
		public void KillIncapacitatedEnemies()
		{
			foreach (BattleCharacter bchar in npcai.teamList)
			{
				if(!bchar.IsDead)
				{
					MCPIF.LogDiceroll(string.Format("NPC {0} {1} was only incapacitated, 'killing' for XP", 
					                                bchar.chara.shortname,
					                                bchar.uniqueid),
					                  ConsoleLogType.general);
					handleNPCDeath(bchar);
				}
			}
		}

		/// <summary>
		/// Relays a character's weapon-break event to subscribers of this state.
		/// </summary>
		void OnWeaponBrokenCallback()
		{
			if (OnWeaponBroken != null)
			{
				OnWeaponBroken();
			}
		}
	}
}
