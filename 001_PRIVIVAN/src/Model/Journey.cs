/*
 * Tracks a party travelling along a TravelRoute and decides when travel has to stop. percOnRoute
 * runs from 0 at fromTown to 1 at toTown, and travelDir is +1 or -1. updateJourney, called
 * repeatedly, advances the position by elapsed time times travelSpeed and spends AU through
 * updateNextAU. It then checks, in order, route events, the afterrest event, arrival, the camp
 * suggestion and the daily random encounter. Every stop goes through doBreak, which records
 * breakReason and clears moving; continueJourney resumes travel. ReadLegacyJourneyXML converts
 * time stamps from older saves into the long fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using System.Xml.Serialization;
using System.Xml;

namespace PRIVIVAN.Model
{
    public class Journey 
    {
        /// <summary>
        /// A single step can overshoot past 0 or 1; updateJourney then reports arrival instead of
        /// clamping.
        /// </summary>
        public float percOnRoute;      // 0 zero town1, 1 town2
        public long lastUpdateL;       // time of last update
        bool _move;                  // are we in movement
        /// <summary>
        /// +1 travels from fromTown towards toTown, -1 the reverse; the from and to properties
        /// derive from it.
        /// </summary>
        public int travelDir;                 
        public long lastBreakL;        // time of last Camp (cannot camp two days in a row )
        public long lastCheckL;        // keep track of timechange, 
        public bool forcedmarch;       // double Travelspeed, consumes twice the AU, no random encounters
        public string startloc;       // remember the starting location (mainly for sea vis)
        


        /// <summary>
        /// Route distance covered per hour on sea routes, fixed in initJourney.
        /// </summary>
        public float shipPassageSpeed;

        /// <summary>
        /// Restored through routeName, which looks the route up by name in TravelRoute.repo.
        /// </summary>
        [XmlIgnore] // root is saved this way
        public TravelRoute    route;       // rememebr which rout we are on
        
        /// <summary>
        /// Moves ahead by one hour divided by AUusage for each AU point removed. While the party is
        /// stopped it is pushed forward by the elapsed time, so stops cost no AU.
        /// </summary>
        public long            nextAUupdateL;    // when is the next calc of AU
        public long            nextRandomCheckL; // when to plan the next random encounter
        public long            nextRandomTimeL;   // when will the encounter happen

        /// <summary>
        /// Event chosen by the daily random check; it is attempted once nextRandomTimeL is reached
        /// and then cleared.
        /// </summary>
        [XmlIgnore]
        protected RouteEvent        nextRandomEvent;   // what random        
        /// <summary>
        /// Ids of hostel and event entries already triggered in the current direction, so each
        /// fires once; cleared by turnAround and initJourney.
        /// </summary>
        protected List<int>         hadevents;
        /// <summary>
        /// Set by wasRest so that the next moving update rolls once for an afterrest event.
        /// </summary>
        protected bool              doCheckAfterrestEvent;
        private GlobalSettings.TravelSettings settings ;


        /// <summary>
        /// Saved through CurrentEventID.
        /// </summary>
        [XmlIgnore]
        public RouteEvent currentevent { get; set; } // remember what event we encountered last

        public bool moving          // are we in movement
        {                           // if not in movement, only AU get calculated
            set { _move = value; }
            get { return _move; }
        }

        /// <summary>
        /// Setting the name replaces route with the entry of that name in TravelRoute.repo.
        /// </summary>
        public string routeName {
            get { return route.name; }
            set { route = TravelRoute.repo[value]; }
        }

        /// <summary>
        /// Saves the current event as its id, with -1 meaning none. Assigning -1, or an id missing
        /// from TravelRoute.fullEventList, leaves currentevent unchanged.
        /// </summary>
        public int CurrentEventID {
            get
            {
                if (currentevent == null)
                    return -1;
                else
                    return currentevent.id;
            }
            set
            {
                RouteEvent rm;
                if(value > -1 && TravelRoute.fullEventList.TryGetValue(value, out rm))
                {
                    currentevent = rm;
                }
            }
        }

        
        

        public string breakReason { get; set; }

        [XmlIgnore] // used by the Map System
        public string breakDetail { get; private set; }

        /// <summary>
        /// Reads the six time stamps from an older journey element. A lastUpdate of 0, or one that
        /// is missing, leaves all fields as they are.
        /// </summary>
        public void ReadLegacyJourneyXML ( XmlNode jroot ) {
            float xg = XmlTools.tryGetChildFloat(jroot, "lastUpdate", 0);
            if(xg == 0 )
            {
                return;
            }

            float gt;
            // The lastUpdate value alone decides the format for all six entries: below 1,000,000
            // they are float day counts, otherwise they are already long time stamps.
            bool fromfloat = xg < 1000000;
            foreach(string nod in new[] { "lastUpdate", "lastBreak", "lastCheck", "nextAUupdate", "nextRandomCheck", "nextRandomTime" })
            {
                long val;
                
                if(fromfloat)
                {
                    gt = XmlTools.tryGetChildFloat(jroot, nod, 0);
                    float ptg = Mathf.FloorToInt(gt);
                    // The whole days and the fraction are converted separately. For 2.5, this
                    // gives 2 * 24 * oneHourLong plus the rounded 0.5 * 24 * oneHourLong.
                    val = ((long)ptg) * 24 * DSATime.oneHourLong + Mathf.RoundToInt ( (gt-ptg)*24*DSATime.oneHourLong);
                }
                else
                {
                    val = XmlTools.tryGetChildLong(jroot, nod, 0);
                }
                switch (nod)
                {
                    case "lastUpdate":lastUpdateL = val;break;
                    case "lastBreak": lastBreakL = val; break;
                    case "lastCheck": lastCheckL = val; break;
                    case "nextAUupdate": nextAUupdateL = val; break;
                    case "nextRandomCheck":nextRandomCheckL = val; break;
                    case "nextRandomTime": nextRandomTimeL = val; break;
                }
            }
            
        }

        /// <summary>
        /// Applies the legacy conversion to the party's active and saved journeys, but only where
        /// the matching element exists and the journey object is present.
        /// </summary>
        public static void FixAllJourneyXML (Party p, XmlNode root)
        {
            XmlNode jroot = root.SelectSingleNode("journey");
            if(jroot != null )
            {
                if(p.journey != null)
                    p.journey.ReadLegacyJourneyXML(jroot);
            }
            jroot = root.SelectSingleNode("savedJourney");
            if (jroot != null)
            {
                if (p.savedJourney != null)
                    p.savedJourney.ReadLegacyJourneyXML(jroot);
            }

        }

        /// <summary>
        /// Start town for the current direction: fromTown when travelDir is 1, otherwise toTown. to
        /// mirrors this and returns toTown unless travelDir is -1.
        /// </summary>
        public string from { 
            get {
                if (travelDir == 1)
                    return route.fromTown;
                return route.toTown;
            } 
        }
        public string to { 
            get {
                if (travelDir == -1)
                    return route.fromTown;
                return route.toTown;
            } 
        }

        

        /// <summary>
        /// Leaves route null until routeName is assigned; settings come from GlobalSettings.travel.
        /// </summary>
        public Journey()
        {
            settings = GlobalSettings.travel;
            lastBreakL=0;
            lastCheckL = 0;
            nextRandomCheckL = 0;
            nextRandomTimeL = 0;
            nextRandomEvent = null;
            hadevents = new List<int>();
            oldts = 0;
            doCheckAfterrestEvent = false;
        }

        /// <summary>
        /// Places the journey, stopped and without forced march, at the starting end of
        /// travelroute. Sea routes take their speed from the booked harbor passage unless
        /// forceShipSpeed is nonzero, and add the seajourney effect that arrival removes again.
        /// </summary>
        private void initJourney(bool directionPlus, TravelRoute travelroute, string startlocation, float forceShipSpeed = 0)
        {
            startloc = startlocation;
            route = travelroute;
            hadevents = new List<int>();
            doCheckAfterrestEvent = false;

            if (directionPlus)
            {
                travelDir = 1;
                percOnRoute = 0;
            }
            else
            {
                travelDir = -1;
                percOnRoute = 1.0f;
            }

            moving = false;
            forcedmarch = false;
            route = travelroute;


            lastBreakL = MCPIF.currentTimeL ;

            lastCheckL = MCPIF.currentTimeL  + DSATime.oneHourLong;
            // forcedmarch was just reset, so this first AU interval uses the unforced rate for the
            // current time of day.
            nextAUupdateL = MCPIF.currentTimeL + DSATime.oneHourLong / AUusage;
            
            Debug.Log("Setting next Random Check to 'just now'");
            // A check due now means the first moving update rolls for an encounter immediately.
            nextRandomCheckL = MCPIF.currentTimeL;
            nextRandomTimeL = MCPIF.currentTimeL +  DSATime.oneDay;

            
            
            if(route.type != RouteType.land)
            {
                if(forceShipSpeed == 0 )
                {
                    // The booking is found under startloc with the key "harbor_booked_" plus the
                    // route name, and val3 is the passage length in days. With distance 240 and
                    // val3 2, the speed is 240 / 2 / 24 = 5 per hour.
                    BuildingState bs = MCPIF.cp.getBuildingState(startloc, "harbor_booked_" + route.name);

                    Debug.Log("Retrieving passage with ID " + startloc + ".harbor_booked_" + route.name + ", Journey duration is " + bs.val3);
                    shipPassageSpeed = route.distance / bs.val3/24;
                }
                else
                {
                    Debug.Log("Forcing ship Passage speed to " + forceShipSpeed);
                    shipPassageSpeed = forceShipSpeed;
                }
                // and some effect to remind the player to prebase journey
                
                MCPIF.cp.addDurableEffect("seajourney");
            }

            oldts = 0;

        }


        public Journey(bool directionPlus, TravelRoute travelroute, string startlocation )
        {
            settings = GlobalSettings.travel;
            initJourney(directionPlus, travelroute, startlocation);
            
        }

        /// <summary>
        /// Restores a journey at a known position. The clamped position overrides the start that
        /// initJourney set, so 1.3 becomes 1.
        /// </summary>
        public Journey(bool directionPlus, TravelRoute travelroute, string startlocation, float position, float forceShipSpeed = 0 )
        {
            settings = GlobalSettings.travel;
            initJourney(directionPlus, travelroute, startlocation, forceShipSpeed);
            // only loading
            percOnRoute = Mathf.Clamp01(position);
                
        }

        /// <summary>
        /// Last land speed that was logged, so each change is logged only once.
        /// </summary>
        private float oldts = 0;
 
        /// <summary>
        /// On land, the base speed for the road quality at the current position is multiplied by
        /// nightSpeed outside the nightFrom..nightTo daylight window, by forcedSpeed during a
        /// forced march, and by the weather factor. For example, base 4, night 0.5 and weather 0.75
        /// give 1.5. The trace string is logged only when the result is 0. Sea routes return
        /// shipPassageSpeed unchanged.
        /// </summary>
        public float travelSpeed
        {
            get
            {
                if (route.type == RouteType.land)
                {
                    string sm;
                    TravelRoute.LandRouteQuality rtq = route.getRoadQ(percOnRoute * 100.0f);
                    float baseSpeed = settings.getLandSpeed(rtq.speedtype, rtq.quality);
                    sm = string.Format("Base Speed for {0} / {1} = {2}",rtq.speedtype,rtq.quality, baseSpeed);
                    
                    DSATime dt = MCPIF.ctime;
                    // Night ?
                    if (dt.timeFraction >= settings.nightFrom || dt.timeFraction <= settings.nightTo)
                    {
                        baseSpeed *= settings.nightSpeed;
                        sm += "\nx Nightspeed for journey after " + settings.nightFrom + " or before " + settings.nightTo + " = " + baseSpeed;
                    }
                    //  March ?
                    if (forcedmarch)
                    {
                        // forced march modifier
                        baseSpeed *= settings.forcedSpeed;
                        sm += "\nx Forced March Multiplier " + settings.forcedSpeed + " = " + baseSpeed;
                    }
                    // Weather
                    float temp = settings.getWeatherSpeed(MCPIF.cp.weather.uwsValue);
                    baseSpeed *= temp;
                    sm += "\nx Weathermod " + temp + " for " + MCPIF.cp.weather.uwsValue + " = " + baseSpeed;
                    
                    if ( oldts != baseSpeed )
                    {
                        MCPIF.Log("new Journey speed now " + baseSpeed);
                        oldts = baseSpeed;
                    }
                    if (baseSpeed == 0)
                        Debug.Log(sm);
                    return baseSpeed;

                }
                // Sea Route is generic
                return shipPassageSpeed;
            }
        }

        /// <summary>
        /// AU points spent per hour: auday, multiplied by aunight at night, then scaled by
        /// forcedmarchmod and rounded up. For example, auday 2, aunight 2 and forcedmarchmod 1.5
        /// give ceil(6) = 6.
        /// </summary>
        public int AUusage
        {
            get
            {
                int AUusage = settings.auday;
                // Night ?
                DSATime dt = MCPIF.ctime;
                if (dt.timeFraction >= settings.nightFrom || dt.timeFraction <= settings.nightTo)
                {
                    AUusage *= settings.aunight;
                }
                if (forcedmarch)
                {
                    // forced march modifier
                    AUusage = Mathf.CeilToInt(AUusage * (float)settings.forcedmarchmod);
                }


                return AUusage;
            }
        }

        /// <summary>
        /// Clears the break data and sets lastUpdateL to now, so the paused time is never turned
        /// into distance. With resetAUup, the AU timer and the last camp time also restart from
        /// now.
        /// </summary>
        public void continueJourney ( bool resetAUup = false)
        {
            Debug.Log("Journey: continueJourney called, resetAU " + resetAUup);
            // after each break, the AU countdown continues
            if ( resetAUup )
            {
                nextAUupdateL = MCPIF.currentTimeL + DSATime.oneHourLong / AUusage;
                lastBreakL = MCPIF.currentTimeL;
            }
            // reset Break data
            breakReason = "";
            breakDetail = "";
            currentevent = null;
            moving = true;
            lastUpdateL = MCPIF.currentTimeL;                    
            
        }

        public void stopMoving ()
        {
            moving = false;
        }

        /// <summary>
        /// Player-initiated stop, which by default also rolls a camp.
        /// </summary>
        public void userBreak( bool generateCamp = true )
        {
            doBreak ("userbreak", generateCamp);
        }

        /// <summary>
        /// Every stop passes through here. A camp builds a random rest event and restarts the camp
        /// interval. Clearing moving makes the later movement and random checks of updateJourney
        /// skip.
        /// </summary>
        public void doBreak(string reason, bool camp=false)
        {
            Debug.Log("Journey: DoBreak called, " + reason + ", camp: " + camp);
            breakReason = reason;
            if (camp)
            {
                generateRandomCamp();
                lastBreakL = MCPIF.currentTimeL;
            }
            
            moving = false;           
        }

        /// <summary>
        /// Only hunt, rest and herb events can be found. The first character tries up to three
        /// rolls in turn: orientierung when the event's hint is known, orientierung with modifier 2
        /// when the place is already in knownPlaces, then wildnisleben. On success the journey
        /// stops with this event. The place is added to knownPlaces only when the remembered-place
        /// roll was not attempted and the event's route is not "random".
        /// </summary>
        private bool checkRestEvent( RouteEvent ev)
        {
            if (ev.type != "hunt" && ev.type != "rest" && ev.type != "herb")
                return false;
            
            bool didit = false;
            Dice.SkillRoll sr;
            
            if ( MCPIF.cp.tipKnown(ev.hint))
            {
                // automatically known, wider radius
                sr = MCPIF.cp.ap.character[0].checkSkill("orientierung",0);
                didit = sr.isSuccess;
            }
            // previously known
            bool widerradius = false;
            if (!didit)
            {
                // remembered places can be found more easily, if they are within wider radius
                if ( MCPIF.cp.knownPlaces.Contains(ev.id) ) {
                    // slightly modified orientierung+2 for general orientation
                    sr = MCPIF.cp.ap.character[0].checkSkill("orientierung", 2);
                    didit = sr.isSuccess;
                    widerradius = true;
                }
            }
            
            if (!didit)
            {
                // wildnisleben        
                sr = MCPIF.cp.ap.character[0].checkSkill("wildnisleben", 0);
                didit = sr.isSuccess;
            }
            if(didit)
            {
                // remember place   - but only if actually in range
                if(!widerradius)
                {
                    if(ev.route != "random")
                        MCPIF.cp.knownPlaces.Add(ev.id);
                }
                doBreak("event");
                currentevent = ev;
            }
            
            return didit; 
        }

        /// <summary>
        /// Picks a uniformly random afterrest event of the route and stops for it; returns false
        /// when the route has none.
        /// </summary>
        private bool chooseAfterrestEvent()
        {
            // afterrest events normally dont check for chances, they just trigger
            // if there is one at the rest location
            List<RouteEvent> afters = route.getRandomEventsByType("afterrest");
            if(afters.Count > 0)
            {
                doBreak("event");
                currentevent = afters[UnityEngine.Random.Range(0, afters.Count)];
                return true;
            }
            return false;
        }

        /// <summary>
        /// Update of Journey. Returns true if a stop has happened
        /// </summary>
        /// <returns></returns>
        public bool updateJourney()
        {
           

            // update current time 
            long passedTime = MCPIF.currentTimeL - lastUpdateL;  // in seconds
                        
            // lastUpdateL advances even while the party is stopped, so time spent stopped is never
            // converted into distance.
            lastUpdateL = MCPIF.currentTimeL;

            // first update current position
            if (moving && passedTime > 0)
            {
                // movement
                float oldpos = percOnRoute;

                // Elapsed hours times speed, signed by direction, divided by route.distance, gives
                // the change in route fraction. Two hours at speed 3 on a route of length 60 move
                // 6 / 60 = 0.1.
                float distancepx = travelDir * ( (float) passedTime / DSATime.oneHourLong * travelSpeed);
                percOnRoute = percOnRoute + distancepx / route.distance;

                // land route use quality
                // sea route is generic
                if ( route.type == RouteType.land )
                {
                    // update weather area
                    TravelRoute.LandRouteQuality rtq = route.getRoadQ(percOnRoute * 100.0f);
                    // The road type at the new position selects the weather area; sea routes
                    // always count as coast.
                    if (rtq.type == LandRouteType.mountain) {
                        MCPIF.cp.area = WeatherForecast.Area.mountain;
                    } else if (rtq.type == LandRouteType.seawater ) {
                        MCPIF.cp.area = WeatherForecast.Area.coast;
                    } else {
                        MCPIF.cp.area = WeatherForecast.Area.general;
                    }

                } else {
                    MCPIF.cp.area = WeatherForecast.Area.coast;
                }

                    //  update AU to calc temperature drop
                    if ( updateNextAU() ) {
                        // Running out of AU has already stopped the journey inside updateNextAU.
                        return true;
                }

                // collect near events
                List<RouteEvent> foundevents = route.getEventsByPos(oldpos * 100.0f, percOnRoute * 100.0f);
                // Events between the old and the new position are tried in list order; the first
                // one that triggers ends the update, and later ones are not examined this time.
                foreach (RouteEvent ev in foundevents)
                {
                    if(checkRestEvent (ev) )
                    {
                        // there was a resting Event !
                        return true;
                    }
                    if(checkStandardEvent (ev))
                    {
                        return true;
                    }
                }
                // The flag is cleared before the roll, so each rest gives exactly one afterrest
                // chance, and only a roll of 1 triggers it.
                if ( doCheckAfterrestEvent )
                {
                    doCheckAfterrestEvent = false;
                    // force afterrest Check
                        if ( GlobalSettings.camp.afterRestEventProb.roll() == 1)
                        {
                            if(chooseAfterrestEvent())
                            {
                                // an afterrest Event was triggered
                                return true;
                            }
                        }
                }
            }
            else {
                // keep AU running during stops
                nextAUupdateL += passedTime;
            }




            // check if we are at end of route ?
            if ((percOnRoute >= 1.0f && travelDir == 1) || (percOnRoute <= 0.0f && travelDir == -1))
            {
                // Arrival is checked even when the party is not moving; breakDetail receives the
                // town at the end reached.
                doBreak("arrival");
                breakDetail = (travelDir == 1) ? route.toTown : route.fromTown;
                // remove the sea Journey marker
                MCPIF.cp.removeDurableEffect("seajourney");
                return true;
            }
            
           

            // Check for camp suggestion
            if (moving && route.type == RouteType.land )
            {
                // A camp is suggested on land when the last break lies more than breakInterval
                // days back and either it is outside travel hours (at or after travelTo, or at or
                // before travelFrom) or lowestAU() is below 10.
                DSATime ndt = MCPIF.ctime;
                long breakintervall = (long)(settings.breakInterval * DSATime.oneDay);
                // if its light, we are on pilgrimate, if last break was more than a day ago
                float time = ndt.timeFraction;
                int lowestAU = MCPIF.cp.ap.lowestAU();
                if (lastBreakL < (ndt.timestamplong - breakintervall) )
                {
                    if (time >= settings.travelTo || time <= settings.travelFrom || lowestAU < 10)
                    {
                        doBreak("camp_suggest",true);
                        return true;
                    }
                }                
            }

            
            // check for Random events, each date
            if ( moving && nextRandomCheckL <= MCPIF.currentTimeL )
            {
                StringBuilder sb = new StringBuilder();
                // next Random roll for tomorrow
                sb.AppendFormat("JOURNEY: Doing Random Check, nextcheck was {0}, ctime {1}, next Check at", nextRandomCheckL / 86400.0f, MCPIF.currentTime );
                // The next check moves to dateFractionLong * oneDay plus one day, so checks follow
                // that day grid rather than running 24 hours after the previous one.
                nextRandomCheckL = MCPIF.ctime.dateFractionLong * DSATime.oneDay + DSATime.oneDay;

                
                sb.AppendFormat("next Check at {0}\n", nextRandomCheckL / 86400.0f );
                // With no encounter chance, or no random event available at this position, the
                // encounter time goes one day past the next check, so it cannot fire before the
                // next roll.
                bool hasChance = GlobalSettings.travel.hasRandomEncounter(route.type == RouteType.land);
                if (!hasChance)
                {
                    nextRandomTimeL = nextRandomCheckL + DSATime.oneDay;
                    sb.AppendFormat("No Random Encounter, Setting nexttime to {0}", nextRandomTimeL / 86400.0f);
                }
                else
                {
                    // What events are near AND allowed
                    List<RouteEvent> nvs = route.getRandomEvents(percOnRoute * 100.0f);
                    sb.AppendLine("Available Random encounter number: " + nvs.Count);
                    foreach ( RouteEvent re in nvs)
                    {
                        sb.Append ( re.rName + ", ");
                    }
                    sb.AppendLine();
                    if (nvs != null && nvs.Count > 0)
                    {
                        // The chosen event gets a time between now and the next check, so it fires
                        // within the current day. A totenschiff instead waits for the first hour
                        // of a day: it fires now if that hour is running, otherwise half an hour
                        // into the next day.
                        nextRandomEvent = getWeightedRandom(nvs);
                        // if totenschiff, check moon phase
                        if(nextRandomEvent.rName == "totenschiff")
                        {
                            // if it is not midnight, we do this tomorrow at midnight
                            if ( MCPIF.ctime.timeFractionLong < DSATime.oneHourLong )
                            {
                                nextRandomTimeL = MCPIF.currentTimeL;
                            } else
                            {
                                nextRandomTimeL = MCPIF.ctime.dateFractionLong * DSATime.oneDay + DSATime.oneDay + DSATime.oneHourLong / 2;
                            }

                        } else
                        {
                            nextRandomTimeL = MCPIF.currentTimeL + UnityEngine.Random.Range(0, (int)(nextRandomCheckL - MCPIF.currentTimeL));
                        }
                        sb.AppendLine("Random encounter '" + nextRandomEvent.rName + "' at: " + (nextRandomTimeL / 86400.0f) );
                    }
                    else {
                        nextRandomTimeL = nextRandomCheckL + DSATime.oneDay;
                        sb.AppendLine("No Randomevents available");
                    }
                }
                Debug.Log (sb.ToString());
            }
            // The encounter is dropped after one attempt. checkStandardEvent starts only hostel
            // and event types not yet had, so any other type ends here without a stop.
            if (moving && nextRandomTimeL <= MCPIF.currentTimeL && nextRandomEvent != null)
            {
                Debug.LogWarning("JOURNEY: executing Random Encounter " + nextRandomEvent.rName + "/" + nextRandomEvent.rType);
                if(checkStandardEvent(nextRandomEvent))
                {
                    nextRandomEvent = null;
                    return true;
                } 
                nextRandomEvent = null;
            }
            

            // True when the journey was already stopped or an earlier step stopped it without
            // returning.
            return !moving;
        }
        /// <summary>
        /// used from console cat
        /// </summary>
        /// <param name="eventid"></param>
        public void forceNextRandomEvent (int eventid )
        {
            // Unknown ids are ignored. A known one fires on the next update in which the party is
            // moving, because its time is now.
            if(TravelRoute.fullEventList.ContainsKey(eventid))
            {
                nextRandomEvent = TravelRoute.fullEventList[eventid];
                nextRandomTimeL = MCPIF.currentTimeL;
            }
            
        }

        /// <summary>
        /// Uniform pick over the list; the only caller passes a non-empty list.
        /// </summary>
        private RouteEvent getWeightedRandom ( List<RouteEvent> randoms )
        {
            // for now, just equal chances               
            return randoms[UnityEngine.Random.Range(0, randoms.Count)];
        }


        /// <summary>
        /// On land, removes one AU point for each interval of one hour divided by AUusage that
        /// nextAUupdateL lags behind now. With AUusage 2 and a lag of 1.5 hours, three points go.
        /// When removeAU fails, the journey stops with camp_force and a camp. Sea routes spend no
        /// AU here.
        /// </summary>
        private bool updateNextAU()
        {
            // Update AU
            if (route.type == RouteType.land)
            {
                while (nextAUupdateL < MCPIF.currentTimeL)
                {
                    nextAUupdateL += DSATime.oneHourLong / AUusage;
                    if (!MCPIF.cp.ap.removeAU(1))
                    {
                        // no more AU, force break and maybe camp !
                        doBreak("camp_force",true);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// check randomchecks that had no chance as they are misplaced or DC to high
        /// </summary>
        /// <param name="ev"></param>
        /// <returns></returns>
        private bool checkStandardEvent(RouteEvent ev)
        {
            // Hostel and event entries fire once per id per direction. currentevent receives a new
            // RouteEvent built from ev, not ev itself.
            if(ev.type == "hostel" || ev.type == "event")
            {
                if (hadevents.Contains(ev.id))
                    return false;
                    
                hadevents.Add(ev.id);
                doBreak("event");
                currentevent = new RouteEvent(ev);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets currentevent to the first event called name on the given route, without stopping
        /// the journey. currentevent ends up null if no event matches, and stays unchanged if the
        /// route is unknown.
        /// </summary>
        public void forceCurrentEvent(string route, string name )
        {
            if(!TravelRoute.events.ContainsKey(route))
            {
                Debug.LogWarning("ForceEvent: route " + route + " unknown, ignoring");
                return;
            }
            currentevent = null;
            foreach ( RouteEvent ev in TravelRoute.events[route]) {
                if( ev.rName == name)
                {
                    Debug.Log("ForceEvent: Event " + route + ":" + name + " found, setting as current");
                    currentevent = ev;
                    break;
                }
            }
            if(currentevent== null )
            {
                Debug.Log("ForceEvent: Event " + route + ":" + name + " NOT found, currentevent is null");
                return;
            
            }
            
        }

        /// <summary>
        /// Builds a randomrest event with camp modifiers. On a wildnisleben roll at -4 that
        /// succeeds, the leftover skill points are split in turn: rest draws 0..total, hunt draws
        /// from what remains, then water, and herb gets the rest. For example, with restskill 7,
        /// rest 3 leaves 4 and hunt 4 leaves 0. On failure, each of the four gets its own
        /// Dice.roll(6,0,1) minus 4.
        /// </summary>
        private void generateRandomCamp()
        {
            currentevent = new RouteEvent("randomrest");

            // wildnisleben        
            Dice.SkillRoll sr = MCPIF.cp.ap.character[0].checkSkill("wildnisleben",-4);
            if ( sr.isSuccess)
            {                
                int totalrest = sr.restskill; // +0 - 9
                totalrest = totalrest - addCEMod("rest", totalrest); // 0 - 9 
                if ( totalrest > 0 ) {
                    totalrest = totalrest - addCEMod("hunt", totalrest);
                }
                if ( totalrest > 0 ) {
                    totalrest = totalrest - addCEMod("water", totalrest);
                }
                if ( totalrest > 0 )
                    currentevent.addMod("herb", totalrest);
                
            }
            else
            {
                // add 1-6 for each but reduce by 4 // 0-5
                currentevent.addMod("rest", Dice.roll(6,0,1)-4);
                currentevent.addMod("hunt", Dice.roll(6, 0, 1) - 4);
                currentevent.addMod("water", Dice.roll(6,0,1)-4 ); 
                currentevent.addMod("herb", Dice.roll(6, 0, 1) - 4);
            }
        }

        /// <summary>
        /// The integer Random.Range excludes its upper bound, so the draw is 0..max inclusive. A
        /// draw of 0 adds no modifier, and the amount is returned so the caller can subtract it.
        /// </summary>
        private int addCEMod(string name, int max )
        {
            int m = UnityEngine.Random.Range(0, max + 1);
            if (m > 0)
            {
                currentevent.addMod(name, m);
            }
            return m;
        }

        /// <summary>
        /// Sea journeys keep their direction.
        /// </summary>
        public void turnAround()
        {
            if ( route.type == RouteType.land) {
                travelDir = travelDir * -1;
                // reset Events so they can happen again
                hadevents.Clear();
            }
        }

        /// <summary>
        /// called from the 'rest' action, to trigger possible afterrest events
        /// </summary>
        public void wasRest()
        {
            // Restarts the camp interval and arms the one-time afterrest roll for the next moving
            // update.
            lastBreakL = MCPIF.currentTimeL ;
            doCheckAfterrestEvent = true;
        }

        /// <summary>
        /// Returns LandRouteType.none for sea routes.
        /// </summary>
        public LandRouteType getCurrentLandroutetype ()
        {
            if (route.type == RouteType.land)
            {
                TravelRoute.LandRouteQuality rtq = route.getRoadQ(percOnRoute * 100.0f);
                return rtq.type;
            }
            return LandRouteType.none;
            
        }

        /// <summary>
        /// returns a term for current movement type
        /// </summary>
        public string getMovementType ()
        {
            // Returns localization keys; any land type other than mountain, forest or swamp maps
            // to the road key.
            if (route.type == RouteType.land)
            {
                TravelRoute.LandRouteQuality rtq = route.getRoadQ(percOnRoute * 100.0f);
                if ( rtq.type == LandRouteType.mountain )
                    return "maptext_rt_mountain";
                else if ( rtq.type == LandRouteType.forest)
                    return "maptext_rt_forest";
                else if ( rtq.type == LandRouteType.swamp)
                    return "maptext_rt_swamp";
                else
                    return "maptext_rt_road";
            }
            
            return "maptext_rt_sea";
        }

        public override string ToString()
        {
            // Position is shown as a percentage truncated to two decimals: 0.123456 gives 12.34%.
            return "[Journey: " + getMovementType() + ", Pos " + Mathf.Floor(percOnRoute *10000)/100.0f + "%, Dir " + travelDir + ", moving " + moving + ", route " + routeName + "]";
        }
    }
}
