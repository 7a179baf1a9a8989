/*
 * Plays the preMovies clips in order on a UI texture. A clip ends, or a key press moves on to the
 * next one. After the last clip, this object is switched off and activateAfter is switched on.
 * While a clip is still loading, the loading flag blocks any advance, and Update plays the clip
 * once it is ready.
 */
using UnityEngine;

public class IntroMovieControl : MonoBehaviour
{
    public MovieTexture[] preMovies;
    public UITexture playerTex;
    public GameObject activateAfter;

    int cmovie;
    MovieTexture cur;
    bool loading;
    UIStretch stretcher;

    void Awake()
    {
        cmovie = 0;
        stretcher = playerTex.GetComponent<UIStretch>();
        PlayNextMovie();
    }

    void DoPlay()
    {
        if (stretcher != null)
        {
            stretcher.initialSize = new Vector2(cur.width, cur.height);
        }
        cur.Play();
        audio.clip = cur.audioClip;
        audio.Play();
    }

    void PlayNextMovie()
    {
        // While loading, isPlaying is false, so Update calls this every frame. Returning here
        // keeps an unready clip from being skipped.
        if (loading)
        {
            return;
        }

        // With an empty array, the first call from Awake hands over at once, and cur stays null.
        if(cmovie >= preMovies.Length) {
            if (cur != null)
            {
                audio.Stop();
            }
            gameObject.SetActive(false);
            activateAfter.SetActive(true);
            return;
        }

        // The post-increment means the next call takes the following clip.
        cur = preMovies[cmovie++];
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

    void Update()
    {
        if (cur == null || !cur.isPlaying || Input.anyKeyDown)
        {
            PlayNextMovie();
        }
        if (cur != null && loading && cur.isReadyToPlay)
        {
            DoPlay();
            loading = false;
        }
    }
}
