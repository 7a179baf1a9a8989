/*
 * Steps through preMovies one clip at a time. Each clip shows on playerTex with its audio track.
 * When the list runs out, control passes to activateAfter and this object is deactivated. A clip
 * that is not ready sets loading, and Update later starts it and clears the flag.
 */
using UnityEngine;

public class IntroPremovieControl : MonoBehaviour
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
        // Keeps key presses or the idle check from skipping a clip before it plays.
        if (loading)
        {
            return;
        }

        if(cmovie >= preMovies.Length) {
            if (cur != null)
            {
                audio.Stop();
            }
            gameObject.SetActive(false);
            activateAfter.SetActive(true);
            return;
        }

        // cmovie now points past the clip that is playing.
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
        // A stopped clip, or any key press, advances the sequence.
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
