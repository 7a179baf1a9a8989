/*
 * Fills TravelRoute.repo with one TravelRoute per <route> element, keyed by its name. The
 * repository starts as an empty dictionary at initialization, each file's routes pass through
 * AddIncremental, and finalization logs the count.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

namespace PRIVIVAN.Model
{
    /// <summary>
    /// Loads travelroutes.xml (&lt;travelroutes&gt; of &lt;route&gt;) into TravelRoute.repo.
    /// </summary>
    public class TravelRouteLoader : AbstractSettingsLoader
    {
        protected override string DataFile { get { return "travelroutes.xml"; } }
        protected override string RootNode { get { return "travelroutes"; } }

        protected override void OnInitializeLoading()
        {
            TravelRoute.repo = new Dictionary<string, TravelRoute>();
        }

        protected override void OnLoadIncremental(ContentType contentType, XmlNode root, string fullFilePath)
        {
            foreach (XmlNode n in root.SelectNodes("route"))
            {
                TravelRoute r = new TravelRoute(n);
                // AddIncremental decides what happens when a name is already present.
                AddIncremental(TravelRoute.repo, r.name, r, contentType, fullFilePath);
            }
        }

        protected override void OnFinalizeLoading()
        {
            Debug.Log("Read " + TravelRoute.repo.Count + " TravelRoutes");
        }
    }
}
