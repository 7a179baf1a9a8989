/*
 * Loads fight definitions from globalfights.xml into a shared static dictionary keyed by fight
 * name, and picks a random one for a name prefix and party level. The loader clears the dictionary
 * on initialization, adds each fight node incrementally, and logs the total at the end.
 * GetRandomFight relies on loading having filled repo first.
 */
using UnityEngine;
using System.Collections.Generic;
using PRIVIVAN.Model;

namespace PRIVIVAN.Model {
	public class GlobalFightLoader : AbstractSettingsLoader {
		protected override string DataFile {
			get {
				return "globalfights.xml";
			}
		}

		protected override string RootNode {
			get {
				return "globalfights";
			}
		}

		protected override void OnInitializeLoading() {
			GlobalFight.repo = new Dictionary<string, FightDefinition>();
		}

		/// <summary>
		/// Any exception is logged and stops the remaining fight nodes of that file, while fights
		/// already added stay in repo.
		/// </summary>
		protected override void OnLoadIncremental (ContentType contentType, System.Xml.XmlNode root, string fullFilePath) {
			try {
				var nodes = root.SelectNodes("fight");
				FightDefinition fd;
				foreach (System.Xml.XmlNode node in nodes) {
					fd = new FightDefinition(node, "stone");
					AddIncremental(GlobalFight.repo, fd.name, fd, contentType, fullFilePath);
				}
			} catch (System.Exception e) {
				Debug.LogError("Problem loading Global Fights: " + e.Message + " for File " + DataFile);
			}
		}

		protected override void OnFinalizeLoading() {
			Debug.Log("Read " + GlobalFight.repo.Count + " GlobalFights");
		}
	}

	public class GlobalFight {
		public static Dictionary<string,FightDefinition> repo;

		/// <summary>
		/// A fight qualifies when its key starts with prefix and avglevel lies within levelfrom to
		/// levelto inclusive, or when both bounds are 0, which matches any level. For example,
		/// bounds 3 to 5 accept avglevel 3, 4 or 5, and bounds 0 to 0 accept every level.
		/// Random.Range with integer arguments excludes its upper bound, so every candidate is
		/// equally likely.
		/// </summary>
		public static FightDefinition getRandomFight(string prefix, int avglevel) {
			List<FightDefinition> choice = new List<FightDefinition>();
			foreach(var item in repo) {
				if (item.Key.StartsWith(prefix)) {
					if ((item.Value.levelfrom <= avglevel && item.Value.levelto >= avglevel) || (item.Value.levelfrom == item.Value.levelto && item.Value.levelfrom == 0)) {
						choice.Add(item.Value);
					}
				}
			}
			// Set before the empty check, so it reads 0 after a lookup that throws.
			lastChoiceCount = choice.Count;
			if (choice.Count == 0) throw new RPGException("No fights found with prefix " + prefix + " and for avglevel " + avglevel);
			return choice[UnityEngine.Random.Range(0,choice.Count)];
		}

		public static int lastChoiceCount { get; private set;}
	}
}
