/*
 * Drives one stage marker on the 3D career map. Setup fills it from CareerStageData and picks a
 * locked, open or current look. It also lays out the medals and the friends group. SetState maps
 * the three stage states onto the material changer, the glow plane and the looping current effect,
 * and the Animate methods run coroutines that step the same visuals over time. The medal and
 * unlock coroutines raise OnMedalAnimationEnded and OnUnlockAnimationEnded when they finish, so a
 * listener can chain the next step. Taps arrive through Signal_OnSelected, which opens either the
 * refill panel or the tier panel.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class Career3DStageInstance : MonoBehaviour {
    /// <summary>
    /// Raised at the end of the medal coroutine with stepId 0. Nothing is raised when there are no
    /// subscribers.
    /// </summary>
    public event EventHandler<OnStageEventEventArgs> OnMedalAnimationEnded;
    /// <summary>
    /// Raised at the end of the unlock coroutine with the step passed to AnimateStageUnlocked, so a
    /// listener knows which step of a sequence just finished.
    /// </summary>
    public event EventHandler<OnStageEventEventArgs> OnUnlockAnimationEnded;
    public class OnStageEventEventArgs : EventArgs
    {
        public int stageId;
        public int stepId;

        public OnStageEventEventArgs(int stageId, int stepId)
        {
            this.stageId = stageId;
            this.stepId = stepId;
        }
    }

    /// <summary>
    /// Receives only the Off or On index from SetState. Current has no material state of its own
    /// and is shown through glowPlane and currentFx instead.
    /// </summary>
    public StateMaterialChanger stateChanger;
    public GameObject padlock;
    public Animation padlockAnimation;
    public GameObject StageNumber;
    public TextMesh[] StageNumberTexts;
    public Billboard[] billboards;

    public Transform BronzeMedal;
    public Transform SilverMedal;
    public Transform GoldMedal;

    public Transform medalTrioLeft;
    public Transform medalDuoLeft;
    public Transform medalCenter;
    public Transform medalDuoRight;
    public Transform medalTrioRight;
    public Transform appearingMedal;

    public Transform playerLabelPlaceholder;

    public Transform prizePlaceholderRight;
    public Transform prizePlaceholderLeft;

    public GameObject glowPlane;
    public ParticleSystem currentFx;

    public LinkPrizeItem prizeItemIngame;

    public UIFriendsGroup friendsGroup;

    CareerStageData stageData;
    /// <summary>
    /// Number of medals currently shown. SetupMedals sets it, and the medal coroutine raises it one
    /// tier at a time. Values above 3 are laid out like 3.
    /// </summary>
    int currentMedals;

    Click3DController myClickController;

    public enum StageState
    {
        Off,
        On,
        Current
    }

    /// <summary>
    /// Can be called again on the same instance. The click controller is looked up and given the
    /// camera only on the first call, while the billboards receive the camera on every call.
    /// fakeNotPlayable forces the locked look even when the stage data says the stage is playable,
    /// and isLeft is passed on to the friends group.
    /// </summary>
    public void Setup(CareerStageData stageData, bool isCurrent, bool fakeNotPlayable, GameObject camera, int isLeft = 0)
    {
        this.stageData = stageData;
        transform.localScale = stageData.scale;

        if (myClickController == null)
        {
            myClickController = GetComponent<Click3DController>();
            myClickController.referenceCamera = camera.GetComponent<Camera>();
        }

        // With no custom title id the stage number is shown; otherwise the localized title
        // replaces it on every text mesh.
        if (string.IsNullOrEmpty(stageData.customTitleId))
        {
            for (int i = 0; i < StageNumberTexts.Length; i++)
            {
                StageNumberTexts[i].text = stageData.numIdx + "";
            }
        }
        else
        {
            string toShow = LocalizationManager.Instance.GetLocaleString(stageData.customTitleId);
            for (int i = 0; i < StageNumberTexts.Length; i++)
            {
                StageNumberTexts[i].text = toShow;
            }
        }

        // Locked stages show the padlock at rest, hide the number and get zero medals, so no
        // medals from an earlier setup stay visible.
        if (stageData.IsStagePlayable() && fakeNotPlayable == false)
        {
            if (isCurrent)
            {
                SetState(StageState.Current);
            }
            else
            {
                SetState(StageState.On);
            }

            padlock.SetActive(false);
            StageNumber.SetActive(true);
            SetupMedals(stageData.stars);
        }
        else
        {
            SetState(StageState.Off);

            padlock.SetActive(true);
            if (padlockAnimation != null)
            {
                padlockAnimation.Play("Idle");
            }
            StageNumber.SetActive(false);
            SetupMedals(0);
        }

        for (int i = 0; i < billboards.Length; i++)
        {
            billboards[i].camera = camera;
        }

        SetupFriends(isLeft);
    }

    /// <summary>
    /// Resets the padlock to Idle, then maps the state onto the visuals. Off picks the Off material
    /// and every other state picks On, the glow shows for On and Current, and only Current enables
    /// currentFx. For example, On gives the On material, glow on and the effect off.
    /// </summary>
    public void SetState(StageState state)
    {
        if (padlockAnimation != null)
        {
            padlockAnimation.Play("Idle");
        }

        if (state == StageState.Off)
        {
            stateChanger.ChangeState((int)StageState.Off);
        }
        else
        {
            stateChanger.ChangeState((int)StageState.On);
        }

        glowPlane.SetActive(state != StageState.Off);

        if (state == StageState.Current)
        {
            currentFx.gameObject.SetActive(true);

            // Looping is forced here because AnimateToNonCurrentStage turns it off; without this,
            // a stage made current again would let its effect run out.
            ParticleSystem[] allParticles = currentFx.GetComponentsInChildren<ParticleSystem>();
            for (int i = 0; i < allParticles.Length; i++)
            {
                ParticleSystem.MainModule main = allParticles[i].main;
                main.loop = true;
            }
        }
        else
        {
            currentFx.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Reads the material state index back as a StageState. SetState only writes Off or On, so
    /// states set here never read back as Current.
    /// </summary>
    public StageState GetState()
    {
        return (StageState)stateChanger.GetStateId();
    }

    /// <summary>
    /// Friends are shown only when progress data exists, has an entry for this stage, the stage ID
    /// is not 1 and the list is not empty. Every other case hides the group.
    /// </summary>
    public void SetupFriends(int isPrizeLeft = 0)
    {
        if (CareerManager.Instance.friendsProgressData != null &&
            CareerManager.Instance.friendsProgressData.ContainsKey(stageData.ID) &&
            stageData.ID != 1)
        {
            List<soccer.friend_progress> friends = CareerManager.Instance.friendsProgressData[stageData.ID];
            if (friends == null || friends.Count <= 0)
            {
                friendsGroup.gameObject.SetActive(false);
            }
            else
            {
                if (!friendsGroup.gameObject.activeInHierarchy)
                {
                    friendsGroup.gameObject.SetActive(true);
                }

                friendsGroup.Setup(friends, stageData.ID, isPrizeLeft);
            }
        }
        else
        {
            friendsGroup.gameObject.SetActive(false);
        }
    }

    public void CollapseFriendGroup()
    {
        friendsGroup.ForceCollapse();
    }

    public void ToggleFriendLabelPosition()
    {
        // The group is moved differently for the stage that the manager reports as current.
        bool isCurrent = stageData.ID == CareerManager.Instance.GetCurrentStageId();
        friendsGroup.MoveOutside(isCurrent);
    }

    /// <summary>
    /// Moves medals to the layout for a count without changing which ones are active, so the
    /// coroutine can place still-hidden medals in their final slots. One medal sits in the center
    /// and two use the duo slots. Three or more use the trio slots with silver in the center, and
    /// zero or less leaves everything where it is.
    /// </summary>
    void SetupMedalsPositions(int medals)
    {
        if (medals == 1)
        {
            BronzeMedal.transform.position = medalCenter.position;
            BronzeMedal.transform.rotation = medalCenter.rotation;
        }
        else if (medals == 2)
        {
            BronzeMedal.transform.position = medalDuoLeft.position;
            BronzeMedal.transform.rotation = medalDuoLeft.rotation;

            SilverMedal.transform.position = medalDuoRight.position;
            SilverMedal.transform.rotation = medalDuoRight.rotation;
        }
        else if (medals >= 3)
        {
            BronzeMedal.transform.position = medalTrioLeft.position;
            BronzeMedal.transform.rotation = medalTrioLeft.rotation;

            SilverMedal.transform.position = medalCenter.position;
            SilverMedal.transform.rotation = medalCenter.rotation;

            GoldMedal.transform.position = medalTrioRight.position;
            GoldMedal.transform.rotation = medalTrioRight.rotation;
        }
    }

    /// <summary>
    /// Hides all three medals first, so a lower count than before leaves no extras showing. It then
    /// shows and places the first medals of bronze, silver and gold. For example, 2 shows bronze at
    /// duo left and silver at duo right, with gold hidden.
    /// </summary>
    void SetupMedals(int medals)
    {
        BronzeMedal.gameObject.SetActive(false);
        SilverMedal.gameObject.SetActive(false);
        GoldMedal.gameObject.SetActive(false);

        currentMedals = medals;
        // initial setup
        if (medals == 1)
        {
            BronzeMedal.gameObject.SetActive(true);
            BronzeMedal.transform.position = medalCenter.position;
            BronzeMedal.transform.rotation = medalCenter.rotation;
        }
        else if (medals == 2)
        {
            BronzeMedal.gameObject.SetActive(true);
            BronzeMedal.transform.position = medalDuoLeft.position;
            BronzeMedal.transform.rotation = medalDuoLeft.rotation;

            SilverMedal.gameObject.SetActive(true);
            SilverMedal.transform.position = medalDuoRight.position;
            SilverMedal.transform.rotation = medalDuoRight.rotation;
        }
        else if (medals >= 3)
        {
            BronzeMedal.gameObject.SetActive(true);
            BronzeMedal.transform.position = medalTrioLeft.position;
            BronzeMedal.transform.rotation = medalTrioLeft.rotation;

            SilverMedal.gameObject.SetActive(true);
            SilverMedal.transform.position = medalCenter.position;
            SilverMedal.transform.rotation = medalCenter.rotation;

            GoldMedal.gameObject.SetActive(true);
            GoldMedal.transform.position = medalTrioRight.position;
            GoldMedal.transform.rotation = medalTrioRight.rotation;
        }
    }

    /// <summary>
    /// Moves the stage out of Current to On before the medals play.
    /// </summary>
    public void AnimateMedalsReceived(int newMedals, ParticleSystem bronzeParticleRef, ParticleSystem silverParticleRef, ParticleSystem goldParticleRef)
    {
        SetState(StageState.On);
        StartCoroutine(AnimateMedalsCoroutine(newMedals, bronzeParticleRef, silverParticleRef, goldParticleRef));
    }

    private IEnumerator AnimateMedalsCoroutine(int newMedals, ParticleSystem bronzeParticleRef, ParticleSystem silverParticleRef, ParticleSystem goldParticleRef)
    {
        // Shows the medals already earned, then moves them into the layout for the new count. For
        // example, going from 1 to 3 makes bronze jump from center to trio left, while silver and
        // gold wait hidden at center and trio right.
        SetupMedals(currentMedals);
        SetupMedalsPositions(newMedals);

        yield return new WaitForSeconds(0.35f);
        // Each tier runs only if the one before it is already reached, so tiers play in order and
        // earned ones are skipped. From 1 to 3, bronze is skipped, silver brings currentMedals to
        // 2 and gold brings it to 3, each tier taking 0.3 seconds.
        if (currentMedals <= 0 && newMedals > 0)
        {
            bronzeParticleRef.transform.position = BronzeMedal.position;
            // Offsets the burst by two units along its forward direction from the medal's
            // position.
            bronzeParticleRef.transform.Translate(2.0f * bronzeParticleRef.transform.forward);

            // Stopping before activating and playing restarts an effect that may still be running
            // from an earlier call.
            bronzeParticleRef.Stop();
            bronzeParticleRef.gameObject.SetActive(true);
            bronzeParticleRef.Play();

            yield return new WaitForSeconds(0.1f);
            GameAudioManager.Instance.PlaySound("medal_bronze", false);
            BronzeMedal.gameObject.SetActive(true);
            yield return new WaitForSeconds(0.2f);
            currentMedals = 1;
        }
        if (currentMedals == 1 && newMedals > 1)
        {
            silverParticleRef.transform.position = SilverMedal.position;
            silverParticleRef.transform.Translate(2.0f * silverParticleRef.transform.forward);

            silverParticleRef.Stop();
            silverParticleRef.gameObject.SetActive(true);
            silverParticleRef.Play();

            yield return new WaitForSeconds(0.1f);
            GameAudioManager.Instance.PlaySound("medal_silver", false);
            SilverMedal.gameObject.SetActive(true);
            yield return new WaitForSeconds(0.2f);
            currentMedals += 1;
        }
        if (currentMedals == 2 && newMedals > 2)
        {
            goldParticleRef.transform.position = GoldMedal.position;
            goldParticleRef.transform.Translate(2.0f * goldParticleRef.transform.forward);

            goldParticleRef.Stop();
            goldParticleRef.gameObject.SetActive(true);
            goldParticleRef.Play();

            yield return new WaitForSeconds(0.1f);
            GameAudioManager.Instance.PlaySound("medal_gold", false);
            GoldMedal.gameObject.SetActive(true);
            yield return new WaitForSeconds(0.2f);
            currentMedals += 1;
        }

        yield return new WaitForSeconds(0.3f);

        // With an in-game prize linked, its take animation starts and 0.3 seconds pass before the
        // end event; without one, the event fires right after the pause.
        if (prizeItemIngame != null)
        {
            prizeItemIngame.AnimateTaking(0.5f);
            yield return new WaitForSeconds(0.3f);
        }

        if (OnMedalAnimationEnded != null)
        {
            OnMedalAnimationEnded(this, new OnStageEventEventArgs(stageData.ID, 0));
        }
    }

    public void AnimateStageUnlocked(ParticleSystem unlockParticleRef, int step)
    {
        StartCoroutine(AnimateStageUnlockingCoroutine(unlockParticleRef, step));
    }

    /// <summary>
    /// Opens the padlock, plays the unlock burst at the stage, then swaps the padlock for the
    /// number. The number texts then fade in one after another before OnUnlockAnimationEnded is
    /// raised.
    /// </summary>
    IEnumerator AnimateStageUnlockingCoroutine(ParticleSystem unlockParticleRef, int step)
    {
        if (padlockAnimation != null)
        {
            GameAudioManager.Instance.PlaySound("menu_career_padlock_open", false);
            padlockAnimation.Play("Open");
        }

        yield return new WaitForSeconds(0.4f);

        unlockParticleRef.transform.position = transform.position;
        unlockParticleRef.Stop();
        unlockParticleRef.gameObject.SetActive(true);
        unlockParticleRef.Play();

        yield return new WaitForSeconds(0.3f);

        padlock.SetActive(false);
        StageNumber.SetActive(true);

        // Shared materials are saved before Renderer.material is read, because reading it gives
        // each renderer its own material copy. The saved materials are put back once the fade is
        // done.
        List<Material> textSharedMaterials = new List<Material>();
        for (int i = 0; i < StageNumberTexts.Length; i++)
        {
            Renderer r = StageNumberTexts[i].GetComponent<Renderer>();
            textSharedMaterials.Add(r.sharedMaterial);
        }
        List<Material> textMaterials = new List<Material>();
        for (int i = 0; i < StageNumberTexts.Length; i++)
        {
            Renderer r = StageNumberTexts[i].GetComponent<Renderer>();
            textMaterials.Add(r.material);
        }

        SetState(StageState.On);

        for (int i = 0; i < textMaterials.Count; i++)
        {
            // All texts start transparent, so texts waiting their turn stay hidden while earlier
            // ones fade in.
            textMaterials[i].color = new Color(textMaterials[i].color.r, textMaterials[i].color.g, textMaterials[i].color.b, 0);
        }
        // Texts fade one at a time, each over 0.15 seconds, so three texts take about 0.45 seconds
        // in total.
        for (int i = 0; i < textMaterials.Count; i++)
        {
            float t = 0.0f;
            float duration = 0.15f;
            while (t < duration)
            {
                textMaterials[i].color = new Color(textMaterials[i].color.r, textMaterials[i].color.g, textMaterials[i].color.b, Mathf.Lerp(0, 1, t / duration));
                yield return null;

                t += TimeManager.deltaTime;
            }
        }

        // Restores the shared materials and destroys the per-renderer copies made above so they
        // are not left behind.
        for (int i = 0; i < StageNumberTexts.Length; i++)
        {
            Renderer r = StageNumberTexts[i].GetComponent<Renderer>();
            r.sharedMaterial = textSharedMaterials[i];
        }
        for (int i = 0; i < textMaterials.Count; i++)
        {
            GameObject.Destroy(textMaterials[i]);
        }

        if (OnUnlockAnimationEnded != null)
        {
            OnUnlockAnimationEnded(this, new OnStageEventEventArgs(stageData.ID, step));
        }

    }

    public void AnimateToCurrentStage()
    {
        StartCoroutine(AnimateToCurrentCoroutine());
    }

    /// <summary>
    /// Turns on currentFx with looping particles at full scale and waits one second of TimeManager
    /// time. It then applies the Current state.
    /// </summary>
    IEnumerator AnimateToCurrentCoroutine()
    {
        float duration = 1.0f;
        float t = 0;

        currentFx.gameObject.SetActive(true);

        ParticleSystem[] allParticles = currentFx.GetComponentsInChildren<ParticleSystem>();
        for (int i = 0; i < allParticles.Length; i++)
        {
            ParticleSystem.MainModule main = allParticles[i].main;
            main.loop = true;
        }

        currentFx.transform.localScale = Vector3.one;
        yield return null;
        while (t < duration)
        {
            t += TimeManager.deltaTime;
            currentFx.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.one, t / duration);
            yield return null;
        }

        SetState(StageState.Current);
    }

    public void AnimateToNonCurrentStage()
    {
        StartCoroutine(AnimateToNonCurrentCoroutine());
    }

    /// <summary>
    /// Turns looping off so the particles stop after their current cycle, and shrinks currentFx
    /// from full size to zero over one second. It then sets On, which switches the effect off.
    /// </summary>
    IEnumerator AnimateToNonCurrentCoroutine()
    {
        float duration = 1.0f;
        float t = 0;

        currentFx.gameObject.SetActive(true);
        currentFx.transform.localScale = Vector3.one;
        yield return null;

        ParticleSystem[] allParticles = currentFx.GetComponentsInChildren<ParticleSystem>();
        for (int i = 0; i < allParticles.Length; i++)
        {
            ParticleSystem.MainModule main = allParticles[i].main;
            main.loop = false;
        }

        while (t < duration)
        {
            t += TimeManager.deltaTime;
            currentFx.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, t / duration);
            yield return null;
        }

        SetState(StageState.On);
    }

    public int GetId()
    {
        return stageData.ID;
    }

    public CareerManager.CareerStageTypes GetStageType()
    {
        return stageData.stageType;
    }

    /// <summary>
    /// Ignores the tap while input is disabled, the page blocks taps, back has been pressed or the
    /// stage is not playable.
    /// </summary>
    public void Signal_OnSelected()
    {
		// Check if it's clickable, if not return
		if (!UIRoot.inputsEnabled || !UICareer3DPage.CanTap() || UIRoot.Instance.Career3DPage.backButtonPressed || !stageData.IsStagePlayable()) 
		{
			return;
		}
       
        // With no health and no infinite matches, the refill panel opens. Otherwise canTap is
        // cleared before the tier panel for this stage opens, so a second tap cannot open it
        // again.
        if (CareerManager.Instance.Health <= 0 && !CareerManager.Instance.IsInfiniteMatchesActive())
        {
            UIRoot.Instance.ShowCareerRefillPanel(false);
        }
		else
	    {  
			UICareer3DPage.canTap = false;        
	            UIRoot.Instance.ShowCareerTierPanel(stageData);
		}
    }

}
