using System.IO;
using System.Xml.Serialization;
using PRIVIVAN.Model;
using Xunit;

namespace Tests.PRIVIVAN
{
	public class PartyTests
	{
		static string Save(Party p)
		{
			StringWriter w = new StringWriter();
			new XmlSerializer(typeof(Party)).Serialize(w, p);
			return w.ToString();
		}

		[Fact]
		public void PartyIsSavedAndReadBackEqual()
		{
			ItemTests.LoadItems();
			Party party = new Party();
			party.partypart.Add(new PartyPart());
			PlayerCharacter pc = GameData.Hero();
			pc.addToInventory(new Item(1));
			pc.moveInventoryItem("inventory01", "weapon");
			pc.addToInventory(new Item(4) { count = 3 });
			party.ap.character.Add(pc);
			party.currentTime = 103.5f;
			party.setQuestState("q_rats", 1);
			party.getBuildingState("thorwal", "harbor").val3 = 2.5f;
			party.knownPlaces.Add(7);
			party.diff.Hunger = true;

			party.ap.doSave();
			string xml = Save(party);
			Party back = (Party)new XmlSerializer(typeof(Party)).Deserialize(new StringReader(xml));

			Assert.Equal(xml, Save(back));
			PlayerCharacter pc2 = back.ap.character[0];
			Assert.Equal(1, pc2.inventory["weapon"].itemid);
			Assert.Equal(3, pc2.inventory["inventory01"].count);
			Assert.Equal(103.5f, back.currentTime);
			Assert.Equal(1, back.getQuestState("q_rats").step);
			Assert.Equal(2.5f, back.getBuildingState("thorwal", "harbor").val3);
		}

		[Fact]
		public void PartyKeepsWhatItLearns()
		{
			GameData.Load();
			Party party = new Party();
			party.partypart.Add(new PartyPart());
			PlayerCharacter pc = GameData.Hero();
			party.ap.character.Add(pc);
			Assert.Equal(0, party.getPartypartForCharacter(pc));
			Assert.Equal(-1, party.getPartypartForCharacter(GameData.Hero()));
			Assert.Null(party.getQuestState("no_such_quest"));
			Assert.Equal(0, party.getQuestState("q_rats").step);
			Assert.Same(party.getBuildingState("thorwal", "12"), party.getBuildingState("thorwal", "12"));
			party.tips["thorwal"] = new QBTipArea();
			party.tips["thorwal"].addTip(5, "thorwal");
			Assert.True(party.tipKnown("thorwal_5"));
			Assert.False(party.tipKnown("thorwal_6"));
			Assert.False(party.inBattle);
		}
	}
}
