/*
 * Animates one crowd section. It registers with CrowdManager while enabled and switches its UV
 * tile sequence between sitting and cheering. A coroutine running every 0.05 s raises the
 * transform toward a higher Y while exulting and lowers it back to the base Y otherwise. An
 * optional TransformShaker is paused during the rise and re-enabled on landing.
 */
using System.Collections;
using UnityEngine;

namespace Soccer
{
    [RequireComponent(typeof(UVTileSequencerControllable))]
    public class CrowdUVTileAnimationController : MonoBehaviour
    {
        public int crowdGroupId;
        public float exultYOffset;
        public float exultStandUpDuration;

        UVTileSequencerControllable tileSequencer;
        TransformShaker transformShaker;

        bool isExulting;

        float exultStandUpSpeed;

        float baseYValue;
        float highYValue;

        IEnumerator translatePeopleCoroutine;

        float lastCoroutineFrame = 0;

        void Awake()
        {
            // Base and high heights come from the world position at Awake, so later movement
            // assumes the object started seated.
            baseYValue = transform.position.y;
            highYValue = baseYValue + exultYOffset;

            // Reciprocal of the duration; a zero duration gives an infinite speed in float
            // arithmetic.
            exultStandUpSpeed = 1.0f / exultStandUpDuration;

            tileSequencer = GetComponent<UVTileSequencerControllable>();
            transformShaker = GetComponent<TransformShaker>();
        }

        void Start()
        {

        }

        void OnEnable()
        {
            // Sits down and enables shaking only when a manager exists and the crowd is enabled;
            // the coroutine and subscription follow regardless.
            if (Manager<CrowdManager>.Get() != null && Manager<CrowdManager>.Get().crowdEnabled)
            {
                SitDown();
                if (transformShaker != null)
                    transformShaker.shakeEnabled = true;
            }

            // A new iterator is stored on each enable so OnDisable stops this exact coroutine.
            translatePeopleCoroutine = TranslatePeopleCoroutine();
            StartCoroutine(translatePeopleCoroutine);

            var crowdManager = Manager<CrowdManager>.Get();
            if (crowdManager != null)
                crowdManager.Subscribe(this);
        }

        void OnDisable()
        {
            SitDown();
            StopCoroutine(translatePeopleCoroutine);
            // Snaps back to the base height at once, since the coroutine that would lower it has
            // stopped.
            transform.position = new Vector3(transform.position.x, baseYValue, transform.position.z);

            var crowdManager = Manager<CrowdManager>.Get();
            if (crowdManager != null)
                crowdManager.Unsubscribe(this);
        }

        public void SitDown()
        {
            if (tileSequencer != null)
            {
                tileSequencer.Play(1, UVTileSequencerControllable.FillBehaviour.GoToPreviousAndLoop, true);
            }
            isExulting = false;
        }

        /// <summary>
        /// With autoSitDown true, the sequence plays forth and back and isExulting is untouched, so
        /// the section does not rise. With false, it loops forward and isExulting is set, starting
        /// the rise until SitDown.
        /// </summary>
        public void Exult(bool autoSitDown = true)
        {
            if (autoSitDown)
            {
                tileSequencer.Play(1, UVTileSequencerControllable.FillBehaviour.ForthAndBack, false);
            }
            else
            {
                tileSequencer.Play(1, UVTileSequencerControllable.FillBehaviour.GoToNextAndLoop, false);
                isExulting = true;
            }
        }

        public bool IsExulting()
        {
            return isExulting;
        }

        IEnumerator TranslatePeopleCoroutine()
        {
            while (true)
            {
                float currentFrameTime = Time.time;

                if (isExulting)
                {
                    if (transform.position.y < highYValue)
                    {
                        if (transformShaker != null && transformShaker.shakeEnabled)
                        {
                            transformShaker.shakeEnabled = false;
                        }

                        // Step size is offset times speed times elapsed time. Example: offset 1
                        // and duration 0.5 give speed 2, so a 0.05 s step rises 0.1 and the full
                        // height takes about 0.5 s.
                        transform.Translate(Vector3.up * (highYValue - baseYValue) * exultStandUpSpeed * (currentFrameTime - lastCoroutineFrame), Space.Self);
                    }
                }

                if (isExulting == false)
                {
                    if (transform.position.y > baseYValue)
                    {
                        // Both arguments are negative, so Max picks the smaller drop. Example:
                        // base 0, y 0.03 and a normal step of -0.1 give a move of -0.03, landing
                        // exactly on the base.
                        transform.Translate(Vector3.up * Mathf.Max((baseYValue - highYValue) * exultStandUpSpeed * (currentFrameTime - lastCoroutineFrame), baseYValue - transform.position.y), Space.Self);

                        if (transformShaker != null)
                        {
                            if (transform.position.y <= baseYValue)
                            {
                                transformShaker.shakeEnabled = true;
                            }
                        }
                    }
                }

                lastCoroutineFrame = currentFrameTime;

                yield return new WaitForSeconds(0.05f);
            }
        }
    }
}
