using System;
using System.Collections.Generic;
using System.Linq;
using PRIVIVAN.Model;
using Xunit;
using Xunit.Abstractions;

// The rules keep their data and host callbacks in statics, so tests must not run side by side, and the game's tests go on in
// one started game, so they run in one order: the game's first, then the rules' and the patcher's, each by class name.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("Tests.PRIVIVAN.ByName", "Tests")]

namespace Tests.PRIVIVAN
{
	public class ByName : ITestCollectionOrderer
	{
		public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections)
		{
			return collections.OrderBy(c => c.DisplayName.Contains(" Tests.")).ThenBy(c => c.DisplayName, StringComparer.Ordinal);
		}
	}

	/// The host's part for the rules: game data from Data/ (loaded once) and MCPIF's time.
	public static class GameData
	{
		public static long now;
		static bool loaded;

		public static void Load()
		{
			MCPIF.getCurrentTimeL = () => now;
			MCPIF.getCurrentTime = () => now / 86400f;
			if (loaded)
				return;
			loaded = true;
			new LanveLioLoader { LanguageToLoad = "de" }.Load();
			new GlobalSettingsLoader().Load();
			new SkillDefinitionLoader().Load();
			new CharacterClassLoader().Load();
			new NPCDefinitionLoader().Load();
			new QuestDefinitionLoader().Load();
		}

		/// A character in the host's current party, as the rules expect.
		public static PlayerCharacter Hero()
		{
			Load();
			PlayerCharacter pc = new PlayerCharacter("Alrik", "Alrik");
			Party party = new Party();
			party.partypart.Add(new PartyPart());
			party.ap.character.Add(pc);
			MCPIF.getCurrentParty = () => party;
			foreach (string a in new[] { "MU", "KL", "IN", "CH", "GE", "KK" })
				pc.attribs[a].val = 12;
			pc.calculateAU();
			return pc;
		}
	}
}
