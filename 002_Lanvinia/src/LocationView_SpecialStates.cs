using UnityEngine;
using System;
using Jurassic; // http://jurassic.codeplex.com/ Thank you!
using Jurassic.Library; // http://jurassic.codeplex.com/ Thank you!
using PRIVIVAN;
using PRIVIVAN.Model;
using static PRIVIVAN.Dice;

public partial class LocationView {
  /// getting per map based special state, but supports the syntax mapname.valname
  /// dungeonname.valname or townname.valname 
  public string getGlobalSpecialState(string valname) {
    if (!valname.Contains(".")) { // simple case same level
      return getSpecialState(valname);
    } else {
      string[] param = valname.Split(new string[]{"."}, StringSplitOptions.None);
      if (param.Length == 2) {
        SerializableStringDictionary<string> specState = null;
        if (param[0] == "map")
          specState = cp.mapstate.specialstate;
        else if (cp.dungeonstate.ContainsKey(param[0]))
          specState = cp.dungeonstate[param[0]].specialstate;
        else if (cp.townstate.ContainsKey(param[0]))
          specState = cp.townstate[param[0]].specialstate;
        if (specState != null && specState.ContainsKey(param[1]))
          return specState[param[1]];
      }
    }
    return string.Empty;
  }
  /// setting special states, but supports the syntax mapname.valname
  /// dungeonname.valname or townname.valname
  public void setGlobalSpecialState(string valname, string val) {
    if (!valname.Contains(".")) { // simple case same level
      setSpecialState(valname, val);
    }
    string[] param = valname.Split(new string[] { "." },StringSplitOptions.None);
    if (param.Length == 2) {
      SerializableStringDictionary<string> specState=null;
      if (param[0] == "map")
        specState = cp.mapstate.specialstate;     
      else if (cp.dungeonstate.ContainsKey(param[0]))
        specState = cp.dungeonstate[param[0]].specialstate;
      else if (cp.townstate.ContainsKey(param[0]))
        specState = cp.townstate[param[0]].specialstate;
      if (specState != null) {
        if (specState.ContainsKey(param[1]))
          specState[param[1]] = val;
        else
          specState.Add(param[1], val);
      }
    }      
  }

}
