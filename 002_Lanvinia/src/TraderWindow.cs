using UnityEngine;

/// <summary>
/// On the trade window: passes the window's button and input messages on to the trader that
/// opened it last.
/// </summary>
public class TraderWindow : MonoBehaviour {
	public Trader ctgt;

	void changeItemCount(GameObject sender) { ctgt.changeItemCount(sender); }
	void flipPage(GameObject sender) { ctgt.flipPage(sender); }
	void changeBarterer(GameObject sender) { ctgt.changeBarterer(sender); }
	void startBarter() { ctgt.initiateBarter(); }
	void OnInputChanged(UIInput sender) { ctgt.OnInputChanged(sender); }
	void itemSetCountStr(string inputtext) { ctgt.itemSetCountStr(inputtext); }
}
