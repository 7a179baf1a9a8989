/*
 * Plays the AudioSource again and again, waiting a random minRandom to maxRandom seconds each time
 * and picking a random clip when choice has any.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class RandomAudio : MonoBehaviour {

    public float minRandom = 10;

    public float maxRandom = 20;

    public AudioClip[] choice = new AudioClip[0];

    public float nextDelay = -1f;

    void Awake() {
        StartCoroutine(playAudio());
    }

    IEnumerator playAudio() {
        while (true) {
            nextDelay = UnityEngine.Random.Range(minRandom, maxRandom);
            
            yield return new WaitForSeconds(nextDelay);
            if (choice.Length > 0) {
                // Integer Range excludes its upper bound, so every index is valid.
                audio.clip = choice[UnityEngine.Random.Range(0, choice.Length)];
            }
            audio.Play();
        }
    }
}
