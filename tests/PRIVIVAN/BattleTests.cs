/*
 * Runs fights of the battle model on small boards with no visuals. A test host stands in for the
 * battle controller, so the AI's waits, moves and attacks act directly on the battle state.
 * NewBattle loads items and effects, equips heroes, builds the board, places both sides and rolls
 * initiative, and points MCPIF.getCurrentParty at the party; each test clears that hook at its
 * end. Fight then lets the AI play every turn until the battle reports it is over.
 */
using System.Collections.Generic;
using PRIVIVAN;
using PRIVIVAN.Model;
using UnityEngine;
using Xunit;

namespace Tests.PRIVIVAN
{
	public class BattleTests
	{
		/// The engine's part of a fight as the game's battle controller does it, without visuals.
		class Host : IBattleController
		{
			public BattleState bs;
			public AudioClip GetAudioClip(BattleGeneralAudio which) { return null; }
			/// <summary>
			/// Spending all remaining points is what lets Fight advance the initiative after a
			/// wait.
			/// </summary>
			public void execWait() { bs.curChar.currBP = 0; }
			public bool execMoveCharacterTo(Tile tile, bool doescape = false)
			{
				Path<Tile> path = bs.calculatePath(bs.curChar.position, tile.LocationStraight);
				if (path == null)
					return false;
				// Drops steps from the end until the path's cost fits the points left, so a target
				// out of reach still brings the character as close as its points allow.
				while (path.TotalCost > bs.curChar.currBP)
					path = path.PreviousSteps;
				bs.curChar.setPosition(path.LastStep.LocationStraight, bs.board);
				bs.curChar.currBP -= path.TotalCost;
				bs.OnCurrentBattleCharacterMoved();
				return true;
			}
			public bool execAttackCharacterAt(BattleCharacter target)
			{
				// Passes whether the chosen action is melee, then lets the weapon's own
				// after-attack handling run.
				bs.calculateAttack(bs.curChar, target, bs.curChar.chosenaction == ActionChoice.melee);
				bs.curChar.weaponPostAttackHandling(bs);
				return true;
			}
			/// <summary>
			/// Spells are not cast here; the turn is given up like a wait.
			/// </summary>
			public void execCastSpellAt(BattleCharacter target) { execWait(); }
			public void ActivateFollowCam(Transform t) { }
			public void handleRangedFail() { }
			public void OnCharacterHover(Component bcbc, bool isIn) { }
			public void OnCharacterClick(Component bcbc) { }
			public bool IsCurrentAttacker(Component bcbc) { return false; }
			public bool IsCurrentTarget(Component bcbc) { return false; }
			public bool IsAttackerReady { get { return true; } }
			public bool IsDefenderReady { get { return true; } }
			public void VisualTurnDone(Component bcbc) { }
			public void VisualMoveDone(bool escapeWhenArrived = false, Component whoc = null) { }
			public void VisualAttackStarted() { }
			public void VisualGetHit() { }
			public void VisualBlock() { }
			public void ForwardBAV(string which, Vector2 delta) { }
			public float VisualsTimeFactor { get { return 1; } }
			public bool IsFastVisualSpeed { get { return true; } }
			public bool IsAutoBattleEnabled { get { return true; } }
			public Transform targetTransform { get { return null; } }
		}

		/// <summary>
		/// Each hero gets 30 life and item 1 moved from inventory01 into the weapon slot; the first
		/// monster has startin 0 and every later one startin 3.
		/// </summary>
		static BattleState NewBattle(Party party, int heroes, int orcs)
		{
			ItemTests.LoadItems();
			new DurableEffectLoader().Load();
			party.partypart.Add(new PartyPart());
			for (int i = 0; i < heroes; i++)
			{
				PlayerCharacter pc = GameData.Hero();
				pc.id = i;
				pc.attribs["LE"].val = pc.attribs["cLE"].val = 30;
				pc.addToInventory(new Item(1));
				pc.moveInventoryItem("inventory01", "weapon");
				party.ap.character.Add(pc);
			}
			MCPIF.getCurrentParty = () => party;
			BattleState bs = party.bs = new BattleState();
			List<Tile> tiles = new List<Tile>();
			for (int x = 0; x < 6; x++)
				for (int y = 0; y < 6; y++)
					tiles.Add(new Tile(x, y, true));
			bs.initializeBoard(tiles.ToArray());
			// Neighbours are linked only after initializeBoard, since FindNeighbours reads the
			// board it builds.
			tiles.ForEach(t => t.FindNeighbours(bs.board));
			bs.startposition = new List<Point> { new Point(0, 0), new Point(5, 5) };
			bs.startposRadius = 1;
			bs.escape = new List<Point>();
			bs.initializeChars(party.ap.character);
			List<FightMonster> monsters = new List<FightMonster>();
			for (int i = 0; i < orcs; i++)
				monsters.Add(new FightMonster { monsterid = 1, startin = i == 0 ? 0 : 3 });
			bs.initializeOpps(monsters);
			bs.initializeAI();
			// Rolled last, once heroes and monsters are both on the board.
			bs.rollInitiative();
			return bs;
		}

		static void Fight(BattleState bs)
		{
			Host host = new Host { bs = bs };
			// Each step lets the current character's AI act, sends any character that is grounded
			// but not dead to handleDeadCharacter, and advances the initiative only when the turn
			// has not already moved on and the character has no points left.
			for (int step = 0; !bs.battleOver(); step++)
			{
				// The cap makes a fight that never ends fail the test instead of hanging it.
				Assert.True(step < 5000, "the fight does not end");
				BattleCharacter c = bs.curChar;
				(c.teamnpc ? bs.npcai : bs.pcai).think(c, host, c.teamnpc ? "NPC" : "Player");
				foreach (BattleCharacter b in bs.chars)
					if (b.grounded && !b.IsDead)
						bs.handleDeadCharacter(b);
				if (bs.curChar == c && c.currBP <= 0)
					bs.advanceIni();
			}
		}

		[Fact]
		public void PartyFightsMonstersUntilOneSideWins()
		{
			Party party = new Party();
			BattleState bs = NewBattle(party, 2, 2);
			Fight(bs);
			bs.awardxp("test", 10);
			bool heroesStand = party.ap.character.Exists(pc => pc.canAct);
			Assert.Equal(heroesStand ? BattleResult.victory : BattleResult.fleeordie, bs.result);
			Assert.Equal(heroesStand, bs.chars.TrueForAll(b => !b.isnpc || b.grounded));
			// With heroes standing the two heroes' XP together must be the 10 handed to awardxp
			// plus bs.xp; after a loss it stays 0.
			Assert.Equal(heroesStand ? 10 + bs.xp : 0, party.ap.character[0].attr("XP") + party.ap.character[1].attr("XP"));
			MCPIF.getCurrentParty = null;
		}

		[Fact]
		public void UnarmedFumbleOfNineFallsDown()
		{
			BattleState bs = NewBattle(new Party(), 1, 1);
			BattleCharacter orc = bs.chars.Find(b => b.isnpc);
			orc.npc.currentWeapon = cAttackType.unarmed;
			orc.executeCritFail(bs, 9);
			Assert.True(orc.chara.hasDurableEffect("fumble_falldown"));
			MCPIF.getCurrentParty = null;
		}

		[Fact]
		public void OneStartZoneHoldsBothSides()
		{
			PlayerCharacter pc = GameData.Hero();
			BattleState bs = new BattleState();
			// The one start zone at (0,0) with radius 1 covers all four tiles of this 2 by 2
			// board, so heroes and monsters must share it.
			bs.initializeBoard(new[] { new Tile(0, 0, true), new Tile(0, 1, true), new Tile(1, 0, true), new Tile(1, 1, true) });
			bs.startposition = new List<Point> { new Point(0, 0) };
			bs.startposRadius = 1;
			bs.initializeChars(new List<PlayerCharacter> { pc });
			// Placing the monsters runs on a background thread joined for at most five seconds, so
			// a search for a start position that never ends fails the test instead of blocking the
			// run.
			System.Threading.Thread opps = new System.Threading.Thread(() => bs.initializeOpps(new List<FightMonster> { new FightMonster { monsterid = 1 } })) { IsBackground = true };
			opps.Start();
			Assert.True(opps.Join(5000), "the monsters get no start position");
			Assert.Equal(2, bs.chars.Count);
			MCPIF.getCurrentParty = null;
		}
	}
}
