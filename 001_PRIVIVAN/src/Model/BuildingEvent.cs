/*
 * Holds building-triggered events read from XML, kept in a static repository keyed by town.
 * getEvents filters them against the current party's list of seen event ids, and markknown writes
 * to that list.
 */
using UnityEngine;
using System.Xml;
using System.Collections.Generic;
using System;


namespace PRIVIVAN.Model
{
	public class BuildingEvent
	{
		public enum Type { dialog, script };

		public static Dictionary<string, List<BuildingEvent>> repo;

		public string buildingid;
		public string data;
		public string townid;
		public Type type;
		public bool unique = true;

		public BuildingEvent(XmlNode x, string t) {
			townid = t;
			buildingid = XmlTools.tryGetChild(x, "buildingid", "", true);
			unique = XmlTools.tryGetChild(x, "unique", "1", true) == "1";
			// When there is no dialog child, the "---" default switches the event to script mode,
			// so dialog wins if both children exist.
			data = XmlTools.tryGetChild(x, "dialog", "---", true);
			if (data == "---") {
				type = Type.script;
				data = XmlTools.tryGetChild(x, "script", "/**/", true);
			} else {
				type = Type.dialog;
			}
		}

		public static List<BuildingEvent> getEvents(string intname, string buildingid) {
			List<BuildingEvent> events = new List<BuildingEvent>();
			if (repo.ContainsKey (intname)) {
				foreach(BuildingEvent be in repo[intname]) {
					if (be.buildingid == buildingid) {
						// Seen-event ids are the town key plus the building id. For building ids
						// containing "random", the event data is appended so each random event is
						// tracked on its own.
						string id = intname + be.buildingid;
						if (buildingid.Contains ("random")) {
							id += be.data;
						}
						if (!be.unique || 
							!MCPIF.cp.knownEvents.Contains(id)) {
							events.Add (be);
						}
					}
				}
			}
			// Unique events sort ahead of repeatable ones. List.Sort is unstable, so the order
			// within each group is not kept.
			events.Sort(delegate(BuildingEvent a, BuildingEvent b) {
				if (a.unique && !b.unique) {
					return -1;
				} else if (!a.unique && b.unique) {
					return 1;
				}
				return 0;
			});
			return events;
		}

		public void markknown(Party cp, string intname) {
			if (!unique) {
				return;
			}
			string id = intname + buildingid;
			if (townid == "ALL") {
				id = townid + buildingid;
			}
			if (buildingid.Contains("random")) {
				id += data;
			}
			if (!cp.knownEvents.Contains(id)) {
				cp.knownEvents.Add (id);
			}
		}
	}
}
