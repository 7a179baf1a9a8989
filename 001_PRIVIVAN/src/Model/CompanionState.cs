/*
 * Holds one companion's runtime state: name, active flag, time of the next event and an optional
 * player character. Setting the name looks up the companion's settings by that name in
 * GlobalSettings.comp.companions.
 */
using PRIVIVAN;
using PRIVIVAN.Model;
using System;
using UnityEngine;

namespace PRIVIVAN.Model
{
	[System.Serializable]
	public class CompanionState
	{
		public string name
		{
			get { return this._name; }
			set { setName(value); }
		}

		public DSATime nextEvent;
		public bool active;
		public GlobalSettings.CompanionSettings.Comp conf { get { return settings; } }
		private GlobalSettings.CompanionSettings.Comp settings;
		public PlayerCharacter pc;

		private string _name;

		public CompanionState(string who)
		{
			name = who;
			pc = null;
		}

		private void setName(string who)
		{
			this._name = who;
			// An unknown name is logged and deactivates the companion, and any settings from an
			// earlier name stay in place.
			if(!GlobalSettings.comp.companions.ContainsKey(this._name))
			{
				Debug.LogError("unknown Companion " + this._name);
				active = false;
				return;
			}
			settings = GlobalSettings.comp.companions[this._name];
			// The configured active flag is copied only while nextEvent is still null, so a state
			// that already has an event keeps its own active value.
			if(nextEvent == null) {
				nextEvent = new DSATime();
				this.active = settings.active;
			}
		}

		public CompanionState()
		{
			this._name = "";
			this.nextEvent = new DSATime();
			this.settings = null;
			this.active = false;
			this.pc = null;
		}
	}
}
