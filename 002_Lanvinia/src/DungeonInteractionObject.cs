/*
 * Base for dungeon props that keep a string state: setState stores it, getState returns it
 * unchanged.
 */
using UnityEngine;
using PRIVIVAN.Model;

public class DungeonInteractionObject : MonoBehaviour {
	public string internalname = string.Empty;
	protected string _state;
	public LockableState lockstate;
	
	public virtual void setState(string newstate) {
		_state = newstate;
	}
	
	public virtual string getState() {
		return _state;
	}
}
