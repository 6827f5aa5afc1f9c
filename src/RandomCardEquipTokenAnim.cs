/*
 * Cross-fades two groups of sprite renderers between the two configured colours in an endless
 * loop. In each cycle one set of colours fades out while the other fades in over timeForFade
 * seconds, then the colours hold for waitBeforeChangeColor seconds, and then the fade runs in
 * reverse. Update starts the coroutine whenever no run is active and StopAnimating has not been
 * called. StopAnimating ends the coroutine and blocks any restart.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DALTETEC.Core;
using DALTETEC.Math;
using System.Linq;
using GameDTO;

public class RandomCardEquipTokenAnim : MonoBehaviour
{

	[SerializeField]
	private List<SpriteRenderer> premiumObjects;
	[SerializeField]
	private List<SpriteRenderer> vipObjects;

	[SerializeField]
	private ParticleSystem particles;


	[SerializeField]
	private Color premiumColor;

	[SerializeField]
	private Color vipColor;

	[SerializeField]
	private float waitBeforeChangeColor = 0.1f;

	[SerializeField]
	private float timeForFade = 1.35f;


	/// <summary>
	/// animating is true while a coroutine run is in progress, and stopped is set only by
	/// StopAnimating; Update checks both flags.
	/// </summary>
	private bool animating;
	private bool stopped;


	void Start ()
	{
	}

	/// <summary>
	/// StopAnimating ends the loop for good, because stopped is never cleared, so Update will not
	/// start it again.
	/// </summary>
	public void StopAnimating()
	{
		StopAllCoroutines ();
		animating = false;
		stopped = true;

	}

	void Update()
	{
		// Runs every frame, but the coroutine sets animating right away, so only one run is
		// started.
		if (!animating && !stopped) {
			StartCoroutine (AnimateRandomCardParticlesWithTwoGlows ());
		}
	}

	private IEnumerator AnimateRandomCardParticlesWithTwoGlows ()
	{
		this.animating = true;
		var premium = premiumColor;
		var vip = vipColor;
		float alphaTransitionValue = 0;
		float premiumStartAlpha = premium.a, vipStartAlpha = vip.a;
	
		// Starting state: premiumObjects get the vip colour at alpha 0 and vipObjects get the full
		// premium colour, because SetTwoEffectColor passes its first argument to premiumObjects.
		SetTwoEffectColor (new Color (vip.r, vip.g, vip.b, alphaTransitionValue), premium);


		while (true) {
			
			// Both colours are read again each cycle, so inspector changes made during play take
			// effect on the next cycle.
			premium = premiumColor;
			vip = vipColor;
			alphaTransitionValue = 0;
			premiumStartAlpha = premium.a;
			vipStartAlpha = vip.a;
			bool animStarted = false;
			// Anim going from premium card to vip card
			{
				float t = 0;
				while (t <= timeForFade) {
					// With alphaTransitionValue at 0, this eases the premium alpha from its start
					// value down to 0. The next ease takes the vip alpha from 0 up to
					// vipStartAlpha.
					float alpha = DALTETECEasing.EaseOutCubic (t, premiumStartAlpha, -premiumStartAlpha + alphaTransitionValue, timeForFade);
					var newPremium = new Color(premium.r, premium.g, premium.b, alpha);

					alpha = DALTETECEasing.EaseOutCubic (t, alphaTransitionValue, vipStartAlpha - alphaTransitionValue, timeForFade);
					var newVip = new Color(vip.r, vip.g, vip.b, alpha);

					SetTwoEffectColor (newVip, newPremium);

					// Once 35% of the fade has passed, the run ends if the object is inactive in
					// the hierarchy. animating stays true after that, so Update does not start a
					// new run.
					if (t / timeForFade >= 0.35 && !animStarted) {
						if (!this.gameObject.activeInHierarchy)
							yield break;
						animStarted = true;
					}
					t += Time.deltaTime;
					yield return null;
				}
			}

			// The loop can stop just short of timeForFade, so the end colours are set exactly
			// here.
			SetTwoEffectColor (vip, new Color (premium.r, premium.g, premium.b, alphaTransitionValue));

			//Waiting to another color
			{
				float t = 0;
				while (t <= waitBeforeChangeColor) {
					t += Time.deltaTime;
					yield return null;
				}
			}

			animStarted = false;
			// Anim going from vip card to premium card
			{

				float t = 0;
				while (t <= timeForFade) {
					// Mirror of the first fade: the premium alpha rises back from 0 and the vip
					// alpha falls to 0.
					float alpha = DALTETECEasing.EaseOutCubic (t, alphaTransitionValue, premiumStartAlpha - alphaTransitionValue, timeForFade);
					var newPremium = new Color (premium.r, premium.g, premium.b, alpha);

					alpha = DALTETECEasing.EaseOutCubic (t, vipStartAlpha, -vipStartAlpha + alphaTransitionValue, timeForFade);
					var newVip = new Color(vip.r, vip.g, vip.b, alpha);
		

					SetTwoEffectColor (newVip, newPremium);

					if (t / timeForFade >= 0.35 && !animStarted) {
						if (!this.gameObject.activeInHierarchy)
							yield break;
						animStarted = true;
					}
					t += Time.deltaTime;
					yield return null;
				}
			}

			SetTwoEffectColor (new Color (vip.r, vip.g, vip.b, alphaTransitionValue), premium);


			//Waiting to another color
			{
				float t = 0;
				while (t <= waitBeforeChangeColor) {
					t += Time.deltaTime;
					yield return null;
				}
			}
		}
	}

	/// <summary>
	/// c1 goes to premiumObjects and c2 goes to vipObjects.
	/// </summary>
	private void SetTwoEffectColor(Color c1,Color c2){
		SetEffectColor (c1);
		ChangeSecondCardGlowColor (c2);
	}

	private void ChangeCardGlowColor(Color c){
		for (int i = 0; i < premiumObjects.Count; i++) {
			premiumObjects[i].color = c;
		}
	}

	private void ChangeSecondCardGlowColor(Color c){
		for (int i = 0; i < vipObjects.Count; i++) {
			vipObjects[i].color = c;
		}
	}

	private void SetEffectColor (Color c)
	{
		ChangeCardGlowColor (c);
	}

}
