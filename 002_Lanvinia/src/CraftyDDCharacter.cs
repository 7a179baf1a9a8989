/*
 * Container that also caches the CharacterView from its own GameObject at Start.
 */
using PRIVIVAN.Model;
using UnityEngine;

public class CraftyDDCharacter : CraftyDDContainer {
	public CharacterView cv;
	
	void Start() {
		cv = GetComponent<CharacterView>();
	}
}
