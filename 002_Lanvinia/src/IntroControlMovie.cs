/*
 * Plays one intro movie with its sound track on a UI texture, fits the child labels to the screen,
 * and loads another scene once the player presses a key, presses Fire1 or waits long enough. Awake
 * starts the movie. If the movie is not ready yet, Update polls each frame and plays it once it
 * is. Start records the real-time moment that the timeout counts from.
 */
using UnityEngine;

public class IntroControlMovie : MonoBehaviour
{
    public GameObject alsoDestroyThis;
    public float autoskipafter  = 10.0f;
    public string loadlevelafter = "mainmenu";
    /// <summary>
    /// Stays -1 until Start sets it.
    /// </summary>
    float	startat		= -1.0f;
    public MovieTexture MainMovie;
    public UITexture playerTex;
	public bool isdebug = false;
    public UIFont FontSmall;
    public string debugLanguage = "de";

    MovieTexture cur;
    bool loading;
    UIStretch stretcher;

    void Awake()
    {
        if (Application.loadedLevelName == "intro")
        {
            string version = ((TextAsset)Resources.Load("version")).text;
            Debug.Log("STARTUP INTRO VERSION "+version + (Steamworks.SteamInterface != null ? " Steam" : " CE"));
        }
        // May be null; DoPlay checks for that before using it.
        stretcher = playerTex.GetComponent<UIStretch>();
        PlayMovie();
    }

    void DoPlay()
    {
        if (stretcher != null)
        {
            // Gives the stretcher the movie's pixel size.
            stretcher.initialSize = new Vector2(cur.width, cur.height);
        }
        cur.Play();
        audio.clip = cur.audioClip;
        audio.Play();
    }

    void PlayMovie()
    {
        cur = MainMovie;
        playerTex.mainTexture = cur;
        if (cur.isReadyToPlay)
        {
            DoPlay();
        }
        else
        {
            loading = true;
        }
    }

	void Start () 
	{
        startat = Time.realtimeSinceStartup;
		isdebug = false;
		if(isdebug) {
			LanveLio.mInst.currentLanguage = debugLanguage;
		}
		BroadcastMessage("OnLocalize", LanveLio.mInst, SendMessageOptions.DontRequireReceiver);
		var labels = GetComponentsInChildren<UILabel>();
		foreach(var l in labels) {
			if(Screen.width < 1300) {
				l.font = FontSmall;
				l.MakePixelPerfect();
			}
			// Labels get half the screen width minus 114 pixels, so a 1280-wide screen gives 526.
			l.lineWidth = Screen.width/2-114;
		}
	}

    void Update()
	{
        if (loading && cur.isReadyToPlay)
        {
            loading = false;
            DoPlay();
        }
		// Real time is used, so the timeout ignores the time scale. With autoskipafter 10 and
		// startat 2.0, the scene changes once real time passes 12.0.
		if((!isdebug && Input.anyKeyDown) || (!isdebug && Input.GetButton("Fire1")) || (Time.realtimeSinceStartup - startat) > autoskipafter) {
			// Errors from stopping sound are swallowed so that the scene change still happens.
			try {
				audio.Stop();
			} catch {}
			try {
			VoiceoverSoundControl.Stop();
			} catch {}
			
			Destroy(gameObject);
            if (alsoDestroyThis != null) {
                Destroy(alsoDestroyThis);
            }
			Application.LoadLevel(loadlevelafter);
		}
	}
}
