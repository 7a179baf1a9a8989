using System.Xml;
using PRIVIVAN;
using PRIVIVAN.Model;
using Xunit;

namespace Tests.PRIVIVAN
{
	public class ItemTests
	{
		/// The game's item loader comes with the game scripts; this reads Data/items.xml the same way.
		internal static void LoadItems()
		{
			GameData.Load();
			XmlDocument doc = new XmlDocument();
			doc.Load(GlobalSettings.GetDataPath() + "items.xml");
			foreach (XmlNode n in doc.DocumentElement.SelectNodes("item"))
			{
				ItemDefinition d = n.SelectSingleNode("weapon") != null ? new WeaponDefinition() : new ItemDefinition();
				d.load(n);
				ItemDefinition.repo[int.Parse(n.Attributes["id"].Value)] = d;
			}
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
			Assert.False(pc.moveInventoryItem("inventory01", "weapon"));
			Assert.Equal("schwerter", pc.currentWeaponSkill);
			Assert.Equal(1, pc.getEffect("AT"));
			Assert.Equal(2, pc.getCheckModifier("orientierung", new System.Collections.Generic.List<ItemEffect>()));
			Assert.Equal(80, pc.invweight);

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
			Assert.Equal("slotrestriction", Assert.Throws<RPGException>(() => pc.moveInventoryItem("inventory01", "weapon")).Message);
			Assert.Equal("slotrestriction", Assert.Throws<RPGException>(() => pc.moveInventoryItem("inventory03", "weapon")).Message);
			Assert.Equal("classrestriction", Assert.Throws<RPGException>(() => pc.moveInventoryItem("inventory02", "weapon")).Message);
			pc.klasse = CharacterClass.repo["magier"];
			pc.moveInventoryItem("inventory03", "shield");
			Assert.Equal(2, pc.getEffect("PA"));
			Assert.Equal("twohanded", Assert.Throws<RPGException>(() => pc.moveInventoryItem("inventory02", "weapon")).Message);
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
			Assert.Equal(5, pc.inventory["inventory01"].count);
			Assert.Equal(2, pc.inventory["inventory02"].count);
			Assert.Equal(1, pc.stackItems("inventory02", "inventory03"));
			Assert.Equal(32, pc.invweight);
			pc.inventory["inventory01"].count = 4;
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
				Assert.False(sword.checkBF(ref roll));
				Assert.InRange(roll, 2, 12);
				sword.BF = 12;
				Assert.True(sword.checkBF());
				Assert.False(shield.checkBF());
			}
			sword.BF = 2;
			pc.addToInventory(sword);
			pc.moveInventoryItem("inventory01", "weapon");
			Assert.True(pc.DamageWeapon("test", 3));
			Assert.Equal(5, sword.BF);
			pc.addToInventory(new Item(4) { count = 3 });
			pc.breakItem("inventory01");
			Assert.Equal(2, pc.inventory["inventory01"].count);
			Assert.True(pc.inventory["inventory02"].isBroken);
		}
	}
}
