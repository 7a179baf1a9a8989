/*
 * Reads globalsettings.xml and fills the static sections of GlobalSettings, one for each named
 * child node. On every load pass, OnLoadIncremental hands each section to LoadDataFromNode, which
 * decides whether to replace, reload or extend the existing object. OnFinalizeLoading then logs a
 * few counts and applies the system section.
 */
using System.Xml;
using PRIVIVAN.Model;
using System;
using UnityEngine;

namespace PRIVIVAN.Model {
	public class GlobalSettingsLoader : AbstractSettingsLoader {
		
		protected override string DataFile {
			get {  	return "globalsettings.xml";	}
		}
		
		protected override string RootNode {
			get {  	return "globalsettings";	}
		}

		protected override void OnInitializeLoading() {  }

		/// <summary>
		/// A section whose node is missing from this file keeps its current object. The last
		/// argument chooses between replace-or-reload (true, the default) and extend-or-reload
		/// (false) on later passes.
		/// </summary>
		protected override void OnLoadIncremental(ContentType contentType, XmlNode root, string fullFilePath) {
			LoadDataFromNode<GlobalSettings.HostelSettings>(root, contentType, ref GlobalSettings.hostel, "hostel");
			LoadDataFromNode<GlobalSettings.TraderSettings>(root, contentType, ref GlobalSettings.trader, "trader", false);
			LoadDataFromNode<GlobalSettings.BlacksmithSettings>(root, contentType, ref GlobalSettings.blacksmith, "blacksmith", false);
			LoadDataFromNode<GlobalSettings.HealerSettings>(root, contentType, ref GlobalSettings.healer, "healer", false);
			LoadDataFromNode<GlobalSettings.TavernSettings>(root, contentType, ref GlobalSettings.tavern, "tavern", false);
			LoadDataFromNode<GlobalSettings.TimeSettings>(root, contentType, ref GlobalSettings.time, "time", false);
			LoadDataFromNode<GlobalSettings.HarborSettings>(root, contentType, ref GlobalSettings.harbor, "harbor");
			LoadDataFromNode<GlobalSettings.TravelSettings>(root, contentType, ref GlobalSettings.travel, "travel");
			LoadDataFromNode<GlobalSettings.GodGift>(root, contentType, ref GlobalSettings.godgift, "godgift", false);
			LoadDataFromNode<GlobalSettings.CharacterSettings>(root, contentType, ref GlobalSettings.charset, "character", false);
			LoadDataFromNode<GlobalSettings.CampSettings>(root, contentType, ref GlobalSettings.camp, "camp");
			LoadDataFromNode<GlobalSettings.HelpSettings>(root, contentType, ref GlobalSettings.help, "help", false);
			LoadDataFromNode<GlobalSettings.SystemSettings>(root, contentType, ref GlobalSettings.sys, "system", false);
			LoadDataFromNode<GlobalSettings.MagicSettings>(root, contentType, ref GlobalSettings.magic, "magic", false);
			LoadDataFromNode<GlobalSettings.AlchemySettings>(root, contentType, ref GlobalSettings.alchemy, "alchemy", false);
			LoadDataFromNode<GlobalSettings.BattleSettings>(root, contentType, ref GlobalSettings.battle, "battle", true);
			LoadDataFromNode<GlobalSettings.CompanionSettings>(root, contentType, ref GlobalSettings.comp, "companion", false);
			LoadDataFromNode<GlobalSettings.OpeningHours>(root, contentType, ref GlobalSettings.openingHours, "openingHours", true);
			LoadDataFromNode<GlobalSettings.OpeningDays>(root, contentType, ref GlobalSettings.openingDays, "openingDays", false);
			LoadDataFromNode<GlobalSettings.TownSettings>(root, contentType, ref GlobalSettings.town, "townsettings", false);
		}

		/// <summary>
		/// GlobalSettings.sys must be set by now, so some pass has to contain a system node,
		/// whereas the count logs check for null first.
		/// </summary>
		protected override void OnFinalizeLoading() {
			if (GlobalSettings.alchemy != null && GlobalSettings.alchemy.recipe != null) Debug.Log("Num Alchemy Recipes = " + GlobalSettings.alchemy.recipe.Count);
			if (GlobalSettings.comp != null && GlobalSettings.comp.companions != null) Debug.Log("Num Companions = " + GlobalSettings.comp.companions.Count);
			if (GlobalSettings.openingDays != null && GlobalSettings.openingDays.openingDays != null) Debug.Log("Num Opening Days = " + GlobalSettings.openingDays.openingDays.Count);
			GlobalSettings.sys.apply();
		}
		
		/// <summary>
		/// A null dataObject gets a new object that is then loaded. With overwrite on, a
		/// non-IExpandable section is replaced by a new object and loaded, while an IExpandable one
		/// is reloaded in place. With overwrite off, an IExpandable section is extended through
		/// ExpandFromNode, and any other section is reloaded in place. For example, a second pass
		/// with overwrite false on an IExpandable section merges its node into the data instead of
		/// replacing it.
		/// </summary>
		private void LoadDataFromNode<T>(XmlNode root, ContentType settingsType, ref T dataObject, string xmlNodeName, bool overwriteDataObject = true) where T : AbstractLoadableFromNode, new() {
			var subNode = root.SelectSingleNode(xmlNodeName);
			if (subNode != null) {
				var newObject = false;
				if (dataObject == null || (overwriteDataObject && !(dataObject is IExpandable))) {
					dataObject = new T();
					newObject = true;
				}
				if (newObject || overwriteDataObject || !(dataObject is IExpandable)) {
					dataObject.LoadFromNode(subNode);
				} else {
					(dataObject as IExpandable).ExpandFromNode(subNode);
				}
				// Only non-core sources are recorded, naming the section and the content type it
				// came from.
				if (settingsType != ContentType.Core) {
					LogString.AppendLine("Updating entry with id '" + xmlNodeName + "' from " + settingsType.ToString());
				}
			}
		}
	}
}
