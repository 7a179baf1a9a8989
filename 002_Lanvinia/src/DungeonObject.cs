/*
 * Dungeon object that only stores the string state it is given.
 */
using UnityEngine;

public class DungeonObject : MonoBehaviour {
	protected string _state;
	public virtual void setState(string newstate) {
		_state = newstate;
	}
}
