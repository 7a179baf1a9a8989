/*
 * Starts the named voiceover after a delay of playdelay seconds, once, from Start.
 */
using UnityEngine;
using System.Collections;

public class PlaySoundDelayed : MonoBehaviour {

	public float playdelay;
	public string voiceoverName;
	void Start () {
		StartCoroutine(doPlay());
	}
	IEnumerator doPlay() {
		yield return new WaitForSeconds(playdelay);
		VoiceoverSoundControl.i.HandleVoiceover(voiceoverName, true, false);
	}
}
