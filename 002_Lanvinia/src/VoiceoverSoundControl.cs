/*
 * Plays localized voiceover clips from Ogg files under the game's data folder and lowers the
 * background music while a clip plays. The public Handle methods check a clip's recorded voiceover
 * state, build a file path from the current language and the code, and start the playVoiceover
 * coroutine. That coroutine loads and plays the clip and turns the music down. Update or Stop
 * later turns the music back up. The static accessors go through the instance stored in Start, so
 * they need Start to have run first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PRIVIVAN;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class VoiceoverSoundControl : MonoBehaviour
{
    /// <summary>
    /// Set in Start, so volume and Stop fail or do nothing until then.
    /// </summary>
    public static VoiceoverSoundControl i = null;

    static public float volume
    {
        get { return i.audio.volume;}
        set { i.setVolume(value); }
    }

	void Start ()
    {
        i = this;
	}

    /// <summary>
    /// True while a clip this component started is playing, so the music volume is restored exactly
    /// once when it ends.
    /// </summary>
    bool resetMusic = false;

    void Update()
    {
        if (!audio.isPlaying && resetMusic)
        {
            resetMusic = false;
            if (MusicControl.mInst != null) MusicControl.globTuneVolume(false);

        }
    }

    /// <summary>
    /// Remembered level, applied again to each new clip before it plays.
    /// </summary>
    float _volume = 1.0f;

    public void setVolume(float v)
    {
        audio.volume = v;
        _volume = v;
    }

    /// <summary>
    /// A failed load marks the code NotFound, so later Handle calls skip it without loading it
    /// again.
    /// </summary>
    IEnumerator playVoiceover(string path, string code, bool logerr = false)
    {
        WWW tryload = new WWW(path);
        yield return tryload;

        if (string.IsNullOrEmpty(tryload.error))
        {
            AudioClip res = tryload.GetAudioClip(false, false);
            if (res != null)
            {
                audio.clip = res;
                audio.volume = _volume;
                audio.Play();
                resetMusic = true;
                if (MusicControl.mInst != null) MusicControl.globTuneVolume(true);
            }
        }
        else
        {
            LanveLio.LocaSetVOState(code, EVOState.NotFound);
            if (logerr) Debug.LogWarning("failed playing " + path + ": " + tryload.error);
        }
        
        tryload.Dispose();
    }

    /// <summary>
    /// Unknown state is skipped unless ignoreunknown is set. The folder is the text before the
    /// first '_': "intro_03" gives voiceover/{language}/intro/intro_03.ogg. With no '_', the whole
    /// code becomes the folder name.
    /// </summary>
    public void HandleVoiceover(string code, bool logerr = false, bool ignoreunknown = false)
    {
        var loca = LanveLio.instance;
        var state = loca.GetVOState(code);

        if (state == EVOState.NotFound || (state == EVOState.Unknown && !ignoreunknown))
        {
            if (logerr) Debug.LogWarning("no Voiceover for " + code);
            return;
        }

        var useLanguage = loca.currentLanguage;

        string[] spl = code.Split('_');
        string path = string.Format("file:///{3}/Data/voiceover/{0}/{1}/{2}.ogg", useLanguage, spl[0], code, Application.dataPath);
        StartCoroutine(playVoiceover(path,code, logerr));
    }

    /// <summary>
    /// Looks for the file directly in the language folder, with no subfolder, and plays Unknown
    /// codes as well.
    /// </summary>
    public void HandleVoiceoverDirect(string code, bool logerr = false)
    {
        var loca = LanveLio.instance;
        var state = loca.GetVOState(code);

        if (state != EVOState.NotFound)
        {
            var useLanguage = loca.currentLanguage;
            string path = string.Format("file:///{2}/Data/voiceover/{0}/{1}.ogg", useLanguage, code, Application.dataPath);
            StartCoroutine(playVoiceover(path,code, logerr));
        }
        else
        {
            if (logerr) Debug.LogWarning("no Direct Voiceover for " + code);
        }
    }

    public void HandleVODialogue(string code, bool logerr = false)
    {
        var loca = LanveLio.instance;
        var state = loca.GetVOState(code);

        if (state != EVOState.NotFound)
        {
            var useLanguage = loca.currentLanguage;

            // The code must contain '_', because IndexOf returns -1 otherwise.
            string spl = code.Substring(0, code.IndexOf('_'));
            string path = string.Format("file:///{3}/Data/voiceover/{0}/{1}/{2}.ogg", useLanguage, spl, code, Application.dataPath);
            StartCoroutine(playVoiceover(path,code, logerr));
        }
        else
        {
            if (logerr) Debug.LogWarning("no Dialogue Voiceover for " + code);
        }
    }

    public void HandleVOSpell(string langid, bool isfemale = false)
    {
        var loca = LanveLio.instance;
        // For example, langid "fire" with isfemale gives "spell_firef", which is loaded from
        // voiceover/{language}/spell/spell_firef.ogg.
        var code = string.Format("spell_{0}{1}",langid, isfemale ? "f" : string.Empty) ;
        var state = loca.GetVOState(code);

        if (state != EVOState.NotFound)
        {
            var useLanguage = loca.currentLanguage;

            string spl = code.Substring(0, code.IndexOf('_'));
            string path = string.Format("file:///{3}/Data/voiceover/{0}/{1}/{2}.ogg", useLanguage, spl, code, Application.dataPath);
            StartCoroutine(playVoiceover(path, code));
        }
        else
        {
            Debug.LogWarning("no Spell Voiceover for " + code);
        }
    }

    public static void Stop()
    {
        if (i != null && i.audio.isPlaying)
        {
            // Cleared so that Update doesn't restore the music a second time.
            i.resetMusic = false;
            i.audio.Stop();

            if (MusicControl.mInst != null) MusicControl.globTuneVolume(false);

        }
    }
}
