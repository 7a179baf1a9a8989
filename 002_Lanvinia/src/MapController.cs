/*
 * Runs travel on the world map. It indexes the map view's paths by town, lets the player pick a
 * destination by land or sea, and creates a Journey or adopts one passed in. It then advances that
 * journey every frame. The string mapmode acts as the state: "landroutes", "searoutes" and
 * "directfly" while choosing, "movingLand" and "movingSea" while travelling, and "pause",
 * "arrival" and "close" afterwards. When Journey.updateJourney reports a stop, travel() branches
 * on breakReason to camp dialogs, arrival or route events, and several of these resume through
 * startMoving. State is shared through static MCP fields (cp.journey, lockMovementScene,
 * lockMovement) and TimeController.timeMode and holdQueue. SetMapView must run first, because it
 * assigns mv and, in sea mode, the harbor that askSearouteInfo reads.
 */
using System;
using System.Collections.Generic;
using KGF;
using PRIVIVAN;
using PRIVIVAN.Model;
using UnityEngine;
using HutongGames.PlayMaker;
using Jurassic;

public class MapController : MonoBehaviour 
{
	/// <summary>
	/// Map view driven by this controller; SetMapView links it back through mv.mc.
	/// </summary>
	public MapView mv;
	/// <summary>
	/// Update advances travel only in "movingLand" or "movingSea", and closeMap acts only in the
	/// three selection modes.
	/// </summary>
	public string mapmode = "landroutes";
	public GameObject btClose;
	/// <summary>
	/// Current town name, used as the key into pathbyname; getDestinations indexes the dictionary
	/// directly, so an unknown town throws KeyNotFoundException.
	/// </summary>
	public string location;
	public string target;
	public StrudeMeshCreate currentRoad;
	public MapPathView currentPath;
	public bool lastRouteLand;
	/// <summary>
	/// Set by forceCamp; when non-empty, endPause resumes at once instead of asking whether to
	/// continue or turn around.
	/// </summary>
	public string afterRestCallback = string.Empty;
	
	/// <summary>
	/// Built lazily, mapping each town to every path that has it at either end; resetMapController
	/// clears it so the next query rebuilds it.
	/// </summary>
	Dictionary<string, MapPathView[]> pathbyname;

	float percRoute;
	float moveSpeed;
	float percPerSec;
	float needPause;
	/// <summary>
	/// Game time at which the current stop began; startMoving compares it with the current time to
	/// tell the journey whether time passed during the break.
	/// </summary>
	long breakStart;
	PRIVIVAN.Model.Journey journey;
	/// <summary>
	/// Harbor for the current location, created only by SetMapView in "searoutes" mode.
	/// </summary>
	PRIVIVAN.Model.Harbor h;
	
	public Journey currentJourney
	{
		get{ return journey; }
	}
	
	/// <summary>
	/// Returns the far town of each path at location that matches the mode: sea picks every
	/// non-land type, land picks only land. For path A-B with location "B", this adds "A". A loop
	/// path (both ends equal location) adds location itself.
	/// </summary>
	public string[] getDestinations(bool useSea=false)
	{
		if (pathbyname == null) initPathByName();

		MapPathView[] paths = pathbyname[location];
		var dest = new List<string>();

		for(int i=0;i<paths.Length;i++)
		{
			if( (useSea && paths[i].type != RouteType.land) || (!useSea && paths[i].type == RouteType.land) )
			{
				if (paths [i].townFrom == location)
					dest.Add (paths [i].townTo);
				else
					dest.Add (paths [i].townFrom);
			}
		}
		return dest.ToArray();
	}

	/// <summary>
	/// Same land/sea filter, but for any town and returning the paths themselves; an unknown town
	/// logs an error and returns null.
	/// </summary>
	public MapPathView[] getDestinationsMPV(string town, bool useSea=false)
	{
		if (pathbyname == null) initPathByName();

		if (pathbyname.ContainsKey(town))
		{
			MapPathView[] paths = pathbyname[town];
			var dest = new List<MapPathView>();
			
			for(int i=0;i<paths.Length;i++)
			{
				if( (useSea && paths[i].type != RouteType.land) || (!useSea && paths[i].type == RouteType.land) )
				{
					dest.Add (paths [i]);
				}
			}
			return dest.ToArray();
		}
		else
		{
			Debug.LogError("Town "+town+" not found in pathbyname");
			return null;
		}
	}

	/// <summary>
	/// Attaches the TravelRoute of the same name from the repo when one exists, then files the path
	/// under both end towns, so a loop path appears twice under its town.
	/// </summary>
	void initPathByName()
	{
		pathbyname = new Dictionary<string, MapPathView[]>();
		var tlist = new Dictionary<string, List<MapPathView>>();
		foreach(MapPathView mpp in mv.mappaths)
		{
			if (TravelRoute.repo.ContainsKey(mpp.name))
				mpp.route = TravelRoute.repo[mpp.name];
			if (!tlist.ContainsKey(mpp.townFrom))
				tlist.Add(mpp.townFrom, new List<MapPathView>());
			tlist[mpp.townFrom].Add(mpp);
			if (!tlist.ContainsKey(mpp.townTo))
				tlist.Add(mpp.townTo, new List<MapPathView>());
			tlist[mpp.townTo].Add(mpp);
		}
		
		foreach(string index in tlist.Keys)
			pathbyname.Add(index, tlist[index].ToArray());
	}

	/// <summary>
	/// Takes the text before the first "-" as the start town ("A-B" gives "A") and searches only
	/// that town's paths by exact name. pathbyname must already be built, since this method does
	/// not build it.
	/// </summary>
	MapPathView FindPathByname(string pathname)
	{
		string townfrom = pathname.Substring(0,pathname.IndexOf("-"));
		
		MapPathView[] testpath = pathbyname[townfrom];
		
		foreach(MapPathView path in testpath)
		{
			if (path.name == pathname)
				return path;
		}
		
		return null;
	}

	/// <summary>
	/// Links, opens and refreshes the view, locks scene movement and shows the close button. A
	/// pending "directfly" mode drops back to "landroutes" before the harbor check.
	/// </summary>
	public void SetMapView(MapView _mv)
	{
		this.mv = _mv;
		this.mv.mc = this;
		this.mv.currentLocation = this.location;
		if (mapmode == "directfly")
			this.mapmode = "landroutes";
		this.mv.open();
		this.mv.UpdateMainUIView();
		Debug.Log("TimeController STOP SetMapView");
		MCP.lockMovementScene = true;
		NGUITools.SetActive(this.btClose, true);
		
		if (mapmode == "searoutes")
		{
			this.h = new Harbor(location);
		}
	}

	/// <summary>
	/// Adopts an existing journey as the party's and switches to the moving map and time modes.
	/// Unlike forceJourney, it neither calls continueJourney nor releases lockMovementScene.
	/// </summary>
	public void prepareJourney(PRIVIVAN.Model.Journey j)
	{
		if (j == null)
			throw new PRIVIVAN.Model.RPGException("ForceJourney j cannot be null!");
		// Requires pathbyname to be built already, because FindPathByname does not build it.
		currentPath = FindPathByname(j.routeName);
		if (currentPath == null)
			throw new PRIVIVAN.Model.RPGException ("Path "+j.routeName+ " not found!");
		
		currentRoad = currentPath.GetComponent (typeof(StrudeMeshCreate)) as StrudeMeshCreate;
		NGUITools.SetActive(this.btClose, false);
		// From here on, failures are only logged; only a null journey or an unknown route reaches
		// the caller as an exception.
		try 
		{
			MCP.cp.journey = j;
			journey = MCP.cp.journey;
			Debug.Log("Travelling on Route "+currentPath.route.name+", distance "+currentPath.route.distance+", expected speed "+journey.travelSpeed+" MpH");
			journey.forcedmarch = false;
			this.mv.UpdateMainUIView();
			MCP.mInst.startTravel();
			// Only "searoutes" maps to "movingSea"; every other mode, including "pause", becomes
			// "movingLand".
			this.mapmode = (mapmode == "searoutes"? "movingSea":"movingLand");
			bool land = (this.mapmode == "movingLand");
			this.mv.beginJourney(this.journey,land);
			MCP.mInst.StatsController.IncrementJourneys(land);
			if (this.mapmode == "movingLand")
				TimeController.timeMode = TimeController.Mode.landtravel;
			else
				TimeController.timeMode = TimeController.Mode.seatravel;
			
			this.mv.UpdateMainUIView();
		}
		catch(System.Exception ex)
		{
			Debug.LogError("failed forcing journey: " + ex.ToString());
		}
	}

	/// <summary>
	/// Like prepareJourney, but it also releases scene movement and resumes. With askPause, a camp
	/// break reason sends the party straight into a nature camp; otherwise it resumes and lets the
	/// view ask about pausing.
	/// </summary>
	public void forceJourney(PRIVIVAN.Model.Journey j, bool askPause=false)
	{
		if (j == null)
			throw new PRIVIVAN.Model.RPGException("ForceJourney j cannot be null!");
		currentPath = FindPathByname(j.routeName);
		if (currentPath == null)
			throw new PRIVIVAN.Model.RPGException ("Path "+j.routeName+ " not found!");

		currentRoad = currentPath.GetComponent (typeof(StrudeMeshCreate)) as StrudeMeshCreate;
		NGUITools.SetActive(this.btClose, false);
		try 
		{
			MCP.cp.journey = j;
			journey = MCP.cp.journey;
			Debug.Log("Travelling on Route "+currentPath.route.name+", distance "+currentPath.route.distance+", expected speed "+journey.travelSpeed+" MpH");
			journey.forcedmarch = false;
			this.mv.UpdateMainUIView();
			MCP.mInst.startTravel();
			this.mapmode = (mapmode == "searoutes"? "movingSea":"movingLand");
			bool land = (this.mapmode == "movingLand");
			this.mv.beginJourney(this.journey,land);
			MCP.mInst.StatsController.IncrementJourneys(land);
			if (this.mapmode == "movingLand")
				TimeController.timeMode = TimeController.Mode.landtravel;
			else
				TimeController.timeMode = TimeController.Mode.seatravel;

			Debug.Log("TimeController GO beginJourney");
			MCP.lockMovementScene = false;

			if (askPause)
			{
				// Camp reasons re-lock scene movement and set "pause", undoing the unlock above
				// before the camp opens.
				if (journey.breakReason == "camp_force" || journey.breakReason == "camp_suggest")
				{
					MCP.lockMovementScene = true;
					this.mapmode = "pause";
					makeNatureCamp();
				}
				else
				{
					journey.continueJourney(false);
					mv.askPause();
					this.mv.UpdateMainUIView();
				}
			}
			else
			{
				journey.continueJourney(false);
				this.mv.UpdateMainUIView();
			}
		}
		catch(System.Exception ex)
		{
			Debug.LogError("failed forcing journey: " + ex.ToString());
		}
	}
	
	/// <summary>
	/// Calls during travel, pause or arrival are ignored. internalCloseMap also drops the path
	/// index.
	/// </summary>
	public void closeMap()
	{
		if(this.mapmode == "landroutes" || this.mapmode == "searoutes" || this.mapmode == "directfly")
		{
			this.mapmode = "close";

			internalCloseMap();
			MCP.mInst.closeMap(true);
		}
	}

	/// <summary>
	/// In "directfly" it loads the clicked town unless it is the current one, then closes. In route
	/// modes it keeps the clicked town's paths that reach location, or loop paths when the current
	/// town itself was clicked. Passing final as true skips the sea booking question.
	/// </summary>
	public void selectTown(string intname, bool final = false)
	{
		if (this.mapmode == "directfly")
		{
			if (intname != location)
				MCP.mInst.LoadLocation(intname);
			MCP.mInst.closeMap(intname == location);
			this.closeMap();
		}
		else if (this.mapmode == "landroutes" || this.mapmode == "searoutes")
		{
			MapPathView[] paths = getDestinationsMPV(intname, (this.mapmode == "searoutes"));
			this.target = string.Empty;
			var routes = new List<MapPathView>();
			foreach(MapPathView mpv in paths)
			{
				if (intname != location)
				{
					if (mpv.townFrom == location || mpv.townTo == location)
						routes.Add(mpv);
				}
				else
				{
					if( mpv.townFrom == location && mpv.townTo == location)
						routes.Add(mpv);
				}
			}

			// No connecting route: clicking the current town closes the map, and clicking any
			// other town does nothing.
			if (routes.Count == 0)
			{
				if (intname == location)
				{
					MCP.mInst.closeMap(intname == location);
					this.closeMap();
				}
				return;
			}
			else if (this.mapmode == "searoutes" && !final)
			{
				this.target = intname;
				this.currentPath = routes[0];
				this.currentRoad = currentPath.GetComponent(typeof(StrudeMeshCreate)) as StrudeMeshCreate;
				askSearouteInfo();
				return;
			}
			else if (routes.Count == 1)
			{
				this.target = intname;
				this.currentPath = routes[0];
				this.currentRoad = currentPath.GetComponent(typeof(StrudeMeshCreate)) as StrudeMeshCreate;
				beginJourney();
				return;
			}
			else
			{
				List<string> cntxtList = new List<string>();
				foreach(MapPathView mpv2 in routes)
				{
					// When exactly two routes share a route name, the second entry (cntxtList
					// already holds one) gets a "reverse" suffix.
					if (routes.Count == 2 && routes[0].route.name == routes[1].route.name && cntxtList.Count == 1)
						cntxtList.Add(LanveLio.Loca(mpv2.route.langtext)+" "+LanveLio.Loca("maptext_route_reverse"));
					else
						cntxtList.Add(LanveLio.Loca(mpv2.route.langtext));
				}
				// actionid indexes routes; -1 does nothing and leaves the map open.
				ContextAction.show(cntxtList.ToArray(), null, new ContextAction.callback
				                   (
					delegate(int actionid)
					{
						if (actionid > -1)
						{
							this.target = intname;
							this.currentPath = routes[actionid];
							this.currentRoad = currentPath.GetComponent(typeof(StrudeMeshCreate)) as StrudeMeshCreate;
							// Picking the second of a same-named pair forces direction 0
							// (backward); other picks use the direction derived from townFrom.
							if (actionid == 1 && routes[0].route.name == routes[1].route.name)
								beginJourney(0);
							else
								beginJourney();
						}
					}
				));
				return;
			}
		}
	}

	/// <summary>
	/// Direction -1 means forward when the path starts at location; 1 forces forward and 0 forces
	/// backward. Creates a new Journey for the party, switches map and time modes, and releases
	/// scene movement. A failure is only logged and leaves the close button hidden.
	/// </summary>
	void beginJourney(int direction = -1)
	{
		NGUITools.SetActive(this.btClose, false);
		try 
		{
			bool isForward = (this.currentPath.townFrom == location);
			if (direction != -1)
				isForward = (direction == 1);

			MCP.cp.journey = new PRIVIVAN.Model.Journey(isForward, this.currentPath.route,this.location);
			journey = MCP.cp.journey;
			Debug.Log("Travelling on Route "+currentPath.route.name+", distance "+currentPath.route.distance+", expected speed "+journey.travelSpeed+" MpH");
			this.lastRouteLand = currentPath.route.type == RouteType.land;
			MCP.mInst.startTravel();
			journey.forcedmarch = false;
			journey.continueJourney(false);
			this.mapmode = (mapmode == "searoutes"? "movingSea":"movingLand");
			bool land = (this.mapmode == "movingLand");
			this.mv.beginJourney(this.journey,land);
			MCP.mInst.StatsController.IncrementJourneys(land);
			this.mv.UpdateMainUIView();
			if (this.mapmode == "movingLand")
				TimeController.timeMode = TimeController.Mode.landtravel;
			else
				TimeController.timeMode = TimeController.Mode.seatravel;
			
			Debug.Log("TimeController GO beginJourney");
			MCP.lockMovementScene = false;
		}
		catch(System.Exception ex)
		{
			Debug.LogError("failed starting journey: " + ex.ToString());
		}
	}
	
	/// <summary>
	/// Nothing advances in selection, pause, arrival or close modes.
	/// </summary>
	void Update() 
	{
		if (this.mapmode == "movingLand" || this.mapmode == "movingSea")
			travel();
	}
	
	/// <summary>
	/// Enters the rest scene with this object as owner, then stops the journey if it is still
	/// moving.
	/// </summary>
	void makeNatureCamp()
	{
		MCP.ActivateInsideSceneNoco("rest_nature", this.gameObject ,null, string.Empty);
		MCP.mInst.setActiveUI(MCP.UIType.main);
		//if journey is movin, stop it
		if (journey.moving)
			journey.stopMoving();
	}
	
	/// <summary>
	/// Moves the journey's last-update stamp to now, as travel() does while time is being advanced,
	/// and frees the time queue.
	/// </summary>
	public void passTimeDone()
	{
		if (this.journey != null)
			this.journey.lastUpdateL = MCP.currentTimeL;
		TimeController.holdQueue = false;
	}

	/// <summary>
	/// Without a view or journey, travel ends and the map closes. Otherwise updateJourney returns
	/// true on a stop: breakStart is recorded, scene movement locked, mapmode set to "pause" and
	/// breakReason handled. An unknown reason stays in "pause" with no further action.
	/// </summary>
	void travel()
	{
		try 
		{
			if (TimeController.advancingTime || MCP.cp.inBattle)
			{
				// doubt this still happens, but: reset journey lastUpdate
				journey.lastUpdateL = MCP.currentTimeL;
				return;
			}

			if (mv == null || journey == null)
			{
				endTravelAndClose();
				return;
			}

			bool stopEvent = journey.updateJourney();
			// The view position is refreshed every frame, not only on stops.
			mv.updateJourneyPos();
			if (stopEvent)
			{
				breakStart = MCP.currentTimeL;
				Debug.Log("TimeController STOP travel stopped event CT "+breakStart);
				//PAUSE!!!
				MCP.lockMovementScene = true; 
				
				Debug.LogWarning("Journey stopped, "+journey.breakReason+", perc "+journey.percOnRoute*100f+", cspeed "+journey.travelSpeed);
				
				mapmode = "pause";
				
				if (journey.breakReason == "camp_suggest")
				{
					// if camp, show dialog
					Dialog.show(
						"maptext_rest_suggested",
						string.Empty,
						"maptext_rest_hl",
						new string[]{"text_yes","text_no"},
						new Dialog.dlgResult(this.handleChoiceCamp),
						false
						);
				}
				else if (journey.breakReason == "camp_force")
				{
					// if camp, show dialog
					Dialog.show(
						"maptext_rest_forced",
						string.Empty,
						"maptext_rest_hl",
						delegate(int resid){
							makeNatureCamp();
						}
					);
				}
				else if (journey.breakReason == "arrival")
				{
					// arrival() then overwrites this with "close".
					mapmode = "arrival";
					arrival();
				}
				else if (journey.breakReason == "event")
				{
					// if event, handle
					handleEvent(journey.currentevent);
				}
				else if (journey.breakReason == "userbreak")
				{
					makeNatureCamp();
				}
			}
		}
		catch(Exception ex)
		{
			Debug.LogError("Problem in travel(): "+ex.ToString());
		}
	}
	
	/// <summary>
	/// With no callback set, answer 1 turns the journey around and clears the trail; both answers
	/// mark the rest and resume. startMoving gets no type here, so it uses its default "Land".
	/// </summary>
	public void endPause()
	{
		if (string.IsNullOrEmpty(afterRestCallback))
		{
			Dialog.show("maptext_ask_continue", 
			            string.Empty,
			            string.Empty,
			            new string[]{"maptext_resp_continue","maptext_resp_turnaround"},
			            delegate(int resid) {
				if (resid == 1)
				{
					MCP.cp.journey.turnAround();
					mv.clearTrail();
				}
				journey.wasRest();
				startMoving();
			},
			false);
		}
		else
			startMoving();
	}

	// if pause ended,move again
	void startMoving(string type="Land")
	{
		// Does nothing once game over has begun. The type is appended to "moving", so only "Land"
		// and "Sea" give modes that Update runs. continueJourney gets true only if time advanced
		// since breakStart: a break at 1000 with the time now 1000 passes false.
		if (!MCP.commencingGameover)
		{
			mapmode = "moving"+type;
			
			journey.continueJourney((breakStart < MCP.currentTimeL));
			this.mv.UpdateMainUIView();
			
			Debug.Log("TimeController GO startMoving CT "+MCP.currentTimeL+" breakstart was "+breakStart);
			MCP.lockMovementScene = false;
		}
		else
		{
			Debug.Log ("TimeController halted, game over");
		}
	}
	
	/// <summary>
	/// Clearing the index first makes the next map opening rebuild it from mv.mappaths.
	/// </summary>
	void internalCloseMap()
	{
		resetMapController();
		if (mv != null)
			mv.close();
	}

	/// <summary>
	/// breakDetail names the location to load after the map closes.
	/// </summary>
	public void arrival ()
	{
		MCP.lockMovementScene = true;
		this.mapmode = "close";

		internalCloseMap();
		MCP.mInst.closeMap(false);
		MCP.mInst.LoadLocation(this.journey.breakDetail);
	}
	
	/// <summary>
	/// Same as arrival, except that no location is loaded.
	/// </summary>
	public void endTravelAndClose()
	{
		MCP.lockMovementScene = true;
		this.mapmode = "close";
		
		internalCloseMap();
		
		MCP.mInst.closeMap(false);
	}

	/// <summary>
	/// Holds the time queue and stops the journey. It reuses the current dialog when it has the
	/// same id, otherwise it builds one. The callback resumes travel unless the action stops it, a
	/// camp is active or a battle runs; it calls forceCamp on "forcecamp", and releases holdQueue
	/// unless time is advancing. In a camp with a pending guard callback, it starts the next guard
	/// step.
	/// </summary>
	public void showDialogue(string name,string startentry="1")
	{
		TimeController.holdQueue = true;
		try{
			journey.stopMoving ();
			if (mv.cdlg == null || mv.cdlg.dlg.id != name)
			{
				GeneralDialog gd = new GeneralDialog (name, MCP.cp.ap, delegate(string act) {
					this.breakStart = MCP.currentTimeL; 
					if (act != "tobecontinued" && act != "stopjourney" && act != "forcecamp" && !(MCP.mInst.currentControl is CampController) && !this.mv.inBattle)
						this.startMoving((journey.route.type == RouteType.land ? "Land" : "Sea"));
					if (act=="forcecamp")
						this.forceCamp ();

					if (!TimeController.advancingTime)
						TimeController.holdQueue = false;
					if (MCP.mInst.currentControl is CampController && !this.mv.inBattle)
					{
						CampController cmp = (MCP.mInst.currentControl as CampController);
						if (cmp.currentGuardCallback > 0)
							StartCoroutine(cmp.handleGuardCo(cmp.currentGuardCallback+1));
					}
				},MCP.mInst.currentLocation);
				this.mv.SetCurrentDlg (gd);

			}
			this.mv.cdlg.start (startentry);
		}
		catch(PRIVIVAN.Model.RPGException ex)
		{
			Debug.LogError("MapController: Error showing Dialog "+ name + ": " + ex.Message+", skipping event");
			TimeController.holdQueue = false;
			startMoving((journey.route.type == RouteType.land ? "Land" : "Sea"));
		}
	}

	/// <summary>
	/// The ship key is the road object's name, and the destination is the path end that is not
	/// location. On confirm it books passage and re-enters selectTown with final set to true; a
	/// booking exception shows a warning and no travel starts.
	/// </summary>
	void askSearouteInfo()
	{
		string shipflag = this.currentRoad.name;
		string dest = currentPath.townFrom;
		if (currentPath.townFrom == location)
			dest = currentPath.townTo;
		
		LanveLio loca = LanveLio.instance;
		
		Confirmbox.askNormal(loca.Get("hafen_0", 
		                              loca.Get(dest+"_0"),
		                              h.getShipType(shipflag),
		                              h.getShipName(shipflag),
		                              loca.GetPrice(h.getShipCost(shipflag),false," "),
		                              h.getShipTime(shipflag)
		                              ),
		                     delegate(bool ok) {
			if (ok)
			{
				try{
					h.bookPassage(shipflag);
					selectTown(dest,true);
				}
				catch(RPGException reqx)
				{
					Messagebox.showWarn(reqx.Message,false);
					return;
				}
			}
		}, true);
	}

	/// <summary>
	/// Answer 0 makes camp with breakStart reset to now; any other answer resumes in "movingLand".
	/// </summary>
	void handleChoiceCamp(int resid)
	{
		if (resid == 0) 
		{
			this.breakStart = MCP.currentTimeL;
			makeNatureCamp ();
		}
		else
		{
			startMoving ();
		}
	}
	
	/// <summary>
	/// Collects localized notes for the other positive modifiers, in the order rest, hunt, herb,
	/// skipping the one named by exclude.
	/// </summary>
	List<string> getAdditionals(RouteEvent re, string exclude)
	{
		List<string> rv = new List<string>();
		LanveLio loca = LanveLio.instance;
		if (exclude != "rest" && re.modifiers.ContainsKey("rest") && re.modifiers["rest"] > 0)
			rv.Add(loca.Get("feature_42"));
		if (exclude != "hunt" && re.modifiers.ContainsKey("hunt") && re.modifiers["hunt"] > 0)
			rv.Add(loca.Get("feature_46"));
		if (exclude != "herb" && re.modifiers.ContainsKey("herb") && re.modifiers["herb"] > 0)
			rv.Add(loca.Get("feature_45"));
		return rv;
	}
	
	/// <summary>
	/// A null event only resumes the journey. The type checks are separate ifs, but one type string
	/// can match only one of them, and an unknown type leaves the pause without a dialog.
	/// </summary>
	void handleEvent(RouteEvent ev)
	{
		if (ev == null)
		{
			Debug.LogWarning("MapController: journey says breakreason event, but event is null");
			journey.continueJourney(false);
			this.mv.UpdateMainUIView ();
			return;
		}

		Debug.Log("HandleEvent Type:"+ev.type+"\nHint:"+ev.hint+"\nRoute: "+ev.route+"\nScript:"+ev.script);

		Party cp = MCP.cp;
		LanveLio loca = LanveLio.instance;

		if (ev.type == "herb")
		{
			// Picks one of feature_3 to feature_7: id 12 gives 12 % 5 + 3 = 5, so feature_5.
			string herbname = loca.Get(string.Format("feature_{0}",ev.id % 5 + 3));
			List<string> adds = getAdditionals(ev,"herb");
			string exec = (adds.Count > 0? " "+KGFUtility.JoinToString<string>(adds," "):string.Empty);
			Dialog.show(
				loca.Get("feature_0",herbname,cp.ap.character[0].shortname)+exec,
				string.Empty,
				string.Empty,
				new string[] { "feature_1","feature_2" },
				new Dialog.dlgResult(this.handleChoiceCamp),
				false
			);
		}
		if (ev.type == "hunt")
		{
			Debug.Log ("executing Hunt Dialog");
			// Here the chosen key is itself the message template: id 7 gives 7 % 5 + 16 = 18, so
			// feature_18.
			string huntname = string.Format("feature_{0}",ev.id % 5 + 16);
			List<string> adds = getAdditionals(ev,"hunt");
			string exec = (adds.Count > 0? " "+KGFUtility.JoinToString<string>(adds," "):string.Empty);
			Dialog.show(
				loca.Get(huntname,cp.ap.character[0].shortname)+exec,
				string.Empty,
				string.Empty,
				new string[]{"feature_21","feature_22"},
				new Dialog.dlgResult(this.handleChoiceCamp),
				false
			);
		}
		if (ev.type == "rest")
		{
			// Picks one of feature_11 to feature_15, as with herbs.
			string restname = loca.Get(string.Format("feature_{0}",ev.id % 5 + 11));
			List<string> adds = getAdditionals(ev,"rest");
			string exec = (adds.Count > 0? " "+KGFUtility.JoinToString<string>(adds," "):string.Empty);
			Dialog.show(
				loca.Get("feature_8",restname,cp.ap.character[0].shortname)+exec,
				string.Empty,
				string.Empty,
				new string[]{"feature_9","feature_10"},
				new Dialog.dlgResult(this.handleChoiceCamp),
				false
			);
		}
		if (ev.type == "hostel")
		{
			// Accepting enters the hostel scene, whose name getHostelname reads from the event
			// script field.
			Dialog.show(
				loca.Get("feature_23"),
				string.Empty,
				string.Empty,
				new string[]{"feature_21","feature_22"},
				delegate(int resid) {
					if (resid==0)
					{
						MCP.ActivateInsideSceneNoco("hostel", this.gameObject, null, string.Empty);
						MCP.mInst.setActiveUI(MCP.UIType.main);
					}
					else
					{
						startMoving ();
					}
				},
				false
				);
		}
		#region "event"
		if (ev.type == "event")
		{
			try
			{
				// Runs the event script in the view's JavaScript engine and resumes unless the
				// script set MCP.lockMovement; a script error is logged and travel resumes.
				mv.engine.Execute(ev.script);
				
				if (!MCP.lockMovement)
					startMoving ();
			}
			catch(JavaScriptException jex)
			{
				Debug.LogError("Failed executing Event Javascript ("+jex.Message+"):\n"+ev.script+ " of "+ev.route+" ["+(ev.posperc*100f)+"]");
				startMoving ();
			}
		}
		#endregion
	}
	
	public System.Collections.Generic.Dictionary<string, int> getModifiers()
	{
		// Without an event it returns a new empty dictionary, never null.
		if (journey != null && journey.currentevent != null)
			return journey.currentevent.modifiers;
		return new System.Collections.Generic.Dictionary<string, int>();
	}
	
	public string getHostelname()
	{
		// Needs both a journey and a current event.
		return journey.currentevent.script;
	}
	
	public void resetMapController()
	{
		this.pathbyname = null;
	}

	public void resetJourney()
	{
		// Clears only this reference; MCP.cp.journey is left as it is.
		this.journey = null;
	}

	/// <summary>
	/// Forces camp.
	/// </summary>
	/// <param name="aftercallback">Callback after the rest.</param>
	public void forceCamp(string aftercallback = "")
	{
		// Sets both movement locks, records a "camp_force" break (passing whether no event is
		// current), runs one journey update and view refresh, then enters the camp.
		this.afterRestCallback = aftercallback;
		breakStart = MCP.currentTimeL;
		MCP.lockMovement = true;
		MCP.lockMovementScene = true;

		this.mapmode = "pause";
		journey.doBreak("camp_force", (journey.currentevent == null));
		journey.updateJourney();
		mv.updateJourneyPos();
		makeNatureCamp();

	}

	void OnMapcontrolCenterClick(GameObject snd)
	{
		// Recenters the map camera.
		this.mv.CenterCam();
	}
	
	void OnPress(UIForwardEvents.Container snd)
	{
		// Release stops manipulation; a press maps the button name to a direction, with zoom on up
		// and down. Unknown names are ignored.
		if (!snd.bvalue)
			this.mv.SetUpdateManipulation(Vector3.zero);
		else
		{
			string namae = snd.sender.name;
			switch(namae)
			{
			case "btMoveDn":
				this.mv.SetUpdateManipulation(Vector3.back);
				break;
			case "btMoveUp":
				this.mv.SetUpdateManipulation(Vector3.forward);
				break;
			case "btMoveLe":
				this.mv.SetUpdateManipulation(Vector3.left);
				break;
			case "btMoveRi":
				this.mv.SetUpdateManipulation(Vector3.right);
				break;
			case "btZoomIn":
				this.mv.SetUpdateManipulation(Vector3.up);
				break;
			case "btZoomOut":
				this.mv.SetUpdateManipulation(Vector3.down);
				break;
			}
		}
	}
	

	
	void OnMapcontrolTooltip(ForwardEvent.Container snd)
	{
		// Release hides the tooltip; a press shows the localized text for the known button names
		// and ignores any others.
		if (!snd.bvalue)
			UICraftyTooltip.ShowText(null,string.Empty);
		else
		{
			string namae = snd.sender.name;
			LanveLio loca = LanveLio.instance;
			switch(namae)
			{
			case "btMoveDn":
				UICraftyTooltip.ShowText(loca.Get("maptext_dn"),string.Empty);
				break;
			case "btMoveUp":
				UICraftyTooltip.ShowText(loca.Get("maptext_up"),string.Empty);
				break;
			case "btMoveLe":
				UICraftyTooltip.ShowText(loca.Get("maptext_le"),string.Empty);
				break;
			case "btMoveRi":
				UICraftyTooltip.ShowText(loca.Get("maptext_ri"),string.Empty);
				break;
			case "btZoomIn":
				UICraftyTooltip.ShowText(loca.Get("maptext_zoomin"),string.Empty);
				break;
			case "btZoomOut":
				UICraftyTooltip.ShowText(loca.Get("maptext_zoomout"),string.Empty);
				break;
			case "btCenter":
				UICraftyTooltip.ShowText(loca.Get("maptext_center"),string.Empty);
				break;
			}
		}
	}
}
