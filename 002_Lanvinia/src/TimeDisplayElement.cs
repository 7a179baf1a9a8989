/*
 * Keeps a static list of every enabled time display element so one setDayTime call updates them
 * all through their own SetTimeInternal. Elements also show the time and date in a tooltip while
 * hovered and refresh its text every frame.
 */
using System.Collections.Generic;
using PRIVIVAN;
using PRIVIVAN.Model;
using UnityEngine;

public class TimeDisplayElement : MonoBehaviour {
	static public List<TimeDisplayElement> mInst;
	protected bool ttActive;

	/// <summary>
	/// The list is created on the first enable; a new element gets the current time right away if
	/// the party is ready.
	/// </summary>
	protected virtual void OnEnable() {
		if(mInst == null) {
			mInst = new List<TimeDisplayElement>();
		}
		mInst.Add(this);
		ttActive = false;
		if (MCP.partyReady) {
			SetTimeInternal(MCP.currentTime);
		}
	}

	protected virtual void OnDisable() {
		mInst.Remove(this);
	}

	/// <summary>
	/// While hovered, the tooltip text is refreshed from MCP.cTime each frame, so it follows a
	/// running clock.
	/// </summary>
	protected virtual void Update() {
		if (ttActive) {
			var dt = MCP.cTime;
			var t = dt.time;
			var d = dt.date;
			UICraftyTooltip.UpdateText(t, d);
		}
	}

	protected virtual void OnTooltip(bool isIn) {
		if (isIn) {
			var dt = MCP.cp.ctime;
			var t = dt.time;
			var d = dt.date;
			ttActive = true;
			UICraftyTooltip.ShowText(t, d, transform.position);
		}
		else {
			ttActive = false;
			UICraftyTooltip.ShowText(null, string.Empty);
		}
	}

	protected virtual void SetTimeInternal(float t) {
		// Subclasses must override this, or enabling them while the party is ready, or any
		// setDayTime call, throws.
		throw new System.NotImplementedException("setTimeInternal for TimeDisplayElement not implemented yet");
	}

	public static void setDayTime(float t) {
		if (mInst == null) {
			return;
		}
		for (int i = 0; i < mInst.Count; i++) {
			mInst[i].SetTimeInternal(t);
		}
	}
}
