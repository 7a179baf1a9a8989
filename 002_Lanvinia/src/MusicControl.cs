/*
 * Plays background music by category, using two AudioSources that take turns so each song change
 * crossfades. PlayAmbient picks a category; if no instance exists yet, the name is stored and
 * OnEnable starts it. Update counts down real time to each song switch. Disabling the instance
 * stops the music and keeps the category name for the next enable. Volume is set through a clamped
 * static property, and tuneVolume ducks the music to a low level and restores it.
 */
using UnityEngine;
using System.Collections.Generic;

public class MusicControl : MonoBehaviour {
    public AudioClip[] musicTown;
    public AudioClip[] musicDungeon;
    public AudioClip[] musicTavern;
    public AudioClip[] musicMap;
    public AudioClip[] musicMenu;
    public AudioClip[] musicBattle;
    public AudioClip[] musicRest;
	public AudioClip[] musicBlacksmith;
    public AudioClip[] musicTrade;
    public AudioClip[] musicTemple;
    public AudioClip[] musicChargen;
    public AudioClip[] musicLoading;
    public AudioClip[] musicLevelup;

    public float crossfadeOutDuration = 2f;
    public float crossfadeInDuration = 4f;
    private string currentAmbient = string.Empty;
	
	public float vol = 0.4f;
	public static float volume { 
		get { 
			return mInst.vol; 
		} set { 
			// The input is clamped to 0..1 and scaled by 0.4, so 1 becomes 0.4 and 0.5 becomes
			// 0.2. The new level is applied at once to the playing source.
			mInst.vol = Mathf.Clamp01(value) * 0.4f;
			mInst.updateVolume(); 
		} 
	}
	
	private bool tuneddown;
	
	public void tuneVolume(bool down) {
		// Only a change of state does anything, so repeated calls with the same argument are
		// ignored; the fade only starts if the lowered level is below the current volume.
		if(down && !tuneddown) {
			tuneddown = true;
            if (playing && current && current.enabled && tunedownvolume < vol) {
				TweenVolume.Begin(current.gameObject, crossfadeOutDuration, tunedownvolume).method = UITweener.Method.EaseOut;
			}
		}
		else if(!down && tuneddown) {
			tuneddown = false;
            if (playing && current && current.enabled && current.volume != vol) {
				TweenVolume.Begin(current.gameObject, crossfadeInDuration, vol).method = UITweener.Method.Linear;
			}
			
		}
	}
	
	public static void globTuneVolume(bool down) {
		mInst.tuneVolume(down);
	}
	
	private float tunedownvolume = 0.04f;
	
	private void OnEnable() {
        UnityEngine.Debug.Log("Initializing Music " + this.name);
		mInst = this;
		musicChoice = new Dictionary<string, AudioClip[]>(12);
        musicChoice.Add("town", musicTown);
        musicChoice.Add("dungeon", musicDungeon);
        musicChoice.Add("tavern", musicTavern);
        musicChoice.Add("map", musicMap);
        musicChoice.Add("menu", musicMenu);
        musicChoice.Add("battle", musicBattle);
        musicChoice.Add("rest", musicRest);
        musicChoice.Add("trade", musicTrade);
        musicChoice.Add("temple", musicTemple);
        musicChoice.Add("chargen", musicChargen);
        musicChoice.Add("loading", musicLoading);
        musicChoice.Add("levelup", musicLevelup);
		musicChoice.Add("blacksmith", musicBlacksmith);
		// Starts a category requested while no instance existed, or the one saved by OnDisable.
		// force replays it even if the name matches.
		if(toStartWith != string.Empty) {
			UnityEngine.Debug.Log("Starting with Ambient "+toStartWith);
			PlayAmbientInst(toStartWith, true, true);
			toStartWith = string.Empty;
		} else UnityEngine.Debug.Log("nothing 'to start with'");
	}

    private void setupCurrent(bool immediate = false) {
        current.Stop();
		current.enabled = true;
        // Starts almost silent so the tween below can fade in from near zero; immediate mode jumps
        // straight to the target.
        current.volume = 0.01f;
        // Random.Range with ints excludes the upper bound, so any index in the array can be
        // picked.
        current.clip =  ambient[UnityEngine.Random.Range(0, ambient.Length)];
        float v = tuneddown ? tunedownvolume : volume;

        if (current.clip != null) {
            UnityEngine.Debug.Log("MusicControl: now playing " + current.clip.name + " from List " + currentAmbient + ", target volume " + v+", Duration "+current.clip.length);
			current.Play();
            float wince = Mathf.Max(crossfadeOutDuration, crossfadeInDuration);
			// The switch is scheduled one fade length before the clip ends, with a minimum of one
			// fade length. With fades of 2 s and 4 s, a 180 s clip switches after 176 s and a 3 s
			// clip after 4 s.
			playNextSong = Mathf.Max(wince, current.clip.length - wince);
            if (immediate) 
                current.volume = v; 
			else {
            	TweenVolume.Begin(current.gameObject, crossfadeInDuration, v).method = UITweener.Method.EaseIn;
			}
        } else {
            UnityEngine.Debug.LogError("MusicControl: Couldn't find suitable clip in List " + currentAmbient + ", ambient.Length is " + ambient.Length);
        }
    }

	private void OnDisable() {
		if(mInst == this) {
			StopAmbient();
			// Remembered so the next OnEnable resumes the same category.
			toStartWith = currentAmbient;
		}
	}

	private void updateVolume() {
        if (playing) {
			if(current && current.enabled) current.volume = vol;	
		}
	}
	private AudioClip[] ambient;
	public AudioSource audio1;
	public AudioSource audio2;
	
	private AudioSource last;
	private AudioSource current;
	
	private Dictionary<string, AudioClip[]> musicChoice;
	
	public bool forceNextSong = false;
	private float playNextSong = 0f;
	private bool playing = false;
	private static bool savedImmediate = false;
	
	public static MusicControl mInst;
	
	
    void Update() {
        if (playing) {
			// Unscaled time keeps the countdown in real time while the game is slowed or paused.
			playNextSong -= Time.unscaledDeltaTime;
            if (playNextSong <= 0 || forceNextSong) {
				forceNextSong = false;
				last = current;
				// The two sources alternate: the new clip fades in on one while the other fades
				// out over 4 s, or is cut off when savedImmediate is set.
				current = (last == audio1) ? audio2 : audio1;
				setupCurrent(savedImmediate);
				
				if(savedImmediate) {
					last.Stop();
					last.volume = 0f;
				} else {
					TweenVolume.Begin(last.gameObject, 4f, 0f).method = UITweener.Method.Linear;
				}
			}
        }
	}
    public void PlayAmbientInst(string which, bool immediate = false, bool force = false) {
        // Asking again for the category already playing does nothing unless force is set.
        if(which != currentAmbient || force) { // avoid double
            AudioClip[] clips;
            if (musicChoice.ContainsKey(which)) {
                clips = musicChoice[which];
                // An empty category falls back to town music only when nothing is playing; during
                // playback the current music and category stay as they are.
                if (clips == null || clips.Length == 0) {
                    if (!playing) {
                        UnityEngine.Debug.Log("Ambient " + which + " is empty and no music is playing, defaulting to Town");
                        which = "town";
                        clips = musicTown;
                    } else {
                        UnityEngine.Debug.Log("Ambient " + which + " is empty, leaving music untouched");
                        return;
                    }
                }

            } else {
                UnityEngine.Debug.Log("Ambient " + which + " is unknown, defaulting to Town");
                which = "town";
                clips = musicTown;
            }
            ambient = clips;
            
            currentAmbient = which;
            if (playing) {
                savedImmediate = immediate;
                // A zero countdown makes the next Update crossfade to the new category.
                playNextSong = 0f;
            } else {
                current = audio1;
                setupCurrent(immediate);
                playing = true;
            }
        }
	}
	
	private static string toStartWith = string.Empty;
	public static void PlayAmbient(string which, bool immediate = false) {
		if(mInst != null) { 
			mInst.PlayAmbientInst(which, immediate);
		}
		else {
			// The immediate flag is stored for later switches; the category is started when
			// OnEnable runs.
			savedImmediate = immediate;
			toStartWith = which;
		}
	}
	
	public static void StopAmbient() {
		if(mInst != null && mInst.current != null && mInst.playing) {
			UnityEngine.Debug.Log("Stopping "+mInst.name);
			mInst.current.Stop();
			mInst.playing = false;
		} else {
			UnityEngine.Debug.Log("Trying to stop Music, but something is amiss");
		}
	}
}
