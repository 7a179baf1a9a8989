using UnityEngine;
using Jurassic; // http://jurassic.codeplex.com/ Thank you!
using Jurassic.Library; // http://jurassic.codeplex.com/ Thank you!
using PRIVIVAN;
using PRIVIVAN.Model;
using static PRIVIVAN.Dice;

public partial class LocationView {
  #region stuff from GFTest

  /// Change hunger of the active party
  public virtual void setPartyHunger(int val) {
    foreach (PlayerCharacter pc in cp.ap.character) {
      // The difference to the current value is passed on, so the given number becomes the new
      // hunger level.
      pc.modifyHunger(val - pc.attribs["hunger"].floatval);
    }
  }
  /// Change thirst of the active party
  public virtual void setPartyThirst(int val) {
    foreach (PlayerCharacter pc in cp.ap.character) {
      pc.modifyThirst(val - pc.attribs["thirst"].floatval);
    }
  }

  /// forward time n hours
  public virtual void passTime(string passName, double val) {
    Debug.Log("Passing time, callback name " + passName);
    // Hours become days: 12 hours gives 0.5.
    TimeController.advanceTime((float)val / 24f, delegate {
      Debug.Log("Time Passed, calling OnTimePassed(" + passName + ")");
      enginecall("OnTimePassed", passName);
      // Releases the time queue once the script has handled the call.
      TimeController.holdQueue = false;
    }
    );
  }

  #endregion
}
