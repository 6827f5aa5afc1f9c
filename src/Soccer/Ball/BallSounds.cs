/*
 * Plays the ball's sound effects through a pool of five AudioSources that Awake adds to this
 * GameObject. Every play path takes a non-playing source from FreeSource, sets its clip, volume
 * and spatial blend, and passes it to GameAudioManager.Instance.Play3DSound; when all five are
 * busy the sound is skipped. Spatial blend is 0.1 for the player's ball and 0.75 for the
 * opponent's, but it is forced to the player value in penalty kicks and the goalkeeper mini-game.
 * OnShot resets per-shot state that OnHit reads when choosing a clip for each collider type, and
 * Update plays a delayed crowd reaction that OnHit schedules.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Soccer.Ball
{
    [Serializable]
    public class BallSounds : MonoBehaviour
    {
        #region Public

        public AudioClip pole;
        public AudioClip kick;
        public AudioClip[] net;
        public AudioClip[] hitTarget;

        public AudioClip[] thunder;
        public AudioClip gold;

        public AudioClip targetBorder;
        public AudioClip targetNoBroke;
        public AudioClip targetNoBrokeCenter;
        public AudioClip targetCenter;

        public AudioClip ground;

        public AudioClip block;

        public AudioClip fireRing;

        public AudioClip wall;
        public AudioClip wallExtraSound;

        #endregion

        /// <summary>
        /// Fixed pool created in Awake; its length caps how many ball sounds can overlap.
        /// </summary>
        protected AudioSource[] ballSources;
        protected BallPhysics physics;
        /// <summary>
        /// Source that was given the looping thunder clip, kept so StopThunderLoop can stop it
        /// later.
        /// </summary>
        protected AudioSource thunderLoop;
        /// <summary>
        /// Set by target hits and cleared by OnShot; it changes which crowd sound follows net and
        /// pole hits.
        /// </summary>
        protected bool hasHitATarget;
        /// <summary>
        /// Index of the last net clip played; -1 means none yet, so every clip can be chosen.
        /// </summary>
        protected int lastNetSoundId = -1;

        protected float playerSpatialBlend = 0.1f;
        protected float opponentSpatialBlend = 0.75f;

        #region Ball
        private void Awake()
        {
            // Awake needs BallPhysics on the same GameObject, because each new source's blend is
            // read from physics.isPlayerBall.
            physics = gameObject.GetComponent<BallPhysics>();

            ballSources = new AudioSource[5];
            for(int i = 0; i < ballSources.Length; i++)
            {
                ballSources[i] = gameObject.AddComponent<AudioSource>();
                ballSources[i].loop = false;
                ballSources[i].playOnAwake = false;
                ballSources[i].volume = 1.0f;
                ballSources[i].spatialBlend = (physics.isPlayerBall) ? playerSpatialBlend : opponentSpatialBlend;
            }
        }

        /// <summary>
        /// Returns the first source that is not playing, after resetting loop, volume and blend so
        /// values left by an earlier sound, such as the thunder loop's blend of 1 or the wall's 0.5
        /// volume, do not carry over. Returns null when every source is busy, and every caller
        /// checks for that.
        /// </summary>
        private AudioSource FreeSource()
        {
            for (int i = 0; i < ballSources.Length; i++)
            {
                if (!ballSources[i].isPlaying)
                {
                    ballSources[i].loop = false;
                    ballSources[i].playOnAwake = false;
                    ballSources[i].volume = 1.0f;
                    ballSources[i].spatialBlend = (physics.isPlayerBall) ? playerSpatialBlend : opponentSpatialBlend;
                    return ballSources[i];
                }
            }

            return null;
        }

        /// <summary>
        /// True if any pooled source is currently playing this clip; the ground case uses it so
        /// landing sounds do not stack.
        /// </summary>
        private bool SourceIsPlayingSound(AudioClip clip)
        {
            for (int i = 0; i < ballSources.Length; i++)
            {
                if (ballSources[i].isPlaying && ballSources[i].clip == clip)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Uses thunder[0] at 0.7 volume without looping; the thunder array needs at least three
        /// clips for indices 0 to 2.
        /// </summary>
        public void PlayThunderStart()
        {
            PlayThunder(0, false, 0.7f);
        }

        public void PlayGoldStart()
        {
            var audioSource =  FreeSource();
            if(audioSource!=null){
                audioSource.spatialBlend = (physics.isPlayerBall) ? playerSpatialBlend : opponentSpatialBlend;
                audioSource.volume = 1.0f;
                audioSource.clip = gold;
                audioSource.loop = false;

                GameAudioManager.Instance.Play3DSound(audioSource);
            }
        }

        public void PlayThunderLoop()
        {
            PlayThunder(1, true, 0.7f);
        }

        /// <summary>
        /// Puts distance and blend back to general values before stopping, because FreeSource
        /// resets blend but not minDistance or maxDistance, which PlayThunder changes for the loop.
        /// </summary>
        public void StopThunderLoop()
        {
            if (thunderLoop != null)
            {
                thunderLoop.loop = false;
                thunderLoop.minDistance = 1.0f;
                thunderLoop.maxDistance = 500.0f;
                thunderLoop.spatialBlend = (physics.isPlayerBall) ? playerSpatialBlend : opponentSpatialBlend;
                thunderLoop.Stop();
            }
        }

        public void PlayThunderImpact()
        {
            PlayThunder(2);
        }

        /// <summary>
        /// With loop set, the source is stored as thunderLoop and given a 4 to 300 distance range
        /// and a fully 3D blend of 1.0, replacing the player or opponent blend set just before.
        /// </summary>
        public void PlayThunder(int i, bool loop=false, float volume = 1f)
        {
            var audioSource = FreeSource();
            if(audioSource!=null){
                audioSource.spatialBlend = (physics.isPlayerBall) ? playerSpatialBlend : opponentSpatialBlend;
                if (loop)
                {
                    thunderLoop = audioSource;

                    thunderLoop.minDistance = 4.0f;
                    thunderLoop.maxDistance = 300.0f;

                    thunderLoop.spatialBlend = 1.0f;
                }

                audioSource.volume = volume;
                audioSource.clip = thunder[i];
                audioSource.loop = loop;

                GameAudioManager.Instance.Play3DSound(audioSource);
            }
        }

        public void PlayFireRing()
        {
            var audioSource = FreeSource();
            if(audioSource!=null){
                audioSource.spatialBlend = (physics.isPlayerBall) ? playerSpatialBlend : opponentSpatialBlend;
                audioSource.volume = 1.0f;
                audioSource.clip = fireRing;
                audioSource.loop = false;

                GameAudioManager.Instance.Play3DSound(audioSource);
            }
        }

        public void PlayWallHitExtra()
        {
            var audioSource = FreeSource();
            if(audioSource!=null){
                audioSource.spatialBlend = (physics.isPlayerBall) ? playerSpatialBlend : opponentSpatialBlend;
                audioSource.volume = 0.9f;
                audioSource.clip = wallExtraSound;
                audioSource.loop = false;

                GameAudioManager.Instance.Play3DSound(audioSource);
            }
        }

        /// <summary>
        /// Coroutine that waits for the delay, then resets the per-shot state before the
        /// free-source check, so the state is cleared for each shot even if the kick sound cannot
        /// play.
        /// </summary>
        public IEnumerator OnShot(float delay)
        {
            yield return new WaitForSeconds(delay);

            AudioSource audioSource = FreeSource();
            nextUuhCheckTime = -1;
            hasHitATarget = false;

            if (audioSource != null)
            {
                audioSource.clip = kick;
                audioSource.spatialBlend = (physics.isPlayerBall) ? playerSpatialBlend : opponentSpatialBlend;
                // Penalty kicks and the goalkeeper mini-game use the player blend for both balls;
                // in every other mode the blend chosen on the line above is kept.
                audioSource.spatialBlend = Manager<GameplayManager>.Get().GetStateData().gameType == GameplayManager.GameType.PenaltyKicks ||
                                           (Manager<GameplayManager>.Get().GetStateData().gameType == GameplayManager.GameType.MiniGame &&
                                           Manager<GameplayManager>.Get().GetStateData().miniGameType == GameplayManager.MiniGameType.Goalkeeper)
                            ? playerSpatialBlend
                            : audioSource.spatialBlend;

                // The striker's Animator speed is set back to 1 only on this path, that is, only
                // when a source was free.
                if (physics.isPlayerBall)
                    Manager<GameplayManager>.Get().GetStateData().playerShots.striker.GetComponent<Animator>().speed = 1f;
                else
                    Manager<GameplayManager>.Get().GetStateData().otherPlayerShots.striker.GetComponent<Animator>().speed = 1f;
                GameAudioManager.Instance.Play3DSound(audioSource);
            }
        }

        /// <summary>
        /// Time at which to check for a missed penalty; any value of zero or less means no check is
        /// pending.
        /// </summary>
        private float nextUuhCheckTime = -1;
        private void Update()
        {
            // Clears the pending time first so the check runs once. For example, a pole hit at
            // time 12.0 schedules 12.1, and the "uuh" plays on the first frame after that unless
            // the ball has scored.
            if (nextUuhCheckTime > 0 && TimeManager.time > nextUuhCheckTime)
            {
                nextUuhCheckTime = -1;
                if (!physics.isGoal)
                    GameAudioManager.Instance.PlayGoalPostUuuhSoundFK();
            }
        }

        /// <summary>
        /// Chooses a clip from the collider type of the hit; most cases set clip and fall through
        /// to the shared play at the end, while the wall case and the thunder-target case play
        /// their own sounds and return.
        /// </summary>
        private void OnHit(BallPhysics.Hit lastHit)
        {
            AudioClip clip = null;
            AudioSource audioSource = FreeSource();

            if (audioSource != null)
            {
                audioSource.volume = 1.0f;
                audioSource.spatialBlend = (physics.isPlayerBall) ? playerSpatialBlend : opponentSpatialBlend;
                audioSource.spatialBlend = Manager<GameplayManager>.Get().GetStateData().gameType == GameplayManager.GameType.PenaltyKicks ||
                                           (Manager<GameplayManager>.Get().GetStateData().gameType == GameplayManager.GameType.MiniGame &&
                                           Manager<GameplayManager>.Get().GetStateData().miniGameType == GameplayManager.MiniGameType.Goalkeeper)
                            ? playerSpatialBlend
                            : audioSource.spatialBlend;

                // Projects the relative velocity onto the contact normal; the ground case treats
                // values below -1.5 as a hard landing.
                float dot = Vector3.Dot(lastHit.relativeVelocity, lastHit.normal);

                GameplayManager.GameType gameType = Manager<GameplayManager>.Get().GetStateData().gameType;

                GameplayManager.StateData stateData = Manager<GameplayManager>.Get().GetStateData();
                // The bonus flags become 10 or 0 and are only ever compared against zero.
                var thunderBonus = GetComponent<BallBonus>().thunderBonus ? 10f : 0f;
                var goldBonus = GetComponent<BallBonus>().goldBonus ? 10f : 0f;

                switch (lastHit.colliderType)
                {
                    case BallPhysics.ColliderType.Net:
                        // Only the first net contact of a shot makes a sound.
                        if (physics.firstNetHit)
                        {
                            // All indices are candidates when there is no previous clip or only
                            // one clip; otherwise the last one is left out. With three clips and
                            // lastNetSoundId 1 the candidates are {0, 2}. With one clip the loop
                            // skips index 0, but the array's default entry is still 0, so that
                            // clip plays.
                            var possibleIndexes = new int[lastNetSoundId < 0 || net.Length == 1 ? net.Length : net.Length - 1];
                            for(int i = 0, n = 0; i < net.Length; i++) 
                            {
                                if(i != lastNetSoundId)
                                    possibleIndexes[n++] = i;
                            }

                            var soundIndex = possibleIndexes[UnityEngine.Random.Range(0, possibleIndexes.Length)];
                            lastNetSoundId = soundIndex;
                            clip = net[soundIndex];

                            if (physics.isPlayerBall && (thunderBonus > 0 || goldBonus > 0) && !hasHitATarget)
                            {
                                GameAudioManager.Instance.PlayGoalPostExultSoundSR(gameObject.transform.position, true);
                            }
                        }
                        break;

                    // The wall clip plays at half volume on this source, then PlayWallHitExtra
                    // takes a second free source; the return skips the shared play below.
                    case BallPhysics.ColliderType.Wall:
                        clip = wall;

                        if (physics.isPlayerBall && (thunderBonus>0 || goldBonus>0))
                        {
                            GameAudioManager.Instance.PlayGoalPostExultSoundSR(gameObject.transform.position, true);
                        }

                        audioSource.clip = clip;
                        audioSource.volume = 0.5f;
                        GameAudioManager.Instance.Play3DSound(audioSource);

                        if (gameType == GameplayManager.GameType.PenaltyKicks && physics.isPlayerBall)
                            GameAudioManager.Instance.PlayGoalPostExultSoundFK();

                        PlayWallHitExtra();
                        return;

                    case BallPhysics.ColliderType.Pole:
                        // Pole contacts slower than 1 unit per second make no sound at all.
                        if (GetComponent<BallPhysics>().GetVelocity().magnitude < 1f)
                            return;
                        clip = pole;
                        
                        gameType = Manager<GameplayManager>.Get().GetStateData().gameType;
                        if (physics.isPlayerBall && gameType == GameplayManager.GameType.Freekick2)
                        {
                            // Percent chance of a crowd reaction; a shot strength of 1 with zero
                            // lateral input gives 45 + 15 = 60, so the crowd reacts on about 60%
                            // of pole hits, and always when a bonus is active.
                            float power = 45f + stateData.playerShots.lastShot.strength * 15f + stateData.playerInputs.lastTouch.lateralInput * .1f;
                            if (UnityEngine.Random.Range(0f, 100f) < power || thunderBonus>0 || goldBonus>0)
                            {
                                if (hasHitATarget)
                                    GameAudioManager.Instance.PlayGoalPostUuuhSoundFK();
                                else
                                    GameAudioManager.Instance.PlayGoalPostExultSoundSR(gameObject.transform.position, thunderBonus > 0 || goldBonus > 0);
                            }
                        }

                        // In penalty kicks an opponent's pole hit schedules the delayed check 0.1
                        // seconds later, which Update uses to play the "uuh" only if no goal
                        // followed.
                        if (gameType == GameplayManager.GameType.PenaltyKicks)
                        {
                            if (physics.isPlayerBall)
                                GameAudioManager.Instance.PlayGoalPostExultSoundFK();
                            else
                                nextUuhCheckTime = TimeManager.time + 0.1f;
                        }
                        break;

                    // Saves make the block sound only in penalty kicks and the goalkeeper
                    // mini-game; in other modes clip stays null and nothing plays.
                    case BallPhysics.ColliderType.Goalkeeper:
                        gameType = Manager<GameplayManager>.Get().GetStateData().gameType;
                        if (gameType == GameplayManager.GameType.PenaltyKicks ||
                            (gameType == GameplayManager.GameType.MiniGame && 
                            Manager<GameplayManager>.Get().GetStateData().miniGameType == GameplayManager.MiniGameType.Goalkeeper))
                            clip = block;
                        break;

                    case BallPhysics.ColliderType.Target:
                        // The player's ball picks a clip from the target type and the part that
                        // was hit; other balls pick a random hitTarget clip, or none if that array
                        // is empty.
                        if (physics.isPlayerBall)
                        {
                            if (lastHit.targetType == global::Soccer.Targets.TargetType.AnimatedBullseye)
                                clip = (lastHit.targetPart == Targets.TargetPart.Inner) ? targetNoBrokeCenter : targetNoBroke;
                            else
                                clip = (lastHit.targetPart == Targets.TargetPart.Inner) ? targetBorder : targetCenter;
                        }
                        else if (hitTarget.Length > 0)
                            clip = hitTarget[UnityEngine.Random.Range(0, hitTarget.Length)];

                        // With the thunder bonus, the target clip plays at 0.7 volume, the thunder
                        // impact plays on another source, and the method returns early.
                        if(GetComponent<BallBonus>().thunderBonus)
                        {
                            audioSource.volume = .7f;
                            if (clip != null)
                            {
                                audioSource.clip = clip;
                                GameAudioManager.Instance.Play3DSound(audioSource);
                            }
                            PlayThunderImpact();
                            hasHitATarget = true;
                            return;
                        }

                        hasHitATarget = true;
                        break;

                    case BallPhysics.ColliderType.Ground:
                        // A ground sound needs a hard hit into the surface, a downward speed below
                        // -2.1, and no ground clip already playing.
                        if (dot < -1.5f && !SourceIsPlayingSound(ground) && lastHit != null && lastHit.relativeVelocity.y < -2.1f)
                        {
                            audioSource.volume = .7f;
                            clip = ground;
                        }

                        break;
                }

                // Shared play step for every case that set a clip and did not return earlier.
                if (clip != null)
                {
                    audioSource.clip = clip;
                    GameAudioManager.Instance.Play3DSound(audioSource);
                }
            }
        }
        #endregion
    }
}
