/*
 * Varies a villager's idle animation through Animator integer parameters. Awake picks a random
 * Initial pose (0 to 6) and a Zufall value (0 or 1). Update then flips Zufall between 0 and 1
 * every RandomChangeMin to RandomChangeMax seconds.
 */
using UnityEngine;
using System.Collections;

public class VillagerZufall : MonoBehaviour {

	private Animator anim;

	private float nextset;
	public float RandomChangeMin = 10;
	public float RandomChangeMax = 20;

	// Use this for initialization
	void Awake () {
		anim = GetComponentInChildren<Animator>();
		// Uses real time since startup, so the schedule ignores Time.timeScale.
		nextset = Time.realtimeSinceStartup + Random.Range(RandomChangeMin, RandomChangeMax);
        anim.SetInteger("Zufall", Random.Range(0, 2));
        anim.SetInteger("Initial", Random.Range(0, 7));
        StartCoroutine(ResetInitial());
	}

    IEnumerator ResetInitial() {
        // only play the initial random pose once
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        anim.SetInteger("Initial", 0);
    }
	
	// Update is called once per frame
	void Update () {
		if (nextset < Time.realtimeSinceStartup) {
			nextset = Time.realtimeSinceStartup + Random.Range(RandomChangeMin, RandomChangeMax);
			int val = anim.GetInteger("Zufall");
			if (val == 0) {
				anim.SetInteger("Zufall",1);
			} else {
				anim.SetInteger("Zufall",0);
			}
		}
	}
}
