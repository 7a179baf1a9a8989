using UnityEngine;
using Jurassic; // http://jurassic.codeplex.com/ Thank you!
using Jurassic.Library; // http://jurassic.codeplex.com/ Thank you!
using PRIVIVAN;
using PRIVIVAN.Model;

public partial class LocationView {
	/// <summary>
	/// Generates a random name for the given race
	/// </summary>
	public virtual string GenerateRandomName(string race, int female){
		System.Collections.Generic.List<string> l = new System.Collections.Generic.List<string>(1);
		l.Add(race);
		// 0 asks for a male name, any other value for a female one.
		return RandomName.generateCharName(female == 0, l);
	}

  /// fills the uses type of the items in the active party
  public virtual void FillUsesType(string which) { cp.ap.fillUsesType(which); }
  /// returns 1 if the character can act
  public virtual int CanCharacterAct(int who) { return cp.ap.character[who % cp.ap.character.Count].canAct ? 1 : 0; }
  /// Display headline when the next dialog is displayed
  public virtual void SetDialogHeadline(string which) {
    if (currentDlg != null) {
      currentDlg.overrideHeadline=LanveLio.Loca(which);
    }
  }

  public virtual void SetSceneInhabitant(string which) {
    if (MCP.mInst.currentControl!=null) {
      MCP.mInst.currentControl.SetInhabitant(which, true);
    }
  }

  /// return the unique id of the ap char
  public virtual string GetCharUniqueId(int who) {
    return cp.ap.character[who % cp.ap.character.Count].uniqueid;
  }
}
