using System.Collections.Generic;
using UnityEngine;

namespace PRIVIVAN.Model
{
    /// <summary>
    /// The ships in a town's harbour. Each sea route, keyed by its name, gets one offer, rolled
    /// from GlobalSettings.harbor when first asked. A booked passage is the town's building state
    /// "harbor_booked_route" with its duration in days in val3, where Journey reads it.
    /// </summary>
    public class Harbor
    {
        class Offer { public string type, name; public int cost, days; }

        string location;
        Dictionary<string, Offer> offers = new Dictionary<string, Offer>();

        public Harbor(string location)
        {
            this.location = location;
        }

        Offer offer(string route)
        {
            Offer o;
            if (!offers.TryGetValue(route, out o))
            {
                GlobalSettings.HarborSettings hs = GlobalSettings.harbor;
                GlobalSettings.HarborSettings.ShipType st = hs.ships[Random.Range(0, hs.ships.Count)];
                float dist = TravelRoute.repo[route].distance;
                o = new Offer { type = LanveLio.Loca(st.name), name = LanveLio.Loca(hs.randomshipname),
                    cost = Mathf.RoundToInt(dist * st.costpermile * hs.randompricemult),
                    days = Mathf.CeilToInt(dist / (st.basespeed * hs.randomspeedmult)) };
                offers.Add(route, o);
            }
            return o;
        }

        public string getShipType(string route) { return offer(route).type; }
        public string getShipName(string route) { return offer(route).name; }
        public int getShipCost(string route) { return offer(route).cost; }
        /// <returns>days at sea</returns>
        public int getShipTime(string route) { return offer(route).days; }

        /// <summary>
        /// The active party pays; RPGException when its purses hold too little.
        /// </summary>
        public void bookPassage(string route)
        {
            MCPIF.cp.ap.changeWealth(-getShipCost(route));
            MCPIF.cp.getBuildingState(location, "harbor_booked_" + route).val3 = getShipTime(route);
        }
    }
}
