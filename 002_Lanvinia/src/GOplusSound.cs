/*
 * On "play" it shows toActivate and starts this object's audio after audiodelay seconds. It hides
 * the object again duration seconds after showing it: a 5 s duration with a 1 s delay waits 4 s
 * after the audio starts. "force" hides it at once.
 */
using UnityEngine;
using System.Collections;

public class GOplusSound : DungeonInteractionObject {
	
	public GameObject toActivate;
	public float audiodelay;
	public float duration = 5;
	// Use this for initialization
	void Start () {
		toActivate.SetActive(false);
	}
	
	IEnumerator PlayIt () {
		toActivate.SetActive(true);
		// play audio with a little bit delay
		if(audiodelay > 0)
			yield return new WaitForSeconds(audiodelay);
		audio.Play();
		
		yield return new WaitForSeconds(duration -audiodelay);
		toActivate.SetActive(false);
	}
	
	public override void setState(string newstate) {
		
		if(newstate == "force") {
			toActivate.SetActive(false);
		} else if(newstate == "play") {
			StartCoroutine(PlayIt());
		} 
	
	}
}
