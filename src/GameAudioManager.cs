/*
 * Game-specific layer over AudioManager that initializes the audio sources in Awake and exposes
 * itself through a static Instance. It picks menu and in-game music and runs one coroutine at a
 * time that eases the music volume toward a target. It also plays crowd reactions, such as exult
 * and goal-post sounds, with cooldowns measured from the last play and randomly chosen clip
 * variants.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using Soccer.Targets;
using Soccer;

public class GameAudioManager : AudioManager
{
    #region Constants

    #endregion

    #region Public Properties

    /// <summary>
    /// Assigned in Awake; SceneAudioClips and WorldAmbientSound read it, so they rely on this Awake
    /// having run first.
    /// </summary>
    public static GameAudioManager Instance = null;
    #endregion

    #region Private Members

    private float lastExultTime = -1f;
    private float lastGoalPostExultTime = -1f;
    /// <summary>
    /// Makes the first menu music start from the beginning; later calls use a random offset.
    /// </summary>
    private bool firstTimeForMusic = true;

    /// <summary>
    /// Last exult variant played, used to reroll once and avoid an immediate repeat.
    /// </summary>
    private int prevExultRnd = -1;

    /// <summary>
    /// The running volume-fade coroutine, kept so that a new fade can stop it.
    /// </summary>
    private Coroutine volumeFadeRoutine = null;

    #endregion

    #region Unity calls

    void Awake()
    {
        // Initialize runs here so the sources exist before AudioManager.Start builds the clip map.
        base.Initialize();
        Instance = this;
        firstTimeForMusic = true;
    }
    #endregion

    public void PlayOffgameMusic()
    {
        // Returns when the menu music is already the current track, so it is not restarted.
        if (GetLastMusic() == "interface")
        {
            return;
        }

        float offset = UnityEngine.Random.Range(0f, 35f);

		if (firstTimeForMusic) {
			offset = 0f;
		}

        firstTimeForMusic = false;
        // Fades to 0.4 over a nominal 4.5 seconds; because the fade-in uses the elapsed fraction
        // as the volume, it reaches 0.4 after about 1.8 seconds.
        FadeInMusic("interface", 4.5f, 0.4f, offset, 0);
    }

    public void LowerMusicVolume()
    {
        if (GetLastMusic() != "dunk_music")
        {
            return;
        }

        StartVolumeFade(LowerVolumeTask(0.25f));
    }

    private void StartVolumeFade(IEnumerator task)
    {
        // Only one fade runs at a time; stopping the previous coroutine keeps two fades from
        // fighting over the volume.
        if (volumeFadeRoutine != null)
        {
            StopCoroutine(volumeFadeRoutine);
        }

        volumeFadeRoutine = StartCoroutine(task);
    }

    private IEnumerator LowerVolumeTask(float fVolumeToReach = 0.25f)
    {
        float fCurrent = GetMusicVolume();

        while (fCurrent != fVolumeToReach)
        {
            // Each frame moves a fraction deltaTime*3 of the remaining gap. For example, from 1
            // toward 0.25 with deltaTime 0.02, the next volume is 1 - 0.75*0.06 = 0.955.
            float fNext = Mathf.Lerp(fCurrent, fVolumeToReach, Time.deltaTime * 3);
            // When float precision stops Lerp from changing the value, it snaps to the target so
            // the loop can end; with a zero deltaTime it does not snap and keeps waiting.
            fCurrent = (fNext == fCurrent && Time.deltaTime > 0f) ? fVolumeToReach : fNext;
            SetMusicVolume(fCurrent);
            yield return new WaitForEndOfFrame();
        }
    }

    public void RestoreMusicVolume()
    {
        if (GetLastMusic() != "dunk_music")
        {
            return;
        }

        StartVolumeFade(RestoreMusicVolumeTask(1f));
    }

    private IEnumerator RestoreMusicVolumeTask(float volumeToReach)
    {
        float fVolumeToReach = volumeToReach;
        float fCurrent = GetMusicVolume();

        while (fCurrent != fVolumeToReach)
        {
            float fNext = Mathf.Lerp(fCurrent, fVolumeToReach, Time.deltaTime * 2.9f);
            fCurrent = (fNext == fCurrent && Time.deltaTime > 0f) ? fVolumeToReach : fNext;
            SetMusicVolume(fCurrent);
            yield return new WaitForEndOfFrame();
        }
    }

    public void PlayIngameMusic()
    {

        // Only fades out the current music; practice gameplay uses a shorter fade.
        float fadeOutMusic = 2.75f;
        if (GameManager.Instance.IsInPracticeGameplay)
        {
            fadeOutMusic = 1.5f;
        }

        FadeOutMusic(fadeOutMusic);
    }

    public void PlayGoalPostExultSoundSR(Vector3 ballPos, bool forced = false)
    {
        if (GameManager.Instance.IsInPracticeGameplay)
        {
            return;
        }


        // Unforced calls within 5 seconds of the last goal-post reaction are ignored.
        if (TimeManager.time - lastGoalPostExultTime < 5.0f && forced == false)
        {
            return;
        }

        bool targetWasHit = false;

        if (forced)
        {
            targetWasHit = true;
        }
        else
        {
            // Checks up to 8 active targets; a hit counts when the ball is within 1.1 units of one
            // of them.
            TargetBase[] hitTargets = new TargetBase[8];
            int hits = Manager<TargetsManager>.Get().GetActiveTargets(hitTargets);

            for (int i = 0; i < hits; ++i)
            {
                if ((hitTargets[i].transform.position - ballPos).magnitude < 1.1f)
                {
                    targetWasHit = true;
                    break;
                }
            }
        }

        if (targetWasHit)
        {
            lastGoalPostExultTime = Time.time;

            float vol = 0.7f;
            if (forced)
            {
                vol = 0.8f;
            }

            // Forced reactions play louder.
            Instance.PlaySound("oooh", vol);
        }
    }

    public void PlayGoalPostExultSoundFK()
    {
        Instance.PlaySound("oooh", 0.8f);
        lastGoalPostExultTime = Time.time;
    }

    public void PlayGoalPostUuuhSoundFK()
    {
        Instance.PlaySound("uuuh", 0.8f);
        lastGoalPostExultTime = Time.time;
    }

    public void PlayExultSoundBad()
    {
        if (TimeManager.time - lastExultTime < 5.0f)
        {
            return;
        }

        // Picks variant 0, 1 or 2; a repeat of the previous variant is rerolled once, so a repeat
        // is still possible.
        int rnd = UnityEngine.Random.Range(0, 3);
        if (rnd == prevExultRnd)
        {
            rnd = UnityEngine.Random.Range(0, 3);
        }

        float vol = 0.55f;

        Instance.PlaySound("courtyard_exult" + rnd, vol);

        prevExultRnd = rnd;
    }

    public void PlayExultSound(bool forced = false)
    {
        if (GameManager.Instance.IsInPracticeGameplay)
        {
            return;
        }

        // forced if exult on previousLP
        bool volForced = false;
        // An exult within 0.25 seconds of a goal-post reaction bypasses the cooldown and plays at
        // the highest volume.
        if (Time.time - lastGoalPostExultTime < 0.25f)
        {
            forced = true;
            volForced = true;
        }

        if (!forced && TimeManager.time - lastExultTime < 4.0f)
        {
            return;
        }

        int rnd = UnityEngine.Random.Range(0, 3);

        if (rnd == prevExultRnd)
        {
            rnd = UnityEngine.Random.Range(0, 3);
        }

        // Volume is 0.55 by default, 0.7 when forced, and 0.88 right after a goal-post reaction or
        // in penalty kicks.
        float vol = 0.55f;
        if (forced)
        {
            vol = 0.7f;
        }

        if (volForced || Manager<GameplayManager>.Get().GetStateData().gameType == GameplayManager.GameType.PenaltyKicks)
        {
            vol = 0.88f;
        }

        Instance.PlaySound("courtyard_exult" + rnd, vol);

        prevExultRnd = rnd;
        lastExultTime = TimeManager.time;
    }

    public void FadeMusicVolume(float volumeTo)
    {
        StartVolumeFade(LowerVolumeTask(volumeTo));
    }

    public void RestoreMusicVolumeFade(float volume)
    {
        StartVolumeFade(RestoreMusicVolumeTask(volume));
    }

}
