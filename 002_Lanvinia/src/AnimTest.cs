/*
 * Plays one of two clips on a key press: "a" for clipopen and "b" for clipclose.
 */
using UnityEngine;

public class animtest : MonoBehaviour
{

	public Animation anim;

	public AnimationClip clipopen;
	public AnimationClip clipclose;

	void Start()
	{
	}

	void Update()
	{


		if (Input.GetKeyDown ("a")) {
			// Resetting the time and speed makes the clip restart from its first frame, playing
			// forward.
			anim[clipopen.name].time=0f;
			anim[clipopen.name].speed=1;
			anim.Play (clipopen.name);
		}
		if (Input.GetKeyDown ("b")) {
			anim[clipclose.name].time=0f;
			anim[clipclose.name].speed=1;
			anim.Play (clipclose.name);
		}
	}
}
