/*
 * Shows the intro scene with music and then moves on. Awake logs the version line when the scene
 * is named "intro". Start records the real-time start and plays a music clip chosen by a stored
 * preference. Update leaves for loadlevelafter when a key is pressed, Fire1 is pressed, or
 * autoskipafter seconds of real time pass.
 */
using UnityEngine;

public class IntroControl : MonoBehaviour
{
    public GameObject alsoDestroyThis;
	public float duration	    = 1.0f;
    public float autoskipafter  = 10.0f;
    public string loadlevelafter = "mainmenu";
	public bool isdebug = false;
    float	startat		= -1.0f;
    int dispdings = 100;
    public string debugLanguage = "de";

    public AudioClip MusicLegacy;
    public AudioClip MusicUpdated;

    void Awake()
    {
        if (Application.loadedLevelName == "intro")
        {
            string version = ((TextAsset)Resources.Load("version")).text;
            Debug.Log("STARTUP INTRO VERSION "+version + (Steamworks.SteamInterface != null ? " Steam" : " CE"));
        }
    }

	void Start () 
	{
        startat = Time.realtimeSinceStartup;
		if(isdebug) {
			LanveLio.mInst.currentLanguage = debugLanguage;
		}
        if (audio != null) {
            var selMusic = MusicUpdated;
            // Only the stored value 1 picks the legacy track; a missing key or any other value
            // keeps the updated one.
            if (PlayerPrefs.GetInt("uselegacymusic", 0) == 1) {
                selMusic = MusicLegacy;
            }
            // If no clip is assigned, the audio source is left untouched.
            if (selMusic != null)
            {
                audio.clip = selMusic;
                audio.Play();
            }
        }
	}

    void Update()
	{
        dispdings--;
		// For example, with autoskipafter 10 and startat 3.5, the skip fires once real time
		// exceeds 13.5, even with no input.
		if((!isdebug && Input.anyKeyDown) || (!isdebug && Input.GetButton("Fire1")) || (Time.realtimeSinceStartup - startat) > autoskipafter) {
			Debug.Log("Skipping to "+loadlevelafter);

			try {
				audio.Stop();
			} catch(System.Exception) {
				
			}
			VoiceoverSoundControl.Stop();
			
			Destroy(gameObject);
            if (alsoDestroyThis != null) {
                Destroy(alsoDestroyThis);
            }
			Application.LoadLevel(loadlevelafter);
		}
	}
}
