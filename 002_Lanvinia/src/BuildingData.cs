/*
 * Runs a town building on its box collider: it decides whether the party may enter (distance,
 * opening hours, bans, a short retrigger delay) and hands entry to the current TownView. It also
 * keeps the building's map icon and tooltip in line with its type, trigger string and registered
 * events. Opening state is rechecked in Start, on each hour change and when a town finishes
 * loading; each check fades market materials and toggles objects tagged OnlyWhenOpen or
 * OnlyWhenClosed. OpeningHours holds an hour range plus optional week-of-month weekdays and builds
 * the closed messages. PersonData limits tooltip and entry to per-location name keys and
 * registered events.
 */
using UnityEngine;
using System.Collections.Generic;
using PRIVIVAN;
using PRIVIVAN.Model;
using System.Text;
using System;
using System.Collections;

[RequireComponent(typeof(BoxCollider))]
public class BuildingData : MonoBehaviour
{	
	static Logger log = new Logger(typeof(BuildingData));
	public string typ;           //archetypes
	public string ut1;           //buildingId			
	public string ut2;           //nameId
	public string ut3;           //unused
	public string trigger;       //special case: population only
	public string comment;   //unused
	
	/// <summary>
	/// triggertyp drives the ID prefix, the map icon category, the tooltip text, which opening
	/// hours apply and whether a ban can apply.
	/// </summary>
	public TriggerType triggertyp;	
	
	/// <summary>
	/// Set for three frames after each enable so OnTriggerEnter ignores the party; a party already
	/// inside the collider when the building is enabled therefore does not enter at once.
	/// </summary>
	protected bool ignoreEnterTrigger=false;
	
	protected virtual void OnEnable()
	{
		ignoreEnterTrigger=true;
		StartCoroutine(activateEntertrigger());		
	}
	
	System.Collections.IEnumerator activateEntertrigger()
	{
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		ignoreEnterTrigger=false;
	}

	/// <summary>
	/// Maps triggertyp to the prefix of BuildingId; lager also gets hostel_, the three handel types
	/// share trader_, and every other type gets an empty prefix.
	/// </summary>
	string BuildingIdPrefix
	{
		get
		{ 
			string typeId = string.Empty;
			switch (triggertyp) {
			case TriggerType.schmied: typeId="blacksmith_";break;
			case TriggerType.herberge: 	 typeId="hostel_";break;
			case TriggerType.heiler:	 typeId="healer_";break;
			case TriggerType.lager:    typeId="hostel_";break;
			case TriggerType.taverne:	 typeId="tavern_";break;
			case TriggerType.tempel:     typeId="temple_";break;
			case TriggerType.handel_gemischt: case TriggerType.handel_kraeuter: case TriggerType.handel_waffen: typeId="trader_";break;
			}			
			return typeId;	
		}
	}
	
	/// <summary>
	/// Key for the saved building state. Example: triggertyp schmied with ut1 "7" gives
	/// "blacksmith_7"; a haus with ut1 "7" gives just "7".
	/// </summary>
	public string BuildingId{		
		get{ 
			return BuildingIdPrefix + ut1;
		}
	}
		
	/// <summary>
	/// Copies the serialized settings and the cached icon onto tgt; runtime state such as
	/// origColor, isOpen, absCollCenter and the fade lists stays with each object.
	/// </summary>
	public void copyValues(BuildingData tgt)
	{
	 	tgt.typ            = typ;
		tgt.ut1            = ut1;
		tgt.ut2            = ut2;
		tgt.ut3            = ut3;
		tgt.trigger        = trigger;
		tgt.comment        = comment;
		tgt.triggertyp     = triggertyp;
		tgt.icon = icon;
	}
	
	/// <summary>
	/// Re-read from the children on each UpdateMapIcon and SetQuestMapIcon call.
	/// </summary>
	KGFMapIcon icon;
	/// <summary>
	/// Color saved before the quest tint is applied; Start sets it to Color.black to mean nothing
	/// has been saved yet.
	/// </summary>
	Color origColor;
	/// <summary>
	/// Shows the map icon for special triggers, for buildings with events and for every type except
	/// person, haus and stadtgrenze; otherwise hides an existing icon.
	/// </summary>
	public void UpdateMapIcon()
	{
		// Searched again on each call so an icon added by SetQuestMapIcon or the event prefab is
		// found.
		icon = this.GetComponentInChildren<KGFMapIcon>();
		bool hasevents=hasEvent();
		if ((this.trigger!="quest" && this.trigger!=string.Empty)
		  ||(((this.triggertyp!=TriggerType.person)
		  && (this.triggertyp!=TriggerType.haus)
		  && (this.triggertyp!=TriggerType.stadtgrenze))
		  || (hasevents==true))
		   ) {
					
			if (icon == null) // set default icon (and create)
			{
				// A new icon is created only for buildings with events and a configured event
				// prefab; other buildings must already carry their own icon child.
				if ((hasevents==true)&&(MCP.mInst.eventIconPrefab!=null)) { 
					GameObject iconGo = NGUITools.AddChild(this.gameObject,MCP.mInst.eventIconPrefab);
					icon = iconGo.GetComponentInChildren<KGFMapIcon>();
				}
				else if (hasevents==false)
				{
				  Debug.LogWarning("Building " + this.ut1 + "/" + this.ut2 + "/" + this.trigger + "/" + this.triggertyp.ToString() + "/"+hasEvent().ToString()+" is missing an Icon component!");
				}
				// Without an icon there is nothing to configure, so the rest is skipped.
				if (icon==null) return;
			}

			// Plain buildings use their type name as category, for example taverne; any trigger
			// string or event moves them to "special".
			if ((this.trigger==string.Empty)&&(hasevents==false))
			  icon.SetCategory(this.triggertyp.ToString());
			else 
			 icon.SetCategory("special");

			PlaceIconToEntrance(icon);

			icon.SetToolTipText(this.getTooltip());
			icon.SetArrowUsage(false);
			icon.SetVisibility(true);
			// Restores the color saved by SetQuestMapIcon, undoing a quest tint.
			if (origColor != Color.black) icon.SetColor(origColor);
			icon.itsDataMapIcon.itsRotate = false;
			
		} else if (icon!=null) {
			// turn off existing map icon
			icon.SetVisibility(false);
		}		
		
	}
	
	/// <summary>
	/// Moves the icon to the collider center at local height 0: center (1, 2.5, -3) gives local (1,
	/// 0, -3). Without a BoxCollider the icon keeps its position.
	/// </summary>
	private void PlaceIconToEntrance(KGFMapIcon icon) {
		BoxCollider coll = this.GetComponent<BoxCollider>();
		if (coll != null)
		{
			Vector3 pos = coll.center;
			pos.y = 0;
			icon.transform.localPosition = pos;
		}
	}

	/// <summary>
	/// Shows the icon in quest style with an arrow, creating it from the quest prefab if missing;
	/// an empty tooltip keeps the existing text. Turning it off hides only an icon named MIQuest,
	/// so other icons stay visible.
	/// </summary>
	public void SetQuestMapIcon(bool activate, string tooltip="")
	{
		icon = this.GetComponentInChildren<KGFMapIcon>();
		if (activate)
		{
			if (icon == null) // set default icon (and create)
			{
				GameObject iconGo = NGUITools.AddChild(this.gameObject, MCP.mInst.questIconPrefab);
				icon = iconGo.GetComponentInChildren<KGFMapIcon>();
				if (icon==null)
				{
					Debug.LogWarning("Building " + this.ut1 + "/" + this.ut2 + "/" + this.trigger + "/" + this.triggertyp.ToString() + " is missing an Icon component and Default MCP QuestIcon is unset!");
					return;
				}
				PlaceIconToEntrance(icon);
			}
			icon.SetCategory("quest");	
            if (tooltip!=string.Empty) icon.SetToolTipText(tooltip);
			icon.SetArrowUsage(true);
			icon.SetVisibility(true);
			// Saves the color before the quest tint is applied; once the icon already has the
			// quest color, the tint is not applied again.
			if (icon.GetColor() != MCP.mInst.questColor)
			{
				origColor = icon.GetColor();
				icon.SetColor(MCP.mInst.questColor);
			}
			icon.itsDataMapIcon.itsRotate = false;
		}
		else if (icon!=null && icon.name=="MIQuest")
		{
			// turn off existing map icon
			icon.SetVisibility(false);
		}
		
	}

	/// <summary>
	/// Looks up the localized name under the current location's intname, an underscore and ut2.
	/// </summary>
	virtual protected string getTranslationName()
	{
		string localctxt = MCP.mInst.currentLocation.intname;
		return LanveLio.Loca(localctxt+"_"+this.ut2);
	}
	
	/// <summary>
	/// Returns localized type text; person and haus pass the location's display name into their
	/// key, and unlisted types get an empty string.
	/// </summary>
	virtual protected string getTranslationType()
	{
		LanveLio l = LanveLio.instance;
		
		switch (triggertyp)
		{
		  case TriggerType.herberge: return l.Get("text_bldtype_hostel");
		  case TriggerType.taverne: return l.Get("text_bldtype_tavern");
		  case TriggerType.heiler: return l.Get("text_bldtype_healer");
		  case TriggerType.schmied: return l.Get("text_bldtype_blacksmith");
	      case TriggerType.taverneundherberge: return l.Get("text_bldtype_hosteltavern");
		  case TriggerType.handel_gemischt: return l.Get("text_bldtype_tradermixed");
		  case TriggerType.handel_waffen: return l.Get("text_bldtype_traderweapons");
		  case TriggerType.handel_kraeuter: return l.Get("text_bldtype_traderherbs");
		  case TriggerType.marktplatz_gemischt: return l.Get("text_bldtype_marketmixed");
		  case TriggerType.marktplatz_waffen: return l.Get("text_bldtype_marketweapons");
		  case TriggerType.marktplatz_kraeuter: return l.Get("text_bldtype_marketherbs");
		  case TriggerType.tempel: return l.Get("text_bldtype_temple");
		  case TriggerType.hafen: return l.Get("text_bldtype_harbor");
		  case TriggerType.wegweiser: return l.Get("text_bldtype_signpost");
		  case TriggerType.stadtgrenze: return l.Get("text_bldtype_townboundary");
		  case TriggerType.person: case TriggerType.haus: return l.Get("text_bldtype_house",MCP.mInst.currentLocation.displayname);
		  default: return string.Empty;
		}
	}	

  public bool IsTrader {
	get {
			return triggertyp==TriggerType.handel_gemischt || triggertyp==TriggerType.handel_kraeuter || triggertyp==TriggerType.handel_waffen;
	}
  }

  public bool IsMarket {
	get {
			return triggertyp==TriggerType.marktplatz_gemischt || triggertyp==TriggerType.marktplatz_kraeuter || triggertyp==TriggerType.marktplatz_waffen;
	}
  }

  public bool IsTavern {
	get {
			return triggertyp==TriggerType.taverne;
	}
  }

  public bool IsTavernAndShelter {
	get {
			return triggertyp==TriggerType.taverneundherberge;
	}
  }

  bool IsBanInPlace
  {
	  get
	  { bool isBanInPlace=false;
	    // A ban end at or below float.Epsilon means no ban; only traders, markets, taverns and
	    // taverneundherberge can be banned.
	    if (this.TimeBanEnd>float.Epsilon)
	    {
		   if (IsTrader || IsMarket)
		   {
			   // Example: TimeBanEnd 120 with currentTime 100 bans entry; at currentTime 120 the
			   // ban has ended.
			   if(MCP.currentTime < this.TimeBanEnd)
			   {
				  isBanInPlace = true;  
			   }
		   }
		   else if (IsTavern || IsTavernAndShelter)
		   {
			   if(MCP.currentTime < this.TimeBanEnd)
			   {
				  isBanInPlace = true;  
			   }
		   }
	    }
	    return isBanInPlace;
	  }
   }

	/// <summary>
	/// Read from the building state on each access, so a ban stored there takes effect on the next
	/// check.
	/// </summary>
	public float TimeBanEnd {
	get {
			return GetBuildingState().BanTimeEnd;  
	} 
	}

	
	/// <summary>
	/// True when at least one BuildingEvent is registered for this location's intname and ut1.
	/// </summary>
	virtual protected bool hasEvent()
	{
		return PRIVIVAN.Model.BuildingEvent.getEvents(MCP.mInst.currentLocation.intname,ut1).Count>0;
	}

	/// <summary>
	/// Builds the hover text. The first event decides: the location event key is used if it exists,
	/// else a dialog event names its speaker; non-dialog events without that key fall through to
	/// the type-based text.
	/// </summary>
	virtual protected string getTooltip()
	{
		LanveLio l = LanveLio.instance;
		List<PRIVIVAN.Model.BuildingEvent> events=PRIVIVAN.Model.BuildingEvent.getEvents(MCP.mInst.currentLocation.intname,ut1);
		if (events.Count>0) 
		{
			foreach (PRIVIVAN.Model.BuildingEvent ev in events)
			{
				// Example: location intname "town" and ut1 "b12" give "town_event_b12".
				string eventLocalizationId=MCP.mInst.currentLocation.intname+"_event_"+this.ut1;
				if (l.KeyExists(eventLocalizationId)) return l.Get(eventLocalizationId);
				else if (ev.type==PRIVIVAN.Model.BuildingEvent.Type.dialog)
				{				   
				   return l.Get("text_houseof_tooltip",GeneralDialog.getName(ev.data));
				}
			}
		}
		// Shops and service buildings combine type and name; markets, signposts and harbors show
		// the type only; all others show their name when ut2 is set, else their type.
		switch (triggertyp)
		{
		  case TriggerType.herberge:
		  case TriggerType.taverne:
		  case TriggerType.heiler:
		  case TriggerType.schmied:
	      case TriggerType.taverneundherberge:
		  case TriggerType.handel_gemischt:
		  case TriggerType.handel_waffen:
		  case TriggerType.handel_kraeuter:
                return l.Get("text_namedbld_tooltip", getTranslationType(), getTranslationName());
		  case TriggerType.marktplatz_gemischt:
		  case TriggerType.marktplatz_waffen:
		  case TriggerType.marktplatz_kraeuter:
		  case TriggerType.wegweiser: 
		  case TriggerType.hafen:
				return getTranslationType();
		  default:
				if (ut2!=string.Empty) return getTranslationName();
				else return getTranslationType();		
		}		  

	}

    
	/// <summary>
	/// Shows the tooltip only within 9 m of the active party; comparing sqrMagnitude with 81 avoids
	/// a square root. Leaving hover clears it at any distance.
	/// </summary>
	void OnTooltip(bool over)
	{  
		if (over)
		{
		  Vector3 st = MCP.cp.active().loc.coords - absCollCenter;
		  if (st.sqrMagnitude<9.0*9.0)
		  {
		    UICraftyTooltip.ShowText(getTooltip(),string.Empty);
		    MCP.Log("Tooltip Building-ID '"+this.ut1 +"'");
		  }
		}
		else
		{
		  UICraftyTooltip.ShowText(null,string.Empty);
		}
	}

	/// <summary>
	/// Switches to the enter cursor within 5 m, the same range OnClick uses for entering.
	/// </summary>
	void OnHover(bool over)
	{
		if (over)
		{
		  Vector3 st = MCP.cp.ap.loc.coords - absCollCenter;
		  if (st.sqrMagnitude<5.0*5.0)
		  {
		    CraftyCursor.setCursor(CraftyCursor.CursorType.Enter);
		  }
		}
		else
		{
		  CraftyCursor.setCursor(CraftyCursor.CursorType.Default);
		}
	}
	
	/// <summary>
	/// World position of the collider center, computed once in Start; the tooltip, cursor and click
	/// distance checks all measure from here.
	/// </summary>
	Vector3 absCollCenter;
	
	void Start()
	{
		origColor = Color.black;
	    absCollCenter = this.transform.position;
		// Rotates the local collider center into world space and adds the object's position.
		absCollCenter += this.transform.rotation*((BoxCollider)this.collider).center;
		// ItemsWhenOpen is still null here, so OpeningStateChanged does nothing on this first
		// check; later hour-change and town-load callbacks apply the visuals.
		CheckIsOpen();
		// Starting the timer here blocks EnterBuilding for enterBuildingRetriggerTime after Start.
		TimeLastEnterBuilding = Time.realtimeSinceStartup;
		if (ut1==string.Empty)
		{
			// Fallback ID from the floored x and z of the center, joined as text: center (12.7, 0,
			// -3.2) gives "12-4".
			ut1 = string.Format("{0}{1}",Mathf.FloorToInt(absCollCenter.x),Mathf.FloorToInt(absCollCenter.z));
		}
		
     	FadeMaterialsForOpen = new List<Material>();
		ItemsWhenOpen = MCP.findInChildren(gameObject, "open", false);

		// These subscriptions are removed in OnDestroy so the static events stop calling this
		// building once it is destroyed.
		TimeController.OnHourChanged += new TimeController.Callback(TimeController_OnHourChanged);
		MCP.OnTownLoadFinished += new MCP.loadDone(MCP_OnTownLoadFinished);
		FindFadableMaterials();
		gameobjectsOnlyWhenOpen = new List<GameObject>();
		gameobjectsOnlyWhenClosed = new List<GameObject>();
		gameobjectsOnlyWhenOpen.AddRange(MCP.FindTagsInChildren(transform, "OnlyWhenOpen"));
		gameobjectsOnlyWhenClosed.AddRange(MCP.FindTagsInChildren(transform, "OnlyWhenClosed"));
	}

	/// <summary>
	/// Removing a newly built delegate works because delegates compare equal by target and method.
	/// </summary>
	public void OnDestroy()
	{
		TimeController.OnHourChanged -= new TimeController.Callback(TimeController_OnHourChanged);
		MCP.OnTownLoadFinished -= new MCP.loadDone(MCP_OnTownLoadFinished);
	}
	
	/// <summary>
	/// Only the party object triggers entry, and never during the grace frames after enabling.
	/// Markets are never entered by walking in; town boundaries always react, other types only
	/// while MCP.buildingTriggerEnter is set.
	/// </summary>
	protected virtual void OnTriggerEnter(Collider other)
	{
		if (other.name != "CurrentParty") return;
		if (ignoreEnterTrigger) return;
		
		if (triggertyp==TriggerType.marktplatz_gemischt || triggertyp==TriggerType.marktplatz_waffen || triggertyp==TriggerType.marktplatz_kraeuter) return;
		
		if (triggertyp==TriggerType.stadtgrenze || MCP.buildingTriggerEnter)
		  StartCoroutine(enterBuildingdataTrigger());
	}

    /// <summary>
    /// Waits to the end of the frame, then either enters or explains why the building is closed.
    /// </summary>
    protected virtual System.Collections.IEnumerator enterBuildingdataTrigger()
	{
	  yield return new WaitForEndOfFrame();			
	  if (IsOpen)
	  {
		  EnterBuilding();
	  }
	  else
	  {
		  ShowIsNotOpenMessage();
	  }
	}

	/// <summary>
	/// Handles a click only for touch ID -1 and while environment clicks are not blocked. Within 5
	/// m the building is entered or reports that it is closed; farther away the click is passed to
	/// MainUIView.
	/// </summary>
	protected virtual void OnClick()
	{	    
	  if ((UICamera.currentTouchID == -1) &&(MCP.mInst.blockEnvironmentClicks==false))
	  {
		Vector3 st = MCP.cp.ap.loc.coords - absCollCenter;
		// enter if < 5 m
		if (st.sqrMagnitude<5.0*5.0) {
	      if (IsOpen)
	      {
		    EnterBuilding();
	      }
	      else
	      {
		    ShowIsNotOpenMessage();
	      }
		}
		else
		{
		   MainUIView.mInst.OnClick();
		}
      }
	}		
	float TimeLastEnterBuilding {get;set;}
	/// <summary>
	/// Ignores calls within enterBuildingRetriggerTime of the last successful entry. A ban shows a
	/// type-specific message and does not restart the timer; otherwise the current location, cast
	/// to TownView, receives this building.
	/// </summary>
	protected virtual void EnterBuilding()
	{
	   if(Time.realtimeSinceStartup > (TimeLastEnterBuilding + enterBuildingRetriggerTime))//CD0.2-Fix for double opening shop
	   {
         log.DebugJG("MCP.ctime = "+MCP.currentTime+" ("+MCP.cTime.time+"), BanTimeEnd = "+GetBuildingState().BanTimeEnd); 			
	     if (IsBanInPlace)
	     {
	       string message = "text_ban_generic";
	       if (IsTrader || IsMarket) message = "text_ban_trader";
	       else if (IsTavern || IsTavernAndShelter) message = "tavern_1_113";
	       Messagebox.show(message);
	     }
	     else
	     {
		   TimeLastEnterBuilding = Time.realtimeSinceStartup;
		   (MCP.mInst.currentLocation as TownView).enteredTrigger(this);
		 }
	   }
	   else
	   {
		   Debug.LogWarning("Preventing EnterBuilding() from retriggering twice within almost no time.");
		}
	}
	
	/// <summary>
	/// A failed weekday check lists the open days; otherwise the weekday is fine and the hour range
	/// is shown.
	/// </summary>
	protected virtual void ShowIsNotOpenMessage()
	{
		OpeningHours hoursOpen = GetOpeningHours();
		LanveLio l = LanveLio.instance;
		if (hoursOpen.IsCurrentlyOpenWeekday() == false) // day - second condition of IsCurrentlyOpen
		{
			string text = l.Get("text_building_closed_days");
			string days = hoursOpen.GetDaysOpenLocalized();
			Messagebox.show(text + "\n\n" + days);
		}
		else // time
		{
			// Example: HourMin 8 and HourMax 18 show the localized names for hours 8 and 6 with
			// "(08:00)" and "(18:00)".
			int hoursmin = Mathf.RoundToInt(hoursOpen.HourMin);
			int hoursmax = Mathf.RoundToInt(hoursOpen.HourMax);
			string hoursminstr = GetLocalizedHourName(hoursmin) + " (" + string.Format("{0:00}", hoursmin) + ":00)";
			string hoursmaxstr = GetLocalizedHourName(hoursmax) + " (" + string.Format("{0:00}", hoursmax) + ":00)";
			Messagebox.show(l.Get("text_building_closed_hours", hoursminstr, hoursmaxstr));
		}
	}

	/// <summary>
	/// Reduces to a 12-hour key: 0 and 12 both give text_hour_0, and 18 gives text_hour_6.
	/// </summary>
	public string GetLocalizedHourName(int h24)
	{
		int h12 = h24 % 12;
		LanveLio l = LanveLio.instance;
		return l.Get("text_hour_" + h12);
	}

	private void Update()
	{
	}

	/// <summary>
	/// The setter runs OpeningStateChanged before storing the value, on every assignment, even when
	/// the state is unchanged.
	/// </summary>
	public bool IsOpen
	{
		get 
		{
			return isOpen;
		}
		private set
		{
			OpeningStateChanged(value);
			isOpen = value;
		}
	}
	
	bool isOpen = false;

	
	/// <summary>
	/// Seconds passed to colorTo when market materials fade.
	/// </summary>
	const int fadeTimeWhenOpening=2;
	/// <summary>
	/// Minimum seconds between two successful EnterBuilding calls.
	/// </summary>
	const float enterBuildingRetriggerTime=0.5f;

	/// <summary>
	/// Child found under the name "open" in Start; while it is null, no opening visuals change.
	/// </summary>
	GameObject ItemsWhenOpen { get; set; }
	List<Material> FadeMaterialsForOpen { get; set; }

	// Fading materials for opening shop
	void FindFadableMaterials()
	{
	  if (ItemsWhenOpen != null)
	  {
		// Includes inactive children. Reading materials gives per-renderer instances, so fading
		// affects only this building. Each material is added once, on its first matching name
		// substring.
		Renderer[] renderers = ItemsWhenOpen.GetComponentsInChildren<Renderer>(true);
		if (renderers != null)
		{
		  foreach (Renderer r in renderers)
		  {
			if (r.materials!=null)
			  foreach (Material m in r.materials)
			  {
				foreach (string name in fadeMaterialNames)
				{
				if (m.name.Contains(name)) {
					FadeMaterialsForOpen.Add(m);
					break;
			     }
			    }
		      }
		   }
	    }
	  }
	}

	List<string> fadeMaterialNames = new List<string>() { "herbs_market", "herbs_market_ztest", "weapons_market", "mixed_market"};


    List<GameObject> gameobjectsOnlyWhenOpen;
	List<GameObject> gameobjectsOnlyWhenClosed;
 
	void OpeningStateChanged(bool isOpenFlag)
	{
		if (ItemsWhenOpen != null)
		{
			// Fades alpha to 1 when open and 0 when closed, keeping RGB; the tagged objects are
			// switched on or off to match.
			float alphaTarget = isOpenFlag ? 1 : 0;
			FadeMaterialsForOpen.ForEach(item => 
				item.colorTo(fadeTimeWhenOpening, new Color(item.color.r, item.color.g, item.color.b, alphaTarget)));
			gameobjectsOnlyWhenOpen.ForEach(item => item.SetActive(isOpenFlag));
			gameobjectsOnlyWhenClosed.ForEach(item => item.SetActive(!isOpenFlag));
		}
	}


	void TimeController_OnHourChanged()
	{
		CheckIsOpen();
	}


	void MCP_OnTownLoadFinished()
	{
		CheckIsOpen();
	}
	
	
	/// <summary>
	/// Called from Start, each hour change and each town load; every call runs the IsOpen setter.
	/// </summary>
	void CheckIsOpen()
	{
		OpeningHours hoursOpen = GetOpeningHours();
		IsOpen = hoursOpen.IsCurrentlyOpen();
	}


	/// <summary>
	/// Only markets and traders in a TownView use the town's "market" or "trader" hours. Every
	/// other case keeps the default 0 to 24 with no days, which is always open.
	/// </summary>
	OpeningHours GetOpeningHours()
	{
		OpeningHours hoursOpen = new OpeningHours();
		if (MCP.mInst != null)
		{
			TownView tview = MCP.mInst.currentLocation as TownView;
			if (tview != null)
			{
				switch (triggertyp)
				{
				case TriggerType.marktplatz_gemischt:
				case TriggerType.marktplatz_waffen:
				case TriggerType.marktplatz_kraeuter:
					hoursOpen = tview.GetOpeningHours("market");
					break;
				case TriggerType.handel_gemischt:
				case TriggerType.handel_kraeuter:
				case TriggerType.handel_waffen:
					hoursOpen = tview.GetOpeningHours("trader");
					break;
				}
			}
		}
		return hoursOpen;
	}

    /// <summary>
    /// State is looked up by the current location's intname and BuildingId.
    /// </summary>
    public BuildingState GetBuildingState()
	{
		return MCP.cp.getBuildingState(MCP.mInst.currentLocation.intname, BuildingId);
	}
	
}

/// <summary>
/// An hour range from HourMin up to but not including HourMax, plus optional weekdays by week of
/// month; a Loca key replaces the generated day list.
/// </summary>
public class OpeningHours
{
	static Logger log = new Logger(typeof(OpeningHours));
	public OpeningHours() 
	{
		HourMin = 0;
		HourMax = 24;
		Days = new List<Weekday>();
	}

	public float HourMin { get; set; }

	public float HourMax { get; set; }

	public List<Weekday> Days { get; set; }

    public string Loca { get; set; }

    /// <summary>
    /// Open when the hour lies from HourMin up to but not including HourMax and, unless
    /// ignoreweekday is set, the weekday check passes; with no current party it reports open.
    /// Example: hours 8 to 18 are open at hour 17 and closed at 18.
    /// </summary>
    public bool IsCurrentlyOpen(bool ignoreweekday=false)
	{
		bool ret=true;
		if (MCP.cp != null)
		{
			DSATime time = MCP.cp.ctime;
			if (time.hour >= HourMin && time.hour < HourMax)
			{
			   if ((ignoreweekday==false)&&(IsCurrentlyOpenWeekday()==false))
			   {				
				ret=false;
			   }
			}
			else
			{
				ret = false;
			}
		}
		return ret;
	}

	/// <summary>
	/// A null or empty Days list means every day. Otherwise both the weekday and the week of month
	/// must match one entry. The week is the day of month modulo 30, minus 1, divided by 7: day 15
	/// gives 2, day 8 gives 1, and day 30 gives -1.
	/// </summary>
	public bool IsCurrentlyOpenWeekday()
	{
		bool ret = false;
		DSATime time = MCP.cp.ctime;
			if (Days != null && Days.Count > 0)
			{
				int weekday = time.weekday; 
				int dayLessMonths = (time.day % 30) - 1;
				int monthWeek = dayLessMonths < 0 ? -1 : dayLessMonths / 7;
				foreach (Weekday wd in Days)
				{
					int dayOfWeek = wd.DayOfWeek;
					int timeInMonth = wd.TimeInMonth;
					if (weekday == dayOfWeek && monthWeek == timeInMonth)
					{
						ret = true;
						log.DebugJG(this.ToString());
						break;
					}
				}
			}
			else
			{
				ret = true;
			}
		return ret;
	}

	/// <summary>
	/// A Loca key takes priority. Otherwise each entry becomes an ordinal (TimeInMonth + 1) plus a
	/// day name; when all five entries share one weekday, the "every" text replaces the list. Null
	/// Days gives the everyday text, while the constructor's empty list gives the detail text with
	/// nothing listed.
	/// </summary>
	public string GetDaysOpenLocalized()
	{
		LanveLio l = LanveLio.instance;
		if (!string.IsNullOrEmpty(Loca))
		{
			return l.Get(Loca);
		}
		StringBuilder daysOpen = new StringBuilder();
		if (Days != null)
		{
			int count = 0;
			Dictionary<int, int> weekdayCount = new Dictionary<int, int>();
			foreach (Weekday weekday in Days)
			{
				count++;
				int dayOfWeek = weekday.DayOfWeek;
				int timeInMonth = weekday.TimeInMonth;
				if (weekdayCount.ContainsKey(dayOfWeek)) 
				{ weekdayCount[dayOfWeek]++; } 
				else 
				{ weekdayCount.Add(dayOfWeek, 1); }
				daysOpen.Append(l.Get("text_opendays_ordinal_" + (timeInMonth + 1)) 
								+ " " + l.Get("text_day_" + dayOfWeek));
				if (count < Days.Count)
				{ daysOpen.Append(", "); }
			}
			if (Days.Count == 5)
			{
				foreach (int day in weekdayCount.Keys)
				{
					if (weekdayCount[day] == 5)
					{
						return l.Get("text_building_opendays_every", l.Get("text_day_" + day));
					}
				}
			}
			return l.Get("text_building_closed_days_detail", daysOpen.ToString());
		}
		return l.Get("text_building_open_everyday");
	}

	/// <summary>
	/// Used by the debug log in IsCurrentlyOpenWeekday.
	/// </summary>
	public override string ToString()
	{
		StringBuilder daysOpenString = new StringBuilder();
		if (Days != null)
		{
			Days.ForEach(item => daysOpenString.Append(item.ToString() + ", "));
		}
		return "OpeningHours: HourMin = " + HourMin + ", HourMax = " + HourMax
			 + ", Days = [" + daysOpenString.ToString() + "]";
	}

	/// <summary>
	/// DayOfWeek is compared with the time's weekday, and TimeInMonth with the week-of-month index
	/// computed in IsCurrentlyOpenWeekday.
	/// </summary>
	public class Weekday
	{
		public Weekday() { }
		public int DayOfWeek { get; set; }
		public int TimeInMonth { get; set; }
	}     
}

/// <summary>
/// The tooltip is the localized "&lt;intname&gt;_&lt;ut1&gt;" key or empty, and entry goes ahead
/// only when events exist for ut1.
/// </summary>
public class PersonData : BuildingData
{
  public PersonData() { }
  protected override string getTooltip()
	{
		LanveLio l = LanveLio.instance;
		if (l.KeyExists(MCP.mInst.currentLocation.intname+"_"+this.ut1)) return l.Get(MCP.mInst.currentLocation.intname+"_"+this.ut1);
		MCP.Log("No Name found for "+ MCP.mInst.currentLocation.intname+"_"+this.ut1+", tooltip empty");
		return string.Empty;
	}

  protected override void EnterBuilding()
	{
		List<PRIVIVAN.Model.BuildingEvent> events=PRIVIVAN.Model.BuildingEvent.getEvents(MCP.mInst.currentLocation.intname,ut1);
		if (events.Count>0) 
		{
			base.EnterBuilding();
		} else {
		   Debug.Log("No Events defined for Person "+ut1);
		}
	}

}
