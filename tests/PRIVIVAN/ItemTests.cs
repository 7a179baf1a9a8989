/*
 * Tests of items on a hero: adding, equipping, stacking, breaking and describing them, using the
 * item definitions loaded by LoadItems. Each test starts a fresh hero through GameData.Hero and
 * adds items by definition id. Slot names such as inventory01 follow the order of the
 * addToInventory calls.
 */
using PRIVIVAN;
using PRIVIVAN.Model;
using Xunit;

namespace Tests.PRIVIVAN
{
	public class ItemTests
	{
		/// <summary>
		/// Loads the common game data and then the item definitions. ModelDataTests and
		/// PartyGameTests call this too.
		/// </summary>
		internal static void LoadItems()
		{
			GameData.Load();
			new ItemDefinitionLoader().Load();
		}

		static PlayerCharacter Hero()
		{
			LoadItems();
			return GameData.Hero();
		}

		[Fact]
		public void ItemIsAddedEquippedAndUsed()
		{
			PlayerCharacter pc = Hero();
			pc.addToInventory(new Item(1));
			// The move returns false here, yet the next asserts show the sword in the weapon slot
			// with its skill and bonuses in force.
			Assert.False(pc.moveInventoryItem("inventory01", "weapon"));
			Assert.Equal("schwerter", pc.currentWeaponSkill);
			Assert.Equal(1, pc.getEffect("AT"));
			// The equipped sword also gives +2 on orientierung checks and brings the inventory
			// weight to 80.
			Assert.Equal(2, pc.getCheckModifier("orientierung", new System.Collections.Generic.List<ItemEffect>()));
			Assert.Equal(80, pc.invweight);

			// Moving the sword freed inventory01, so this stack of 3 potions lands there. Using
			// one raises cLE from 10 to 15 and leaves 2.
			pc.addToInventory(new Item(4) { count = 3 });
			pc.attribs["cLE"].val = 10;
			ItemSet.ItemEntry potion = new ItemSet.ItemEntry { item = pc.inventory["inventory01"], originslot = "inventory01" };
			pc.operateItem(potion, "use");
			Assert.Equal(15, pc.attr("cLE"));
			Assert.Equal(2, pc.inventory["inventory01"].count);
		}

		[Fact]
		public void EquipRulesLeaveTheInventoryAsItWas()
		{
			PlayerCharacter pc = Hero();
			pc.addToInventory(new Item(4));
			pc.addToInventory(new Item(2));
			pc.addToInventory(new Item(3));
			// Each refused move throws an RPGException whose message names the rule that blocked
			// it.
			Assert.Equal("slotrestriction", Assert.Throws<RPGException>(() => pc.moveInventoryItem("inventory01", "weapon")).Message);
			Assert.Equal("slotrestriction", Assert.Throws<RPGException>(() => pc.moveInventoryItem("inventory03", "weapon")).Message);
			Assert.Equal("classrestriction", Assert.Throws<RPGException>(() => pc.moveInventoryItem("inventory02", "weapon")).Message);
			// Switching the class to magier removes the class restriction on item 2. With a shield
			// equipped, the two-handed rule then blocks it instead.
			pc.klasse = CharacterClass.repo["magier"];
			pc.moveInventoryItem("inventory03", "shield");
			Assert.Equal(2, pc.getEffect("PA"));
			Assert.Equal("twohanded", Assert.Throws<RPGException>(() => pc.moveInventoryItem("inventory02", "weapon")).Message);
			// A refused move changes nothing: the weapon slot stays empty and item 2 stays in
			// inventory02.
			Assert.Null(pc.inventory["weapon"]);
			Assert.Equal(2, pc.inventory["inventory02"].itemid);
		}

		[Fact]
		public void StacksFillUpToTheirLimit()
		{
			PlayerCharacter pc = Hero();
			pc.addToInventory(new Item(4) { count = 3 });
			pc.addToInventory(new Item(4) { count = 4 });
			pc.addToInventory(new Item(4) { isBroken = true });
			// With a stack limit of 5, adding 3 and then 4 gives 5 in inventory01 and 2 in
			// inventory02. addToInventory keeps the broken potion apart in inventory03.
			Assert.Equal(5, pc.inventory["inventory01"].count);
			Assert.Equal(2, pc.inventory["inventory02"].count);
			// stackItems fills its first slot from the second one, here taking the single broken
			// potion. The 8 potions then weigh 32, which is 4 each.
			Assert.Equal(1, pc.stackItems("inventory02", "inventory03"));
			Assert.Equal(32, pc.invweight);
			pc.inventory["inventory01"].count = 4;
			// After inventory01 is lowered to 4, one piece moves back from inventory02 to fill it
			// to 5.
			Assert.Equal(1, pc.stackItems("inventory01", "inventory02"));
			Assert.Equal(5, pc.inventory["inventory01"].count);
		}

		[Fact]
		public void BreakCheckFollowsBF()
		{
			PlayerCharacter pc = Hero();
			Item sword = new Item(1);
			Assert.Equal(2, sword.BF);
			Item shield = new Item(3) { BF = 12 };
			for (int i = 0; i < 30; i++)
			{
				int roll = 0;
				sword.BF = 1;
				// With BF 1 the check never breaks the item and reports a roll from 2 to 12.
				Assert.False(sword.checkBF(ref roll));
				Assert.InRange(roll, 2, 12);
				sword.BF = 12;
				// A sword at BF 12 breaks every time, while the shield at the same BF 12 never
				// does.
				Assert.True(sword.checkBF());
				Assert.False(shield.checkBF());
			}
			sword.BF = 2;
			pc.addToInventory(sword);
			pc.moveInventoryItem("inventory01", "weapon");
			// DamageWeapon on the equipped sword reports true and raises its BF from 2 by 3 to 5.
			Assert.True(pc.DamageWeapon("test", 3));
			Assert.Equal(5, sword.BF);
			pc.addToInventory(new Item(4) { count = 3 });
			// Breaking one potion of a stack of 3 leaves 2 in place and puts a broken potion in
			// the next slot.
			pc.breakItem("inventory01");
			Assert.Equal(2, pc.inventory["inventory01"].count);
			Assert.True(pc.inventory["inventory02"].isBroken);
		}

		[Fact]
		public void ItemDefinitionsAreFoundByTheirEffects()
		{
			LoadItems();
			// Only definitions 1, 3, 5, 10, 11 and 12 have effects triggered on "equip".
			Assert.Equal(new[] { 1, 3, 5, 10, 11, 12 }, ItemDefinition.getIdByOn("equip").ToArray());
			Assert.Equal("checkbonus", ItemDefinition.repo[1].getSpecificEffect("equip", "checkbonus").type);
			Assert.Null(ItemDefinition.repo[1].getSpecificEffect("use", "checkbonus"));
			Assert.Equal("water", ItemDefinition.repo[6].hasStringData("usestype"));
			// hasStringData gives an empty string, not null, for a key the definition lacks.
			Assert.Equal("", ItemDefinition.repo[6].hasStringData("leveltype"));
			Assert.True(ItemDefinition.repo[6].hasAction("drink"));
			Assert.False(ItemDefinition.repo[6].hasAction("eat"));
			Assert.Equal("magier", ItemDefinition.repo[2].canusegrid);
			Assert.False(ItemDefinition.repo[1].hascanuse);
		}

		[Fact]
		public void ArmorGivesItsValuesWhenEquipped()
		{
			PlayerCharacter pc = Hero();
			pc.addToInventory(new Item(5));
			pc.moveInventoryItem("inventory01", "chest");
			// The armor in the chest slot gives RS 3 and PA -1 and leaves AT unchanged.
			Assert.Equal(3, pc.attr("RS"));
			Assert.Equal(-1, pc.getEffect("PA"));
			Assert.Equal(0, pc.getEffect("AT"));
		}

		[Fact]
		public void ItemDescribesItsStateAndStack()
		{
			PlayerCharacter pc = Hero();
			Item sword = new Item(1);
			pc.attribs["KK"].val = 17;
			// KK 17 gives the sword +2 damage. Without a hero the bonus shows as +0.
			Assert.Equal("TP 1W6+4 (+2 KK)", sword.GetSpecialInfo(1, pc));
			Assert.Equal("TP 1W6+4 (+0 KK)", sword.GetSpecialInfo(1));
			Assert.StartsWith("TP 1W6+4 (+2 KK)\n", sword.GetTooltip(pc)[1]);
			Assert.Equal("", new Item(4).GetSpecialInfo(1));
			// Quality follows BF: 2 gives level 0, 4 gives 2, 9 gives 3, and a broken item always
			// shows "broken".
			Assert.Equal("item_quality_0", sword.quality);
			sword.BF = 4;
			Assert.Equal("item_quality_2", sword.quality);
			sword.BF = 9;
			Assert.Equal("item_quality_3", sword.quality);
			sword.isBroken = true;
			Assert.Equal("item_quality_broken", sword.quality);
			// A stack up to the limit of 5 takes one slot; 6 pieces take two.
			Assert.Equal(1, new Item(4) { count = 5 }.slots);
			Assert.Equal(2, new Item(4) { count = 6 }.slots);
		}
	}
}
