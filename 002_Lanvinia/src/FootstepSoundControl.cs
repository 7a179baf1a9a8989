/*
 * Plays looped walk or run footstep sounds through one static instance set in Start; static moving
 * and volume route to it.
 */
using UnityEngine;

public class FootstepSoundControl : MonoBehaviour {
	public AudioSource playa;
	public AudioClip runsteps;
	public AudioClip walksteps;
	private int _moving;
	
	static FootstepSoundControl mInst;
	private float _volume = 1;
	
	public static float volume { get { return mInst._volume; } set { 
			
			mInst._volume = value;
			// A volume of 1 sets the source to 0.1.
			mInst.playa.volume = mInst._volume*0.1f;
		} }
	
	
	void Start () {
		mInst = this;
		_moving = 0;
	}
	
	void Update () {
	}
	
	void updateMoving() {
		if (playa.isPlaying) {
			playa.Stop();
		}
		if (_moving>0) {
			// A value of 1 walks, larger values run, and zero or less stays silent.
			playa.clip = (_moving==1)?walksteps:runsteps;
			playa.loop = true;
			playa.Play();
		}
	}
	
	/// <summary>
	/// Repeating the current value won't restart the clip.
	/// </summary>
	public static int moving { get { return (mInst!=null)?mInst._moving:0; } set { if (mInst!=null && mInst._moving != value) {
			mInst._moving = value;
			mInst.updateMoving();
		}}}
}
