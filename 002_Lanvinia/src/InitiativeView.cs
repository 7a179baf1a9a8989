/*
 * Keeps a row of IniBattleCharView slots in step with the head of the initiative queue. initIni
 * fills the slots from the queue and snaps them into place. After the queue advances, updateIni
 * rotates the slot array by one: the front slot moves to the back and is refilled, while the
 * others slide forward with a one-second tween.
 */
using UnityEngine;
using PRIVIVAN.Model;

public class InitiativeView : MonoBehaviour {

	public IniBattleCharView[] iniview;

	public void updateIni(BattleState bs, BattleController bc) {
		IniBattleCharView front = iniview[0];

		// If the front character no longer heads the queue, its slot snaps to the far place 4
		// before being reused.
		if(iniview[0].bcid != bs.initiativequeue[0]) {
			iniview[0].setPosition(4,0);
		}

		for(int i=1;i<iniview.Length;i++) {
			if(bs.initiativequeue.Count > i-1) {
				// The slot at index i moves to index i-1; when its character is now queue entry
				// i-1, it tweens to place i, which is 1-based place for index i-1.
				if(iniview[i].bcid == bs.initiativequeue[i-1]) {
					iniview[i].setPosition(i,1);
				}
			} else {
				// Slots beyond the end of the queue are emptied.
				iniview[i].setBaseChar(null,0, null);
			}
			iniview[i-1] = iniview[i];
		}
		if(bs.initiativequeue.Count >= iniview.Length) {
			int pos = iniview.Length-1;
			// The recycled slot takes the last visible queue entry; with 4 slots that is queue[3].
			BattleCharacter c = bs.chars[bs.initiativequeue[pos]];
			front.setBaseChar(c, bs.initiativequeue[pos], bc.forvisual[c.uniqueid]);
		} else {
			front.setBaseChar(null, 0, null);
		}
		// The front slot goes to the back, where updateIni does not tween it again.
		iniview[iniview.Length-1] = front;
	}

	public void initIni(BattleState bs, BattleController bc) {
		string debug = "Initiative Ini Display\n";
		for(int i=0;i<iniview.Length;i++) {
			if(bs.initiativequeue.Count > i) {
				BattleCharacter c = bs.chars[bs.initiativequeue[i]];
				debug += "Adding Char "+ c.chara.shortname + " on Position "+ i;
				iniview[i].setBaseChar(c,bs.initiativequeue[i], bc.forvisual[c.uniqueid]);
				// Slot i shows queue[i] and snaps to 1-based place i+1.
				iniview[i].setPosition(i+1,0);
			} else {
				debug+="Clearing "+i;
				iniview[i].setBaseChar(null,0,null);
			}
		}

		Debug.Log(debug);
	}

	public void updateDisplay() {
		Debug.Log("Updating Iniview");
		for(int i=0;i<iniview.Length;i++) {
			// Refreshes every slot's name, portrait and bars without moving them.
			iniview[i].UpdateDisplay();
		}
	}

}
