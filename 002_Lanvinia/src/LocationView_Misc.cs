using UnityEngine;
using System;
using System.Reflection;
using Jurassic; // http://jurassic.codeplex.com/ Thank you!
using Jurassic.Library; // http://jurassic.codeplex.com/ Thank you!
using PRIVIVAN;
using PRIVIVAN.Model;

public partial class LocationView {
  public virtual void loadComplete() {}
  public virtual void reevaluateScript() {}


  /// Applies the graphic quality settings
  public virtual void updateQuality() {
    // The graphics settings are a bit mask with every flag set by default.
    int qval = PlayerPrefs.GetInt("graphic_effects", 127);
    bool aniso = (qval & SettingsScreen.GraphicSettings2.aniso) > 0;
    bool vsync = (qval & SettingsScreen.GraphicSettings2.vsync) > 0;
    QualitySettings.anisotropicFiltering = aniso ? AnisotropicFiltering.Enable : AnisotropicFiltering.Disable;
    QualitySettings.vSyncCount=vsync?1:0;
    // 1 means a fixed UI size; any other value means pixel-perfect UI.
    bool sc=PlayerPrefs.GetInt("graphics_scalingui")==1;
    foreach (var ur in UIRoot.list)
      ur.scalingStyle = sc ? UIRoot.Scaling.FixedSize : UIRoot.Scaling.PixelPerfect;
  }

  /// Reapplies camera settings after they have been modified from distance check, want to call this when the dialoge ends
  public virtual void ReapplyCameraSetup() {
    if (dcs != null) {
      Debug.Log("Reapplying camera setup of " + name);
      dcs.ReapplySetup();
    }
    else
      Debug.Log("No Camera Setup defined for " + name);
  }
  /// return a nonzero if character has an item which has skill = schusswaffen
  public virtual int hasHuntingWeapon(int who) {
    PlayerCharacter pc=cp.ap.character[who % cp.ap.character.Count];
    foreach (Item i in pc.inventory.Values) {
      if (i != null && i.baseitem is WeaponDefinition && (i.baseitem as WeaponDefinition).skill=="schusswaffen")
        return 1;
    }
    return 0;
  }

  /// calls a public method without parameters on the current control
  public virtual void CallControlFunction(string functionname) {
    if (MCP.mInst.currentControl == null) {
      errorLog("Currently not inside a control");
      return;
    }
    Type type = MCP.mInst.currentControl.GetType();
    MethodInfo method = type.GetMethod(functionname);
    try {
      method.Invoke(MCP.mInst.currentControl, new object[0]);
    } catch (Exception e) {
      errorLog("Unable to execute Control." + functionname + ": " + e.Message);
    }
  }

  /// calls a public method with a string parameter on the current control
  public virtual void CallControlFunctionString(string functionname, string param) {
    if (MCP.mInst.currentControl == null) {
      errorLog("Currently not inside a control");
      return;
    }
    Type type = MCP.mInst.currentControl.GetType();
    MethodInfo method = type.GetMethod(functionname);
    try {
      method.Invoke(MCP.mInst.currentControl, new object[] { param });
    } catch (Exception e) {
      errorLog("Unable to execute Control." + functionname + "(" + param + "): " + e.Message);
    }
  }
}
