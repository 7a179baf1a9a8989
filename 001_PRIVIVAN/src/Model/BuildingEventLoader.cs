using UnityEngine;
using System.Collections.Generic;
using PRIVIVAN.Model;
using System.Xml;

namespace PRIVIVAN.Model {
  /// <summary>
  /// Fills BuildingEvent.repo with building events from buildingevents.xml, keyed by town id.
  /// Loading starts by replacing the repository. Town elements without an id are skipped. When a
  /// town already has events, those from later content are inserted ahead of the existing ones
  /// instead of replacing them.
  /// </summary>
  public class BuildingEventLoader : AbstractSettingsLoader {
    protected override string DataFile {
      get { return "buildingevents.xml"; }
    }
    protected override string RootNode {
      get { return "buildingevents"; }
    }
    protected override void OnInitializeLoading() {
      BuildingEvent.repo = new Dictionary<string, List<BuildingEvent>>(52);
    }	

    protected override void OnLoadIncremental(ContentType contentType, XmlNode root, string fullFilePath)
    {
      XmlNodeList xmlTowns = root.SelectNodes("town");
      foreach (XmlNode town in xmlTowns)
      {
        string cid = XmlTools.tryGetAttribute(town.Attributes["id"], "");
        if (cid == "")
            continue;
       	List<BuildingEvent> events = new List<BuildingEvent>();
        XmlNodeList eventsNodes = town.SelectNodes("event");
        foreach(XmlNode eventNode in eventsNodes)
        {
            events.Add( new BuildingEvent(eventNode, cid));
        }
        if (!BuildingEvent.repo.ContainsKey(cid))
            BuildingEvent.repo.Add(cid, events);
        else
            BuildingEvent.repo[cid].InsertRange(0, events);
      }
    }
  }
}
