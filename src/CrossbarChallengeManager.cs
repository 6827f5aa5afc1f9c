/*
 * Runs a crossbar target challenge in which only a sub-range of the bar, stored as fractions from
 * 0 to 1 along the vector sp, counts as a hit. Configure stores the settings and StartChallenge
 * builds the scene objects and calls OnStep, which picks the length, position and speed of the
 * active range for each shot. Update moves that range back and forth between leftLimit and
 * rightLimit. EvaluateHit tests ball contacts against the range. A successful hit records hitTime,
 * which drives the closing animation of the delimiters. OnShotStart, OnFlyingTimeEnded and
 * OnShotEnd bracket each shot through the isShooting, isFlying and succesfulShot flags.
 */
using System.Collections.Generic;
using UnityEngine;
using Soccer;

public class CrossbarChallengeManager : Manager<CrossbarChallengeManager>
{

	/// <summary>
	/// Spawned once under CrossbarChallengeSetContainer; its root transform is used as the left end
	/// of the bar.
	/// </summary>
	public GameObject CrossbarChallengeSetPrefab;
	public Transform CrossbarChallengeSetContainer;
	/// <summary>
	/// Multiplies the world distance between the two delimiters to get the z scale of
	/// LeftProlongation.
	/// </summary>
	public float prolongationScaleFactor;

	/// <summary>
	/// Extra margin, in bar fractions, added to each side of the active range when testing a hit.
	/// </summary>
	public float hitTolerance = 0.001f;


	//variables
	GameObject CrossbarChallengeSet;
	Transform CrossbarLeft, CrossbarRight;
	Transform LeftDelimiter, LeftProlongation, RightDelimiter;
	public ParticleSystem hitEffectPrefab, closeEffectPrefab;

	/// <summary>
	/// Only contacts with one of these colliders are evaluated.
	/// </summary>
	public Collider[] crossbarColliders;

	//state
	bool initialized;
	/// <summary>
	/// Seconds over which the delimiters close onto the hit point; the animation factor is the
	/// square of elapsed time divided by this value.
	/// </summary>
	public float CrossbarProlongationFadeDuration;

	bool challengeOngoing = false;
	Soccer.CrossbarChallengeConfig currentChallenge;
	ParticleSystem hitEffectInstance, closeEffectInstance;
	
	/// <summary>
	/// Measured once, from the root of the set to its "CrossbarChallengeLimit" child, so any
	/// fraction f maps to CrossbarLeft.position + f * sp.
	/// </summary>
	Vector3 sp; //diferenca entre esquerda e direita na trave
	float activeCenter; // fator do meio da faixa ativa (0 - 1)
	float activeLenth; // porcentagem de ativa (0 - 1)
	
	float leftLimit; // posiciona da esquerda da area ativa. Quando possui movimento, soh pode se mover ateh esquerdaDoMovimento - (1 - percentualAtivo)
	float rightLimit; //posicao da direita da area ativa. Quando possui movimento, soh pode se mover ateh direitaDoMovimento + (1 - percentualAtivo)
	float currentSpeed; 
	
	bool isShooting;
	bool isFlying;
	bool succesfulShot;
	
	/// <summary>
	/// Time of the first successful hit in the current step; -1 means no hit, which keeps
	/// UpdateProlongations idle.
	/// </summary>
	float hitTime;


	Vector3 hitPosition;
	/// <summary>
	/// Fraction along the bar of the last evaluated contact; the delimiters close toward it after a
	/// hit.
	/// </summary>
	float absValue;
	
	/// <summary>
	/// Number of steps since StartChallenge; it scales the shrink of the range and the speed
	/// increase, and the first shot uses 0.
	/// </summary>
	int stepCnt;


	/// <summary>
	/// Colliders that StartChallenge had to switch on, so that EndChallenge switches only those
	/// back off.
	/// </summary>
	private List<Collider> colliderToDeactivate;

	#region MonoBehaviourMethods
	// Update is called once per frame
	void Update()
	{
		// After EndChallenge the manager turns itself off, so Update stops running until
		// StartChallenge activates it again.
		if (!challengeOngoing) {
			gameObject.SetActive (false);
			return;
		}

		// effects for moving part of the crossbar
		if (currentSpeed != 0) {
			// Moves the center and bounces it at the limits, e.g. center 0.42, speed -0.3, dt 0.1
			// gives 0.39 and crosses a left limit of 0.4, so the center snaps to 0.4 and the speed
			// becomes +0.3.
			if (currentSpeed < 0) {
				if (activeCenter + currentSpeed * TimeManager.deltaTime <= leftLimit) {
					// reach the limit
					activeCenter = leftLimit;
					currentSpeed = -currentSpeed;
				} else {
					activeCenter = activeCenter + currentSpeed * TimeManager.deltaTime;
				}
			} else {
				if (activeCenter + currentSpeed * TimeManager.deltaTime >= rightLimit) {
					// reach the limit
					activeCenter = rightLimit;
					currentSpeed = -currentSpeed;
				} else {
					activeCenter = activeCenter + currentSpeed * TimeManager.deltaTime;
				}
			}
			
			// adjust the limiters
			SetLimits ();
		}
		
		// Runs even when the range is stationary, because it also drives the post-hit closing
		// animation.
		UpdateProlongations();
	}
	#endregion

	#region PublicMethods

	/// <summary>
	/// A challenge already running is ended first, which destroys its spawned objects; the new
	/// settings take effect on the next StartChallenge.
	/// </summary>
	public void Configure(Soccer.CrossbarChallengeConfig currentChallenge) {
		if (challengeOngoing) {
			EndChallenge();
		}
		this.currentChallenge = currentChallenge;
	}

	/// <summary>
	/// Creates the set and the effect instances only if they are absent, then hides both effects so
	/// that no effect stays visible from a previous shot.
	/// </summary>
	void InstantiateDynamicContent() {
		if (CrossbarChallengeSet == null) {
			CrossbarChallengeSet = Instantiate(CrossbarChallengeSetPrefab, CrossbarChallengeSetContainer);
			CrossbarLeft = CrossbarChallengeSet.transform;
			CrossbarRight = CrossbarChallengeSet.transform.Find("CrossbarChallengeLimit");
			
			LeftDelimiter = CrossbarChallengeSet.transform.Find("CrossbarLeftDelimiter");
			LeftProlongation = LeftDelimiter.transform.Find("LeftProlongation");
			RightDelimiter = CrossbarChallengeSet.transform.Find("CrossbarRightDelimiter");
		
			sp = CrossbarRight.position - CrossbarLeft.position;
		}

        if (hitEffectInstance == null && hitEffectPrefab != null) {
			hitEffectInstance = Instantiate(hitEffectPrefab, CrossbarChallengeSet.transform); 
		}
		
		if (hitEffectInstance != null) {
			hitEffectInstance.gameObject.SetActive(false);
        }

        if (closeEffectInstance == null && closeEffectPrefab != null) {
            closeEffectInstance = Instantiate(closeEffectPrefab, CrossbarChallengeSet.transform);
        }

        if (closeEffectInstance != null) {
			closeEffectInstance.gameObject.SetActive(false);
		}
	}

    /// <summary>
    /// Clears the cached transforms before destroying the set, so later code sees null rather than
    /// destroyed objects.
    /// </summary>
    void DestroyDynamicContent() {
		if (CrossbarChallengeSet != null) {
			CrossbarLeft = null;
			CrossbarRight = null;

			LeftDelimiter = null;
			LeftProlongation = null;
			RightDelimiter = null;
			GameUtils.DestroyChildrenRecursive(CrossbarChallengeSet.transform, true);
			
			Destroy(CrossbarChallengeSet);
			CrossbarChallengeSet = null;
		}
		if (hitEffectInstance != null) {
			GameUtils.DestroyChildrenRecursive(hitEffectInstance.transform, true);
			Destroy(hitEffectInstance.gameObject);
			hitEffectInstance = null;
		}
        if (closeEffectInstance != null) {
            GameUtils.DestroyChildrenRecursive(closeEffectInstance.transform, true);
            Destroy(closeEffectInstance.gameObject);
            closeEffectInstance = null;
        }
    }

	/// <summary>
	/// Resets the hit counter and activates the objects, then calls OnStep last because OnStep
	/// returns early unless challengeOngoing is already true.
	/// </summary>
	public void StartChallenge(){
		UIRoot.Instance.IngamePage.PlayerHits = 0;

		InstantiateDynamicContent();

		gameObject.SetActive(true);
		CrossbarChallengeSet.SetActive(true);
		challengeOngoing = true;
		stepCnt = 0; // restart step count
		
		// Switches on inactive crossbar colliders and remembers them without duplicates; colliders
		// that were already active are left alone.
		for(int i = 0; i < crossbarColliders.Length; i++) {
			if (crossbarColliders[i] != null && !crossbarColliders[i].gameObject.activeSelf) {
				crossbarColliders[i].gameObject.SetActive(true);
				if (colliderToDeactivate == null) {
					colliderToDeactivate = new List<Collider>();
				}
				if (!colliderToDeactivate.Contains(crossbarColliders[i])) {
					colliderToDeactivate.Add(crossbarColliders[i]);
				}
			}
		}

		OnStep(); //start and configure the area of the trave of the first shot
	}
	
	/// <summary>
	/// Safe to call when no challenge is running; cleanup and collider restoring run regardless of
	/// the flag.
	/// </summary>
	public void EndChallenge() {
		if (challengeOngoing) {
			CrossbarChallengeSet.SetActive(false);
			challengeOngoing = false;
		}

		DestroyDynamicContent();

		if (colliderToDeactivate != null) {
			for (int i = 0; i < colliderToDeactivate.Count; i++) {
				colliderToDeactivate[i].gameObject.SetActive(false);
			}
			colliderToDeactivate = null;
		}

		gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Prepares one shot. Length is the base portion, plus or minus a random variance, minus a
	/// per-step reduction, then clamped between a floor and 1.
	/// </summary>
	public void OnStep() {
		if (!challengeOngoing) return;
		
		if (currentChallenge.crossbarActivePortionVariance <= 0) {
			activeLenth = currentChallenge.crossbarActivePortion;
		} else {
			// adding or sbtracting random variance to active lenth
			activeLenth = currentChallenge.crossbarActivePortion + (1 - 2 * Random.Range(0, 2)) * Random.Range(0, currentChallenge.crossbarActivePortionVariance);
		}
		
		// reducing the active portion in a step basis
		if (currentChallenge.crossbarActivePortionReductionStep > 0) {
			// Reduction is relative to the base portion, e.g. portion 0.4, step 0.1, stepCnt 2
			// gives 0.4 - 2*0.1*0.4 = 0.32.
			activeLenth -= stepCnt * currentChallenge.crossbarActivePortionReductionStep * currentChallenge.crossbarActivePortion;
		}
		
		if (activeLenth > 1) activeLenth = 1;
		
		// The floor is at least 0.01 even if the configured minimum is lower.
		if (activeLenth < Mathf.Max(0.01f, currentChallenge.crossbarActivePortionMinValue)) {
			activeLenth = Mathf.Max(0.01f, currentChallenge.crossbarActivePortionMinValue);
		}
		
		// suposing that speed is about the crossbar length (1u)
		float dif = (1 - activeLenth);
		// Keeps the range inside the bar, e.g. length 0.3 gives dif 0.7 and a center uniformly
		// within 0.15 to 0.85.
		activeCenter = 0.5f + dif * UnityEngine.Random.value - dif/2;
		
		//possible movement
		currentSpeed = (1 - 2 * Random.Range(0, 2)) * Mathf.Min(currentChallenge.activePortionSpeed + stepCnt * currentChallenge.activePortionSpeedIncrementStep, currentChallenge.activePortionMaxSpeed); //unidade por segundo
		// Speed is the base plus an increment per step, capped at the maximum, with a random sign,
		// e.g. 0.2 + 3*0.05 capped at 0.3. The limits allow half the max movement on each side,
		// kept inside the bar, e.g. center 0.6, movement 0.4, length 0.3 gives limits 0.4 and 0.8.
		leftLimit = Mathf.Max(activeCenter - currentChallenge.activePortionMaxMovement/2, activeLenth/2);
		rightLimit = Mathf.Min(activeCenter + currentChallenge.activePortionMaxMovement/2, 1 - activeLenth/2);
		
		SetLimits();
		
		// Stops any closing animation left over from the previous step.
		hitTime = -1;
		
		stepCnt++;
	}
	
	public bool ChallengeOngoing() {
		return challengeOngoing;
	}
	
	/// <summary>
	/// Hides the effects from the previous shot and marks a new shot as in progress and in flight,
	/// with no success yet.
	/// </summary>
	public void OnShotStart() {
		if (!challengeOngoing) return;
		
		if (hitEffectInstance != null) {
			hitEffectInstance.gameObject.SetActive(false);
        }

        if (closeEffectInstance != null) {
			closeEffectInstance.gameObject.SetActive(false);
        }

        isShooting = true;
		isFlying = true;
		succesfulShot = false;
	}
	
	/// <summary>
	/// Returns whether a contact with one of the crossbar colliders landed inside the widened
	/// active range. Points are scored only on the first such contact in a shot.
	/// </summary>
	public bool EvaluateHit(Vector3 ballPosition, Vector3 hitPosition, Vector3 hitNormal, Vector3 velocity, Collider hitCollider) {
		if (!challengeOngoing) return false;
		
		if (crossbarColliders == null) {
			return false;
		}
		
		bool isValidCollider = false;
		for (int i = 0; i < crossbarColliders.Length; i++) {
			if (crossbarColliders[i] == hitCollider) {
				isValidCollider = true;
				break;
			}
		}

		if (!isValidCollider) {
			return false;
		}

        this.hitPosition = hitPosition;

        if (hitEffectInstance != null) {
            hitEffectInstance.transform.position = hitPosition;
			hitEffectInstance.transform.LookAt(ballPosition);
			hitEffectInstance.gameObject.SetActive(true);
		}
		
		// The ball offset is projected onto sp and divided by its length, giving the contact's
		// fraction along the bar.
		Vector3 vec = ballPosition - CrossbarLeft.position;


		vec = Vector3.Project (vec, sp);		
		absValue = vec.magnitude / sp.magnitude; //calcula a distancia a partir da esquerda
		
		// E.g. center 0.5, length 0.2 and tolerance 0.001 accept fractions from 0.399 to 0.601.
		bool res = (activeCenter - (activeLenth/2 + hitTolerance) <= absValue && absValue <= activeCenter + (activeLenth/2 + hitTolerance));
		
		if (!succesfulShot && res) {
			succesfulShot = true;
			hitTime = TimeManager.time;
			ProcessPoint(ballPosition);
		}
		
		return res; //eh bom para poder dizer que a bola bateu na trave
	}
	
	/// <summary>
	/// Shows the miss notice once per shot, only if the flight ends without a successful hit.
	/// </summary>
	public void OnFlyingTimeEnded() {
		if (!challengeOngoing) return;
		
		if (isFlying) {
			isFlying = false;
			
			
			if (!succesfulShot) {
				UIRoot.Instance.IngamePage.ShowGeneralNotice("ingame_miss", UIIngamePage.GeneralNoticeTypes.Negative, 1);
			}
		}
	}
	
	/// <summary>
	/// Only a successful shot advances the player's shot position; a miss leaves it where it is.
	/// </summary>
	public void OnShotEnd() {
		if (!challengeOngoing || !isShooting) return;
		
		isShooting = false;
		
		if (succesfulShot) {
			UIRoot.Instance.IngamePage.HidePlayerPointsNotice();
			Manager<GameplayManager>.Get().GetStateData().playerShots.MoveToNextPosition(Manager<GameplayManager>.Get().GetStateData(), true);
		}
	}
	
	/// <summary>
	/// Leaves the caller's flying time range unchanged for this challenge.
	/// </summary>
	public void InfluenceMinAndMaxFlyingTimeForThisChallenge(ref float flyingTimeMin, ref float flyingTimeMax) {
	}
	
	/// <summary>
	/// Gives no auto-aim adjustment for this challenge.
	/// </summary>
	public Vector3 GetAutoAimOffset(Vector3 finalTarget, int accuracy, float endTime) {
		return Vector3.zero;
	}

	public float GetActiveCenter() {
		return activeCenter;
	}

	public Vector3 GetActiveCenterWorldPosition() {
		return CrossbarLeft.position + activeCenter * sp;
	}

	#endregion
	
	#region auxiliarMethods
	
	/// <summary>
	/// Places both delimiters at the edges of the active range and hides them when the whole bar is
	/// active.
	/// </summary>
	void SetLimits() {
		LeftDelimiter.gameObject.SetActive(activeLenth < 1);
		LeftDelimiter.position = CrossbarLeft.position + (activeCenter - activeLenth/2) * sp;

		RightDelimiter.gameObject.SetActive(activeLenth < 1);
		RightDelimiter.position = CrossbarLeft.position + (activeCenter + activeLenth/2) * sp;

		float preLength = prolongationScaleFactor * (RightDelimiter.position - LeftDelimiter.position).magnitude;
		LeftProlongation.localScale = new Vector3(LeftProlongation.localScale.x, LeftProlongation.localScale.y, preLength);
	}
	
	/// <summary>
	/// Interpolates both delimiter edges toward finalPosition ±0.01. Mathf.Lerp clamps the factor
	/// to 1, so the edges stop 0.02 apart.
	/// </summary>
	void AnimateLimits(float factor, float finalPosition) {
		float lMinNewPos = Mathf.Lerp(activeCenter - activeLenth/2 , finalPosition - 0.01f, factor);
		float lMaxNewPos = Mathf.Lerp(activeCenter + activeLenth/2, finalPosition + 0.01f, factor);
		
		LeftDelimiter.position = CrossbarLeft.position + lMinNewPos * sp;
		RightDelimiter.position = CrossbarLeft.position + lMaxNewPos * sp;
		
		float preLength = prolongationScaleFactor * (RightDelimiter.position - LeftDelimiter.position).magnitude;
		LeftProlongation.localScale = new Vector3(LeftProlongation.localScale.x, LeftProlongation.localScale.y, preLength);

        if (closeEffectInstance != null && factor >= 0.95f
            && !closeEffectInstance.gameObject.activeSelf && LeftDelimiter.gameObject.activeSelf) {
            // Places the close effect one unit from the hit point toward the camera.
            closeEffectInstance.transform.position = hitPosition + (hitPosition - LevelManager.Instance.Camera.transform.position).normalized * (-1);
            closeEffectInstance.gameObject.SetActive(true);
        }

        if (LeftDelimiter.gameObject.activeSelf) {
			// At the end of the animation both delimiters are hidden, which also blocks the close
			// effect from starting again.
			if (factor >= 1) {
				LeftDelimiter.gameObject.SetActive(false);
				RightDelimiter.gameObject.SetActive(false);
			}
		}
	}
	
	void UpdateProlongations() {

		if (hitTime > 0) {
			if (TimeManager.time > hitTime) {
				// Squaring makes the closing start slowly, e.g. halfway through the fade duration
				// the factor is 0.25.
				float f = (TimeManager.time - hitTime) / CrossbarProlongationFadeDuration;
				AnimateLimits(Mathf.Max(Mathf.Pow(f,2),0), absValue);
			}
		}
		
	}

	/// <summary>
	/// Scores one hit: bumps the counter, shows a one-point notice for a generic outer target hit,
	/// plays sounds and notifies the crowd.
	/// </summary>
	void ProcessPoint(Vector3 position) {
		UIRoot.Instance.IngamePage.PlayerHits++;
		UIRoot.Instance.IngamePage.UpdateTexts();

		Soccer.Targets.TargetHit targetHit = new Soccer.Targets.TargetHit();
		targetHit.id = 0;
		targetHit.point = position;
		targetHit.velocity = Vector3.zero;
		targetHit.target = null;
		targetHit.part = Soccer.Targets.TargetPart.Outer;
		targetHit.movingTarget = false;
		
		UIRoot.Instance.IngamePage.ShowPlayerPointsNotice(1, 0, targetHit);
		GameAudioManager.Instance.PlaySound("medal_bronze", false);

		// The extra sound plays only while the delimiters are shown.
		if(LeftDelimiter.gameObject.activeSelf) {
			GameAudioManager.Instance.PlaySound("bar_challenge", 0.5f);
		}

		Manager<CrowdManager>.Get().OnPlayerHitTarget(true);
	}
	
	#endregion
}
