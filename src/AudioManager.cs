/*
 * Central audio hub with two kinds of source, all added to this GameObject by Initialize: a fixed
 * pool of one-shot AudioSources and one looping music source. Start builds a name-to-clip
 * dictionary from the generic and scene clip lists, and every play request looks its clip up
 * there. Sound requests take the first idle pool source, while music requests drive the single
 * music source. Update advances music fades, delayed music starts and per-source fade-outs each
 * frame. The enabled flags persist in PlayerPrefs and gate playback, and TimeManager pause and
 * resume events mute and restore the pool, the music and the listener volume.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System;
using Soccer.Targets;

public class AudioManager : MonoBehaviour
{
    public string GENERIC_SOUNDS_PATH;
    public string SCENE_SOUNDS_PATH;
    /// <summary>
    /// Size of the one-shot pool; Initialize returns early when it is zero or less, before any
    /// source or list is created.
    /// </summary>
    public int AUDIO_SOURCES;

    public List<AudioClip> GenericAudioClips = new List<AudioClip>();
    public List<AudioClip> SceneAudioClips = new List<AudioClip>();

    public bool SoundsEnabled;
    public bool MusicsEnabled;

    /// <summary>
    /// Pool filled by Initialize; GetValidSource scans it in index order, so lower slots are reused
    /// first.
    /// </summary>
    private AudioSource[] m_aSources;
    /// <summary>
    /// Name-to-clip map keyed by AudioClip.name with ordinal comparison; it is null until Start
    /// runs, and GetSoundClip returns null in that case.
    /// </summary>
    private Dictionary<string, AudioClip> m_kSoundsHash;
    private AudioSource m_pMusic;
    private AudioClip m_pNextMusicClip;

    /// <summary>
    /// Sources started through PlayAmbientSound, tracked so they can be muted, unmuted or stopped
    /// by clip name.
    /// </summary>
    private List<AudioSource> m_aAmbients;
    /// <summary>
    /// Parallel with m_kDelayedFadeTimes: index i of each list describes the same fading source, so
    /// entries must be added to and removed from both lists together.
    /// </summary>
    private List<AudioSource> m_kDelayedSoundsList;
    private List<float> m_kDelayedFadeTimes;
    /// <summary>
    /// Scene AudioSources that already had a clip when Initialize ran; they are muted and unmuted
    /// as a group when sounds are toggled.
    /// </summary>
    private List<AudioSource> m_k3DSoundsList;
    private List<AudioSource> m_kOtherSources;

    private bool m_bFadeMusic = false;
    private bool m_bFadeInMusic = false;
    /// <summary>
    /// Fade state shared by FadeOutMusic, FadeMusicToValue and FadeInMusic. m_fFadeEndTime holds a
    /// duration in seconds rather than an absolute time, because Update divides the elapsed time by
    /// it.
    /// </summary>
    private float m_fFadeStartTime;
    private float m_fFadeInStartTime;
    private float m_fFadeEndTime;
    private float m_fFadeStartVolume;
    private float m_fFadeEndVolume;

    private float m_fNextMusicStartTime;
    private float m_fNextMusicDelay;
    private float m_fDelayedMusicVol = 1f;

    /// <summary>
    /// Music position saved by PauseSources and written back by ResumeSources.
    /// </summary>
    private float m_fLastMusicOffset;

    /// <summary>
    /// Name of the most recently requested music; when it is empty, neither EnableMusics nor
    /// ResumeSources restarts the music.
    /// </summary>
    private string m_strLastMusic = string.Empty;

    /// <summary>
    /// Set while the game is paused; PlaySoundInternal checks it to keep the listener silent for
    /// sounds not marked playInPause.
    /// </summary>
    private bool m_bSourcesPaused;

    private bool m_bMusicDelayed = false;



    #region INIT
    public virtual void Initialize()
    {
        // Each early return skips creating the sources and lists that the rest of the class uses.
        if (AUDIO_SOURCES <= 0)
        {
            return;
        }

        if (GenericAudioClips == null)
        {
            return;
        }

        if (SceneAudioClips == null)
        {
            return;
        }

        // A missing key defaults to 1, so both flags start enabled on a first launch.
        SoundsEnabled = PlayerPrefs.GetInt("SoundsEnabled", 1) > 0;
        MusicsEnabled = PlayerPrefs.GetInt("MusicsEnabled", 1) > 0;


        // Get all the sounds in the scene
        m_k3DSoundsList = new List<AudioSource>();
        // Only sources that exist in the scene at this call are collected, and a source without a
        // clip at this moment is ignored.
        AudioSource[] kAudioSources = FindObjectsOfType<AudioSource>();

        for (int i = 0; i < kAudioSources.Length; ++i)
        {
            if (kAudioSources[i].clip != null)
            {
                m_k3DSoundsList.Add(kAudioSources[i]);
            }
        }

        m_aAmbients = new List<AudioSource>();
        m_kDelayedSoundsList = new List<AudioSource>();
        m_kDelayedFadeTimes = new List<float>();

        m_aSources = new AudioSource[AUDIO_SOURCES];

        for (int i = 0; i < AUDIO_SOURCES; ++i)
        {
            // Pool sources are created non-looping; PlaySoundInternal sets loop for each request.
            m_aSources[i] = gameObject.AddComponent<AudioSource>();
            m_aSources[i].playOnAwake = false;
            m_aSources[i].loop = false;
        }

        // The music source is kept outside the pool, so GetValidSource never hands it out.
        m_pMusic = gameObject.AddComponent<AudioSource>();
        m_pMusic.playOnAwake = false;
        m_pMusic.loop = true;

        AudioListener.volume = 1.0f;
    }

    void Start()
    {
        // The dictionary only exists after Start; GetSoundClip guards against calls that arrive
        // before it is built.
        m_kSoundsHash = new Dictionary<string, AudioClip>(StringComparer.Ordinal);

        for (int i = 0; i < GenericAudioClips.Count; ++i)
        {
            AudioClip clip = GenericAudioClips[i];

            if (clip != null)
            {
                // Add throws ArgumentException on a duplicate generic clip name. The scene loop
                // below uses the indexer instead, so a scene clip replaces a generic clip of the
                // same name.
                m_kSoundsHash.Add(clip.name, clip);
            }
            else
            {
            }
        }

        for (int i = 0; i < SceneAudioClips.Count; ++i)
        {
            AudioClip clip = SceneAudioClips[i];

            if (clip != null)
            {
                m_kSoundsHash[clip.name] = clip;
            }
            else
            {
            }
        }

        // Targets are registered by method name, matching OnPause and OnResume below.
        TimeManager.Instance.onGamePaused.AddTarget(this.gameObject, "OnPause");
        TimeManager.Instance.onGameResumed.AddTarget(this.gameObject, "OnResume");
    }

    public void ReplaceSceneClips(AudioClip[] aNewClips)
    {
        // Removal is by name, so if a scene clip shared its name with a generic clip, that name
        // leaves the map entirely unless a new clip supplies it.
        for (int i = 0; i < SceneAudioClips.Count; ++i)
        {
            AudioClip clip = SceneAudioClips[i];

            if (clip != null)
            {
                m_kSoundsHash.Remove(clip.name);
            }
        }

        SceneAudioClips.Clear();

        for (int i = 0; i < aNewClips.Length; ++i)
        {
            // Null entries stay in the list but are never mapped.
            SceneAudioClips.Add(aNewClips[i]);

            if (aNewClips[i] != null)
            {
                m_kSoundsHash[aNewClips[i].name] = aNewClips[i];
            }
        }
    }
    #endregion

    #region Music

    public virtual void PlayMusic(string strMusicName, float fVolume)
    {
        PlayMusicInternal(strMusicName, 0, fVolume);
    }

    public virtual void PlayMusic(string strMusicName, float fVolume, float startOffset)
    {
        PlayMusicInternal(strMusicName, 0, fVolume, startOffset);
    }

    public virtual void PlayMusicDelayed(string strMusicName, float fDelay, float fVolume)
    {
        // Only records the request; Update starts the clip, while music is enabled, once TotalTime
        // has advanced by fDelay. For example, a call at TotalTime 10 with fDelay 3 plays on the
        // first frame where TotalTime is 13 or more.
        m_fNextMusicStartTime = TimeManager.Instance.MasterSource.TotalTime;
        m_fNextMusicDelay = fDelay;
        m_fDelayedMusicVol = fVolume;
        m_pNextMusicClip = GetSoundClip(strMusicName);
        m_bMusicDelayed = true;
    }

    /// <summary>
    /// Clip, offset and volume are applied even when music is disabled, so EnableMusics can later
    /// start the prepared clip.
    /// </summary>
    private void PlayMusicInternal(string strMusicName, float fDelay, float fVolume, float fStartOffset = 0)
    {
        m_strLastMusic = strMusicName;
        m_pMusic.clip = GetSoundClip(strMusicName);
        m_pMusic.time = fStartOffset;
        m_pMusic.volume = fVolume;

        if (MusicsEnabled)
        {
            if (fDelay > 0)
            {
                // Stopping first silences the current music for the length of the delay.
                m_pMusic.Stop();
                m_pMusic.PlayDelayed(fDelay);
            }
            else
            {
                // Play is only called when the source is idle.
                if (!m_pMusic.isPlaying)
                {
                    m_pMusic.Play();
                }
            }
        }
    }

    protected string GetLastMusic()
    {
        return m_strLastMusic;
    }

    public virtual void SetMusicVolume(float fVolume)
    {
        m_pMusic.volume = fVolume;
    }

    public virtual float GetMusicVolume()
    {
        return m_pMusic.volume;
    }

    public virtual void StopMusic()
    {
        // Clears every pending fade and delayed start, so Update cannot change or restart the
        // stopped music.
        if (m_pMusic != null)
        {
            m_bFadeMusic = false;
            m_bFadeInMusic = false;
            m_bMusicDelayed = false;
            m_pMusic.Stop();
            m_strLastMusic = string.Empty;
        }
    }

    public virtual void FadeOutMusic(float fFadeEndTime)
    {
        if (m_pMusic != null)
        {
            m_bFadeMusic = true;
            m_fFadeEndTime = fFadeEndTime;
            m_fFadeEndVolume = 0;

            // Update interpolates from the volume captured here. With a start volume of 0.8 and a
            // 2-second fade, the volume is 0.4 one second later; at the end the music is stopped
            // and rewound.
            m_fFadeStartTime = TimeManager.Instance.MasterSource.TotalTime;
            m_fFadeStartVolume = m_pMusic.volume;
        }
    }

    public virtual void FadeMusicToValue(float fFadeEndTime, float fFadeEndVolume)
    {
        // No fade starts when the volume already equals the target.
        if (m_pMusic != null && m_pMusic.volume != fFadeEndVolume)
        {
            m_bFadeMusic = true;
            m_fFadeEndTime = fFadeEndTime;
            m_fFadeEndVolume = fFadeEndVolume;

            m_fFadeStartTime = TimeManager.Instance.MasterSource.TotalTime;
            m_fFadeStartVolume = m_pMusic.volume;
        }
    }

    public virtual void FadeInMusic(string strMusicName, float fDuration, float fEndVolume = 1f, float fOffset = 0, float fDelay = 0)
    {
        // Music starts at volume 0 and Update raises it.
        PlayMusicInternal(strMusicName, fDelay, 0, fOffset);

        if (m_pMusic != null)
        {
            m_bFadeInMusic = true;
            // Update sets the volume to the raw elapsed fraction of fDuration and ends the fade
            // once it reaches fEndVolume. With fDuration 4 and fEndVolume 0.5, the fade ends after
            // about 2 seconds at about 0.5.
            m_fFadeEndTime = fDuration;
            m_fFadeInStartTime = TimeManager.Instance.MasterSource.TotalTime;
            m_fFadeEndVolume = fEndVolume;
            m_pMusic.volume = 0f;
        }
    }
    #endregion

    #region Sound

    public virtual void PlayAmbientSound(string strAmbientName, float fVolume)
    {
        // Matching is by clip name, so a second request for the same ambient is ignored while the
        // first is still tracked.
        if (IsPlayingAmbient(strAmbientName))
        {
            return;
        }

        // Ambient sounds loop. If sounds are disabled or the pool is busy, a null is added to the
        // list, and the loops over it skip nulls.
        AudioSource source = PlaySoundInternal(strAmbientName, fVolume, true, false, 0);
        m_aAmbients.Add(source);
    }

    private bool IsPlayingAmbient(string strAmbientName)
    {
		if (m_aAmbients == null)
			return false;

        foreach (AudioSource source in m_aAmbients)
        {
            if (source != null && source.clip != null && source.clip.name == strAmbientName)
            {
                return true;
            }
        }

        return false;
    }

    public virtual void StopAmbientSounds()
    {
		if (m_aAmbients == null)
			return;

        int iCount = m_aAmbients.Count;

        if (iCount <= 0)
        {
            return;
        }

        for (int i = 0; i < iCount; ++i)
        {
            AudioSource kSource = m_aAmbients[i];

            if (kSource == null || kSource.clip == null)
            {
                continue;
            }

            kSource.Stop();
        }

        // The list is cleared even of the entries skipped above.
        m_aAmbients.Clear();
    }

    public virtual void StopAmbientSound(string name)
    {
		if (m_aAmbients == null)
			return;

        int iCount = m_aAmbients.Count;

        if (iCount <= 0)
        {
            return;
        }


        for (int i = 0; i < iCount; ++i)
        {
            AudioSource kSource = m_aAmbients[i];

            if (kSource == null || kSource.clip == null || kSource.clip.name != name)
            {
                continue;
            }

            kSource.Stop();
            // Only the first tracked source with this clip name is stopped and removed.
            m_aAmbients.RemoveAt(i);
            return;
        }
    }

    public virtual void Play3DSound(AudioSource pSource)
    {
        // 3D sources are played directly, bypassing the pool.
        if (!SoundsEnabled)
        {
            return;
        }

        pSource.Play();
    }

    public virtual void Play3DSound(AudioSource pSource, AudioClip pClip)
    {
        if (!SoundsEnabled)
        {
            return;
        }

        pSource.clip = pClip;
        pSource.Play();
    }

    public virtual void PlaySound(string strSoundName, bool playInPause = false)
    {
        PlaySoundInternal(strSoundName, 1, false, false, 0, 0, playInPause);
    }

    public virtual void PlaySoundWithDelay(string strSoundName, float delay, bool playInPause = false)
    {
        PlaySoundInternal(strSoundName, 1, false, false, delay, 0, playInPause);
    }

    public virtual void AddSound(AudioClip clip)
    {
        // Adds the clip, or replaces an existing one, by clip name.
        m_kSoundsHash[clip.name] = clip;
    }

    public virtual void StopSound(string strSoundName)
    {
        // Stops every pool source currently holding the clip. Ambient sources come from the pool,
        // so this also stops a matching ambient without removing it from the ambient list.
        for (int i = 0; i < AUDIO_SOURCES; ++i)
        {
            if (m_aSources[i] == null || m_aSources[i].clip == null)
            {
                continue;
            }

            if (m_aSources[i].clip.name == strSoundName)
            {
                m_aSources[i].Stop();
            }
        }
    }

    public virtual void PlaySoundWithFade(string strSoundName, float fFadeTime)
    {
        // Starts at full volume; Update then lowers it by Time.deltaTime / fFadeTime each frame,
        // so fFadeTime 2 takes it from 1 to 0 in 2 seconds before stopping the source and dropping
        // both list entries.
        AudioSource pSource = PlaySoundInternal(strSoundName, 1, false, false, 0);

        if (pSource != null)
        {
            m_kDelayedSoundsList.Add(pSource);
            m_kDelayedFadeTimes.Add(fFadeTime);
        }
    }

    public virtual void PlaySoundDelayed(string strSoundName, float fDelay)
    {
        PlaySoundInternal(strSoundName, 1, false, false, fDelay);
    }

    public virtual void PlaySoundDelayed(string strSoundName, float fVolume, float fDelay)
    {
        PlaySoundInternal(strSoundName, fVolume, false, false, fDelay);
    }

    public virtual void PlaySoundDelayed(string strSoundName, float fVolume, bool bLooping, float fDelay)
    {
        PlaySoundInternal(strSoundName, fVolume, bLooping, false, fDelay);
    }

    public virtual void PlaySoundDelayed(string strSoundName, float fVolume, bool bLooping, float fDelay, float fPan)
    {
        PlaySoundInternal(strSoundName, fVolume, bLooping, false, fDelay, fPan);
    }

    public virtual void PlaySound(string strSoundName, float fVolume)
    {
        PlaySoundInternal(strSoundName, fVolume, false, false, 0);
    }

    public virtual void PlaySound(string strSoundName, float fVolume, bool bLooping)
    {
        PlaySoundInternal(strSoundName, fVolume, bLooping, false, 0);
    }

    public virtual void PlaySound(string strSoundName, float fVolume, float fPan)
    {
        PlaySoundInternal(strSoundName, fVolume, false, false, 0f, fPan);
    }

    public virtual void PlaySound(string strSoundName, float fVolume, bool bLooping, bool bPlayOnAwake)
    {
        PlaySoundInternal(strSoundName, fVolume, bLooping, bPlayOnAwake, 0);
    }

    public virtual void PlaySoundWithPitch(string strSoundName, float fVolume, float fPitch)
    {
        PlaySoundInternal(strSoundName, fVolume, false, false, 0, 0f, false, fPitch);
    }

    public virtual void PlaySoundRange(string strSoundName, int iRange)
    {
        // Integer Random.Range excludes the maximum, so "step" with iRange 3 plays one of step0,
        // step1 or step2.
        PlaySoundInternal(strSoundName + UnityEngine.Random.Range(0, iRange), 1, false, false, 0);
    }

    public virtual void PlaySoundRange(string strSoundName, int iRange, float fVolume)
    {
        PlaySoundInternal(strSoundName + UnityEngine.Random.Range(0, iRange), fVolume, false, false, 0);
    }

    public virtual void PlaySoundRange(string strSoundName, int iRange, float fVolume, bool bLooping)
    {
        PlaySoundInternal(strSoundName + UnityEngine.Random.Range(0, iRange), fVolume, bLooping, false, 0);
    }

    public virtual void PlaySoundRange(string strSoundName, int iRange, float fVolume, bool bLooping, bool bPlayOnAwake)
    {
        PlaySoundInternal(strSoundName + UnityEngine.Random.Range(0, iRange), fVolume, bLooping, bPlayOnAwake, 0);
    }

    public virtual void PlaySoundRange(string strSoundName, int iRange, float fVolume, bool bLooping, bool bPlayOnAwake, float fPan)
    {
        PlaySoundInternal(strSoundName + UnityEngine.Random.Range(0, iRange), fVolume, bLooping, bPlayOnAwake, 0, fPan);
    }

    public AudioClip GetAudioClip(string strSoundName)
    {
        // The indexer throws KeyNotFoundException for an unknown name, unlike GetSoundClip, and no
        // path is trimmed.
        return m_kSoundsHash[strSoundName];
    }
    #endregion

    #region Play sounds

    private AudioSource GetValidSource()
    {
        // Returns the first idle source, or null when every pool source is busy, in which case the
        // request is dropped. Looping sources stay busy until they are stopped.
        for (int i = 0; i < AUDIO_SOURCES; ++i)
        {
            if (!m_aSources[i].isPlaying)
            {
                return m_aSources[i];
            }
        }

        return null;
    }

    private AudioSource PlaySoundInternal(string strSoundName, float fVolume, bool bLooping, bool bPlayOnAwake, float fDelay, float fPan = 0f, bool playInPause = false, float fPitch = 1f)
    {
        if (!SoundsEnabled)
        {
            return null;
        }

        AudioSource pSource = GetValidSource();

        if (pSource == null)
        {
            return null;
        }

        pSource.volume = fVolume;
        pSource.loop = bLooping;
        pSource.clip = GetSoundClip(strSoundName);
        pSource.playOnAwake = false;
        pSource.pitch = fPitch;
        pSource.mute = false;
        pSource.panStereo = fPan;

        // playInPause makes the listener audible even during a pause; otherwise a paused game
        // keeps the listener at 0, so the sound plays silently.
        if (playInPause)
        {
            AudioListener.volume = 1;
        }
        else if (m_bSourcesPaused)
        {
            AudioListener.volume = 0;
        }

        if (fDelay <= 0f)
        {
            pSource.Play();
        }
        else
        {
            // With a delay, the source configured above is not played. After the wait, the
            // coroutine issues a fresh PlaySound, which picks a free source again with default pan
            // and pitch.
            StartCoroutine(PlaySoundTask(strSoundName, fVolume, bLooping, bPlayOnAwake, fDelay));
        }

        return pSource;
    }

    private IEnumerator PlaySoundTask(string strSoundName, float fVolume, bool bLooping, bool bPlayOnAwake, float fDelay)
    {
        yield return new WaitForSeconds(fDelay);
        // This overload passes no playInPause, so the delayed sound follows the pause state at the
        // moment it fires.
        PlaySound(strSoundName, fVolume, bLooping, bPlayOnAwake);
    }

    public void StopAllSources()
    {
        for (int i = 0; i < AUDIO_SOURCES; ++i)
        {
            m_aSources[i].Stop();
        }

        StopAmbientSounds();
        StopMusic();
    }
    #endregion

    #region Sound methods
    private void Disable3DSounds()
    {
        // Destroyed sources compare equal to null in Unity and are removed from the list as they
        // are found.
        for (int i = 0; i < m_k3DSoundsList.Count; ++i)
        {
            if (m_k3DSoundsList[i] == null)
            {
                m_k3DSoundsList.RemoveAt(i);
            }
            else
            {
                m_k3DSoundsList[i].mute = true;
            }
        }
    }

    private void Enable3DSounds()
    {
        for (int i = 0; i < m_k3DSoundsList.Count; ++i)
        {
            if (m_k3DSoundsList[i] == null)
            {
                m_k3DSoundsList.RemoveAt(i);
            }
            else
            {
                m_k3DSoundsList[i].mute = false;
            }
        }
    }

    private void DisableAmbientSounds()
    {

	    if (m_aAmbients == null)
		    return;

	    int iCount = m_aAmbients.Count;

        if (iCount <= 0)
        {
            return;
        }

        AudioSource[] aArray = m_aAmbients.ToArray();

        for (int i = 0; i < iCount; ++i)
        {
            AudioSource kSource = aArray[i];

            if (kSource == null || kSource.clip == null)
            {
                continue;
            }

            kSource.mute = true;
        }
    }

    private void EnableAmbientSounds()
    {

	    if (m_aAmbients == null)
		    return;

	    int iCount = m_aAmbients.Count;

        if (iCount <= 0)
        {
			return;
        }

        AudioSource[] aArray = m_aAmbients.ToArray();

        for (int i = 0; i < iCount; ++i)
        {
            AudioSource kSource = aArray[i];

            if (kSource == null || kSource.clip == null)
            {
                continue;
            }

            kSource.mute = false;
        }
    }

    public void DisableSounds()
    {
        SoundsEnabled = false;
        PlayerPrefs.SetInt("SoundsEnabled", 0);
        PlayerPrefs.Save();
        Disable3DSounds();
        DisableAmbientSounds();
    }

    public void EnableSounds()
    {
        SoundsEnabled = true;
        // CheckUnMuteSounds reads SoundsEnabled, so the flag must be set first.
        CheckUnMuteSounds();
        PlayerPrefs.SetInt("SoundsEnabled", 1);
        PlayerPrefs.Save();
        Enable3DSounds();
        EnableAmbientSounds();
    }

    public void DisableMusics()
    {
        MusicsEnabled = false;
        PlayerPrefs.SetInt("MusicsEnabled", 0);
        PlayerPrefs.Save();
        // StopMusic clears m_strLastMusic; restoring it afterwards lets EnableMusics restart the
        // same track.
        string strLastMusic = m_strLastMusic;
        StopMusic();
        m_strLastMusic = strLastMusic;
    }

    public void EnableMusics()
    {
        MusicsEnabled = true;
        PlayerPrefs.SetInt("MusicsEnabled", 1);
        PlayerPrefs.Save();
        m_pMusic.mute = false;

        if (m_strLastMusic != string.Empty)
        {
            // Plays whatever clip the music source still holds, since DisableMusics only stopped
            // it.
            m_pMusic.Play();
        }
    }

    public bool ExistClip(string strClip)
    {
        return GetSoundClip(strClip) != null;
    }

    private void PauseSources()
    {
        // These guards make repeated pause events harmless and skip pausing before Initialize has
        // created the pool.
        if (m_bSourcesPaused)
        {
            return;
        }

        if (m_aSources == null)
        {
            return;
        }


        m_bSourcesPaused = true;

        for (int i = 0; i < AUDIO_SOURCES; ++i)
        {
            if (m_aSources[i] != null)
            {
                m_aSources[i].mute = true;
            }
        }

        m_pMusic.mute = true;

        // ResumeSources writes this time back before calling Play, so the music continues from
        // where it was paused.
        m_fLastMusicOffset = m_pMusic.time;

        // Muting the listener silences all audio, including the 3D and ambient sources not muted
        // above.
        AudioListener.volume = 0f;
    }

    private AudioClip GetSoundClip(string strClip)
    {
        if (string.IsNullOrEmpty(strClip))
        {
            return null;
        }

	    if (m_kSoundsHash == null)
		    return null;

        AudioClip clip = null;

        // Only the part after the last slash is used, so "Music/interface" looks up "interface".
        int lastIndex = strClip.LastIndexOf('/');

        if (lastIndex > -1)
        {
            string trimmedString = strClip.Substring(lastIndex + 1);
            m_kSoundsHash.TryGetValue(trimmedString, out clip);
        }
        else
        {
            m_kSoundsHash.TryGetValue(strClip, out clip);
        }


        if (clip == null)
        {
            return null;
        }

        return clip;
    }

    private void CheckUnMuteSounds()
    {
        if (SoundsEnabled)
        {
            for (int i = 0; i < AUDIO_SOURCES; ++i)
            {
                if (m_aSources[i] != null)
                {
                    m_aSources[i].mute = false;
                }
            }
        }
    }

    private void ResumeSources()
    {
        if (!m_bSourcesPaused)
        {
            return;
        }

        if (m_aSources == null)
        {
            return;
        }

        // The pause flag is cleared first, so new play calls no longer silence the listener.
        m_bSourcesPaused = false;

        CheckUnMuteSounds();

        if (MusicsEnabled)
        {
            m_pMusic.mute = false;

            if (m_strLastMusic != string.Empty)
            {
                // Restores the position saved by PauseSources before restarting the music.
                m_pMusic.time = m_fLastMusicOffset;
                m_pMusic.Play();
            }
        }

        AudioListener.volume = 1f;

        // World ambient sources are unmuted directly here; each one also recomputes its own mute
        // in its Update.
        WorldAmbientSound[] aSounds = FindObjectsOfType<WorldAmbientSound>();

        if (SoundsEnabled)
        {
            foreach (WorldAmbientSound kSound in aSounds)
            {
                kSound.gameObject.GetComponent<AudioSource>().mute = false;
            }
        }
    }

    #endregion

    /// <summary>
    /// Hook for subclasses, called at the end of every Update.
    /// </summary>
    public virtual void UpdateManager()
    {
    }
    #region GameCycle
    // Update is called once per frame
    protected void Update()
    {
        if (MusicsEnabled)
        {
            if (m_bFadeMusic && m_pMusic != null)
            {

                // Fraction of the fade completed, clamped to 0..1; the volume is interpolated
                // linearly from the start volume to the end volume.
                float percent = Mathf.Clamp01((TimeManager.Instance.MasterSource.TotalTime - m_fFadeStartTime) / m_fFadeEndTime);
                m_pMusic.volume = percent * (m_fFadeEndVolume - m_fFadeStartVolume) + m_fFadeStartVolume;

                if (percent >= 1.0f)
                {
                    m_bFadeMusic = false;

                    // A fade to zero stops and rewinds the music and clears the last name, so
                    // neither resume nor EnableMusics restarts it.
                    if (m_fFadeEndVolume <= 0f)
                    {
                        m_pMusic.time = 0;
                        m_pMusic.Stop();
                        m_strLastMusic = string.Empty;
                    }
                }
            }

            if (m_bFadeInMusic && m_pMusic != null)
            {

                float percent = Mathf.Clamp01((TimeManager.Instance.MasterSource.TotalTime - m_fFadeInStartTime) / m_fFadeEndTime);
                // The raw fraction is used as the volume, so the fade-in ends on the first frame
                // where the fraction reaches m_fFadeEndVolume.
                m_pMusic.volume = percent;

                if (m_pMusic.volume >= m_fFadeEndVolume)
                {
                    m_bFadeInMusic = false;
                }
            }

            // Delayed music starts on the first frame after the wait has elapsed. It bypasses
            // PlayMusicInternal, so m_strLastMusic is left unchanged.
            if (m_bMusicDelayed && TimeManager.Instance.MasterSource.TotalTime - m_fNextMusicStartTime >= m_fNextMusicDelay)
            {
                m_bMusicDelayed = false;
                m_pMusic.clip = m_pNextMusicClip;
                m_pMusic.volume = m_fDelayedMusicVol;
                m_pMusic.Play();
            }
        }
        else if (m_bFadeMusic)
        {
            // With music disabled, a pending fade is finished at once by stopping the music.
            m_pMusic.time = 0f;
            m_pMusic.Stop();
            m_bFadeMusic = false;
            m_strLastMusic = string.Empty;
        }

        if (SoundsEnabled && m_kDelayedSoundsList != null)
        {
            int iCount = m_kDelayedSoundsList.Count;

            if (iCount > 0)
            {
                for (int i = 0; i < iCount; ++i)
                {
                    AudioSource kSource = m_kDelayedSoundsList[i];

                    // For example, a fade time of 0.5 at a deltaTime of 0.02 takes 0.04 off the
                    // volume each frame.
                    kSource.volume -= Time.deltaTime / m_kDelayedFadeTimes[i];

                    if (kSource.volume <= 0f)
                    {
                        kSource.Stop();
                        m_kDelayedSoundsList.RemoveAt(i);
                        m_kDelayedFadeTimes.RemoveAt(i);
                        --iCount;
                    }
                }
            }
        }

        UpdateManager();
    }

    protected void OnPause()
    {
        PauseSources();
    }

    protected void OnResume()
    {
        ResumeSources();
    }
    #endregion

    /// <summary>
    /// Current playback position, in seconds, of the music source.
    /// </summary>
    public float CurrentMusicOffset()
    {
        return m_pMusic.time;
    }
}
