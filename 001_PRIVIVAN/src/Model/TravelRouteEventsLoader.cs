/*
 * Fills TravelRoute.fullEventList with one RouteEvent per <event> element, keyed by id, and
 * TravelRoute.events with a list of events per route name. Both dictionaries start empty at
 * initialization; each data file's events go through OnLoadIncremental, and finalization logs the
 * id count.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

namespace PRIVIVAN.Model
{
    /// <summary>
    /// Loads travelrouteevents.xml (&lt;travelrouteevents&gt; of &lt;event&gt;) into
    /// TravelRoute.fullEventList by id and TravelRoute.events by route. Events of route "random"
    /// may come on any route, so they join the list of every route loaded before.
    /// </summary>
    public class TravelRouteEventsLoader : AbstractSettingsLoader
    {
        protected override string DataFile { get { return "travelrouteevents.xml"; } }
        protected override string RootNode { get { return "travelrouteevents"; } }

        protected override void OnInitializeLoading()
        {
            TravelRoute.fullEventList = new Dictionary<int, RouteEvent>();
            TravelRoute.events = new Dictionary<string, List<RouteEvent>>();
        }

        protected override void OnLoadIncremental(ContentType contentType, XmlNode root, string fullFilePath)
        {
            foreach (XmlNode n in root.SelectNodes("event"))
            {
                RouteEvent ev = new RouteEvent(n);
                RouteEvent old;
                // An event redefined under a known id is first taken out of every route list, so
                // its old routes keep no copy. For example, id 5 on "random" with routes a and b
                // sits in both lists; a later id 5 on route a leaves it only in a's list.
                if (TravelRoute.fullEventList.TryGetValue(ev.id, out old))
                    foreach (List<RouteEvent> ol in TravelRoute.events.Values) ol.Remove(old);
                AddIncremental(TravelRoute.fullEventList, ev.id, ev, contentType, fullFilePath);
                foreach (string r in ev.route == "random" ? new List<string>(TravelRoute.repo.Keys) : new List<string> { ev.route })
                {
                    List<RouteEvent> l;
                    // A route's list is created when the first event naming that route arrives.
                    if (!TravelRoute.events.TryGetValue(r, out l))
                        TravelRoute.events[r] = l = new List<RouteEvent>();
                    l.Add(ev);
                }
            }
        }

        protected override void OnFinalizeLoading()
        {
            Debug.Log("Read " + TravelRoute.fullEventList.Count + " RouteEvents");
        }
    }
}
