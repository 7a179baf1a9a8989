using UnityEngine;
using System;
using Jurassic; // http://jurassic.codeplex.com/ Thank you!
using Jurassic.Library; // http://jurassic.codeplex.com/ Thank you!
using PRIVIVAN;
using PRIVIVAN.Model;

public partial class LocationView {

  #region TRAVEL MAP
  /// set the Travel map to a specific state. dir = true means "from, town1->town2", idx=0.0 means town1 pos, idx1.0 means town2 pos;
  public virtual void setJourneyState(ObjectInstance param) {
    chosenItem = null;
    if (param["route"] == null) {
      errorLog("setJourneyState: Missing Parameter route"); return;
    }
    if (!TravelRoute.repo.ContainsKey(param["route"].ToString())) {
      errorLog("setJourneyState: Unknown route " + param["route"].ToString()); return;
    }
    TravelRoute tm = TravelRoute.repo[param["route"].ToString()];
    bool dir = true;
    // dir may be a boolean or a number; a number above 0 means true.
    try { dir = param["dir"] != null ? (bool)param["dir"] : true; } catch (InvalidCastException) {
      float dirfl;
      if (param["dir"] != null && float.TryParse(param["dir"].ToString(),out dirfl))
        dir = dirfl>0;
    }
    // Start position defaults to the route's start in the travel direction.
    float pos = dir?0.0f:1.0f;
    if (param["pos"] != null)
      float.TryParse(param["pos"].ToString(), out pos);
    bool pause = false;
    if (param["pause"] != null)
      pause = (bool)param["pause"];
    float speed=0.0f;
    if (param["speed"]!=null)
      float.TryParse(param["speed"].ToString(), out speed);
    // The party will spawn in the town it starts from.
    string willspawnin=dir?tm.fromTown:tm.toTown;
    Journey j = new Journey(dir, tm, willspawnin, pos, speed);
    // On the map the journey is forced at once; elsewhere the map is loaded with it.
    if (MCP.mInst.currentLocation is MapView)
      (this as MapView).mc.forceJourney(j, pause);
    else MCP.mInst.LoadMapJourney(j, pause);
  }
  /// saves the current journey into the cp.savedjourney
  public virtual void saveJourney() { MCP.cp.savedJourney=MCP.cp.journey; }
  /// sets the journey to the last saved state
  public virtual void continueJourney() {
    if (MCP.mInst.currentLocation is MapView) {
      (this as MapView).mc.forceJourney(MCP.cp.savedJourney, false);
    } else MCP.mInst.LoadMapJourney(MCP.cp.savedJourney, false);
  }
  #endregion travelmap stuff

}
