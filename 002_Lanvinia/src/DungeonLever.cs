/*
 * Turns a lever to one of leverpositions evenly spaced angles from minleverdeg to maxleverdeg,
 * numbered from 1. Start snaps it to the middle position. setState parses the position from the
 * string and tweens the local X rotation there, ignoring non-integers and out-of-range values.
 */
using System;
using UnityEngine;

public class DungeonLever : DungeonInteractionObject {
	
	public int   leverpositions;
	public int   minleverdeg;
	public int	 maxleverdeg = 90;
	public GameObject lever;
	
	protected int cpos;
	protected int newpos;
	
	private float getLeverDeg(int pos) {
		// With 3 positions between 0 and 90 degrees, position 1 gives 0, position 2 gives 45 and
		// position 3 gives 90.
		return Mathf.Lerp(minleverdeg, maxleverdeg, (pos-1)*1f/(leverpositions-1));
	}
	
	private void setLeverPos(float deg) {
		Quaternion leverdeg = lever.transform.localRotation;
		
		Vector3 eul = leverdeg.eulerAngles;
		eul.x = deg;
		leverdeg.eulerAngles = eul;
		
		lever.transform.localRotation = leverdeg;
	}

	// Use this for initialization
	void Start () {
		// Rounds up, so both 3 and 4 positions start at position 2.
		cpos = Mathf.CeilToInt(leverpositions/2.0f);
		setLeverPos(getLeverDeg(cpos));
	}	
 
	public override void setState(string newstate) {
		
		// The raw string is stored even when it is rejected below.
		base.setState(newstate);
		
		try {
			newpos = Convert.ToInt32(newstate);
		}
		catch (Exception) {
			Debug.LogWarning("newpos "+newstate+" for lever '"+name+"' is not an integer");
			return;
		}
		// Bounds check
		if ( newpos > leverpositions || newpos <= 0 ){
			Debug.LogWarning("newpos "+newpos+" not within bounds [0..'"+leverpositions+"]");
			newpos = cpos;
			return;
		}
		
		Debug.Log("setting Lever '" + name + "' Angle to " + getLeverDeg(newpos) + ", position " + newpos);
		Quaternion leverdeg = lever.transform.localRotation;
			
		Vector3 eul = leverdeg.eulerAngles;
		eul.x = getLeverDeg(newpos);
		leverdeg.eulerAngles = eul;
			
		TweenRotation.Begin(this.lever, 2.0f, leverdeg);
	}
}
