/*
 * Decides when the stadium crowd cheers, from game events and from which side the public favours,
 * and drives every subscribed CrowdUVTileAnimationController. Event handlers filter on
 * publicFavour and throttle using lastExultation before calling Exult. With
 * autoControlEndOfExultation on, Exult queues one staggered sit-down time per controller and a
 * coroutine pops those times as they pass, sitting controllers down one at a time. With it off,
 * controllers play an animation that returns on its own. coroutineActive records whether that
 * coroutine runs and is kept in step across enable, disable and focus changes.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Soccer
{
    public class CrowdManager : Manager<CrowdManager>
    {
        [Serializable]
        public class TextureSet
        {
            public string setName;
            public List<Texture> textures;
        }

        [Serializable]
        public class CrowdTexture
        {
            [SerializeField]
            public List<TextureSet> textureArrayList;
            public string materialTextName = "Texture";
        }

        public enum PublicFavour
        {
            Player,
            Opponent
        }

        public bool crowdEnabled = true;
        public PublicFavour publicFavour;

        public bool autoControlEndOfExultation = true;
        public float exultationBaseDuration = 3.0f;
        public bool endOfExultationIntervalRandomized = true;
        public float endOfExultationIntervalRange = 0.05f;

        /// <summary>
        /// Seconds that must pass since the last cheer before a target hit or an opponent goal can
        /// trigger another.
        /// </summary>
        public float minTimeBetweenExultations;
        /// <summary>
        /// A non-perfect target hit cheers only once this many seconds have passed since the last
        /// cheer; perfect hits need only minTimeBetweenExultations.
        /// </summary>
        public float blueTargetExultationTime;

        List<CrowdUVTileAnimationController> allCrowdUVTileAnimationControllers;

        float lastExultation;

        Coroutine endOfExultationCoroutine;
        bool coroutineActive;
        /// <summary>
        /// Sit-down timestamps in ascending order, one per controller per Exult.
        /// </summary>
        Queue<float> endOfExultationTime;

        void Awake()
        {
            base.Awake();
            allCrowdUVTileAnimationControllers = new List<CrowdUVTileAnimationController>();
            endOfExultationTime = new Queue<float>();
        }

        void OnEnable()
        {
            // Starts the coroutine only when none is flagged running and auto control is on. If it
            // is flagged running but auto control was switched off, the flag is cleared so a later
            // Exult or enable can start a fresh one.
            if (!coroutineActive)
            {
                if (autoControlEndOfExultation)
                {
                    endOfExultationCoroutine = StartCoroutine(EndOfExultationCoroutine());
                    coroutineActive = true;
                }
            }
            else
            {
                if (!autoControlEndOfExultation)
                    coroutineActive = false;
            }
        }

        /// <summary>
        /// Losing focus stops the coroutine through OnDisable; regaining it restarts only if the
        /// object is active in the hierarchy.
        /// </summary>
        void OnApplicationFocus(bool gotFocus)
        {
            if (gotFocus && gameObject.activeInHierarchy)
                OnEnable();
            else if (!gotFocus)
                OnDisable();
        }

        void OnDisable()
        {
            if (coroutineActive)
            {
                if (endOfExultationCoroutine != null)
                {
                    StopCoroutine(endOfExultationCoroutine);
                    endOfExultationCoroutine = null;
                    coroutineActive = false;
                }
            }
        }

        public bool Subscribe(CrowdUVTileAnimationController item)
        {

            // Duplicates are rejected with false; Unsubscribe likewise returns false for an item
            // that was never added.
            if (allCrowdUVTileAnimationControllers.Contains(item))
            {
                return false;
            }
            allCrowdUVTileAnimationControllers.Add(item);
            return true;
        }

        public bool Unsubscribe(CrowdUVTileAnimationController item)
        {
            if (allCrowdUVTileAnimationControllers.Contains(item))
            {
                allCrowdUVTileAnimationControllers.Remove(item);
                return true;
            }

            return false;
        }

        public void OnGameStarted()
        {
            Exult();
        }

        public void OnGameEnded(bool win)
        {
            // && binds tighter than ||, so the crowd cheers when its favoured side won: Player
            // with win true, or Opponent with win false. ResetValues runs either way.
            if (publicFavour == PublicFavour.Player && win || publicFavour == PublicFavour.Opponent && !win)
            {
                Exult();
            }

            ResetValues();
        }

        public void OnPlayerHitTarget(bool perfectShot)
        {
            if (publicFavour != PublicFavour.Player)
                return;

            // Example with minTimeBetweenExultations 2 and blueTargetExultationTime 5: a hit 1 s
            // after the last cheer does nothing, at 3 s only a perfect shot cheers, and at 6 s any
            // hit does.
            var elapsedTimeSinceLastExultation = Time.time - lastExultation;
            if (elapsedTimeSinceLastExultation >= minTimeBetweenExultations)
            {
                if (perfectShot || elapsedTimeSinceLastExultation >= blueTargetExultationTime)
                {
                    Exult();
                }
            }
        }

        public void OnOpponentHitTarget(bool perfectShot)
        {
            if (publicFavour != PublicFavour.Opponent)
                return;

            var elapsedTimeSinceLastExultation = Time.time - lastExultation;
            if (elapsedTimeSinceLastExultation >= minTimeBetweenExultations)
            {
                if (perfectShot || elapsedTimeSinceLastExultation >= blueTargetExultationTime)
                {
                    Exult();
                }
            }
        }

        /// <summary>
        /// A favoured player's goal cheers with no minimum-interval check, unlike an opponent goal.
        /// </summary>
        public void OnPlayerScored()
        {
            if (publicFavour != PublicFavour.Player)
                return;

            Exult();
        }

        public void OnOpponentScored()
        {
            if (publicFavour != PublicFavour.Opponent)
                return;

            var elapsedTimeSinceLastExultation = Time.time - lastExultation;
            if (elapsedTimeSinceLastExultation >= minTimeBetweenExultations)
            {
                Exult();
            }
        }

        void Exult()
        {
            // A disabled crowd returns before lastExultation is updated, so throttling still
            // measures from the last real cheer.
            if (crowdEnabled == false)
                return;

            var endTimeBaseTimestamp = Time.time + exultationBaseDuration;

            if (autoControlEndOfExultation)
            {
                // Pending sit-down times are dropped so this cheer's schedule replaces any earlier
                // one, and the coroutine is restarted if it is not running.
                endOfExultationTime.Clear();
                if (!coroutineActive || endOfExultationCoroutine == null)
                {
                    endOfExultationCoroutine = StartCoroutine(EndOfExultationCoroutine());
                    coroutineActive = true;
                }
            }

            for (int i = 0; i < allCrowdUVTileAnimationControllers.Count; i++)
            {
                // With auto control on, controllers get false and keep looping until the coroutine
                // calls SitDown; with it off, they get true and return by themselves.
                allCrowdUVTileAnimationControllers[i].Exult(!autoControlEndOfExultation);
                if (autoControlEndOfExultation)
                {
                    // Each controller's time is one step later than the previous one. Example at
                    // Time.time 10 with base duration 3 and range 0.05: the first is 13.0 and the
                    // next is 13.025 to 13.05 when randomized, or exactly 13.05 when not.
                    endOfExultationTime.Enqueue(endTimeBaseTimestamp);
                    if (endOfExultationIntervalRandomized)
                        endTimeBaseTimestamp += endOfExultationIntervalRange / 2.0f + UnityEngine.Random.value * endOfExultationIntervalRange / 2.0f;
                    else
                        endTimeBaseTimestamp += endOfExultationIntervalRange;
                }
            }

            // The sound plays even when no controllers are subscribed.
            GameAudioManager.Instance.PlayExultSound();

            lastExultation = Time.time;
        }

        void ResetValues()
        {
            lastExultation = Time.time;
        }

        IEnumerator EndOfExultationCoroutine()
        {
            while (autoControlEndOfExultation)
            {
                // When the earliest time is due, one time is dequeued and the first controller
                // still exulting sits down. The short wait then loops straight back, so several
                // overdue times drain one per step.
                if (endOfExultationTime.Count > 0 && endOfExultationTime.Peek() <= Time.time) {
                   bool done = false;
                    for (int i = 0; i < allCrowdUVTileAnimationControllers.Count; i++)
                    {
                        if (allCrowdUVTileAnimationControllers[i].IsExulting())
                        {
                            endOfExultationTime.Dequeue();
                            allCrowdUVTileAnimationControllers[i].SitDown();
                            done = true;
                            break;
                        }
                    }
                    if (done)
                    {
                        yield return new WaitForSeconds(0.016f); //tryToMakeCorrespondWithExulting
                        continue;
                    }
                    // A due time with no controller exulting empties the whole queue.
                    endOfExultationTime.Clear(); //safety valve; nothing was exulting but somehow the queue managed to get filled so just clear it
                }
                yield return new WaitForSeconds(0.05f);
            }
            // Reached only after auto control is switched off; the flag is cleared and every
            // controller sits down.
            coroutineActive = false;

            for (int i = 0; i < allCrowdUVTileAnimationControllers.Count; i++)
            {
                allCrowdUVTileAnimationControllers[i].SitDown();
            }           
        }
    }
}
