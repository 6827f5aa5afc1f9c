/*
 * Drives a badge animated with the legacy Animation component: it can be shown with an enter clip,
 * hidden, or sent out with an exit clip. Each frame it records which of the two clips is playing
 * and how far along it is, so re-enabling the object resumes that clip at the same normalized
 * time. SetVisible(false) blocks OnShow until SetVisible(true) is called.
 */
using UnityEngine;

public class UIPromoBadgeController : MonoBehaviour {
	public enum BadgeType {
		MINI,
		MAXI
	}

	/* NODDE VALUES */
	public BadgeType badgeType;
	public GameObject btDefault;
	public Transform transformForSiblingIndex;
	private Animation badgeAnim;
	public string enterAnimName;
	public string exitAnimName;
	public float enterAnimSpeed;
	public float exitAnimSpeed;
	private bool isBadgeVisibilityLocked;

	private float currentAnimTimeBeforeDisable;
	private string currentAnimBeforeDisable = string.Empty;

	void Awake(){
		btDefault.SetActive(false);
		SetBadgeAnimReference();
	}
	private void SetBadgeAnimReference() {
		badgeAnim = this.GetComponent<Animation>();
		badgeAnim[enterAnimName].speed = enterAnimSpeed;
		badgeAnim[exitAnimName].speed = exitAnimSpeed;
	}

	public void OnShow() {
		if (isBadgeVisibilityLocked) {
			return;
		}

		SetupPromoBadge();
	}

	private void SetupPromoBadge() {
		gameObject.SetActive(true);

		if (badgeAnim != null && badgeAnim.clip != null) {
			GameUtils.Reset(badgeAnim);
			badgeAnim.Play(enterAnimName);
		}
	}

	public void Hide () {
		badgeAnim.Stop();
		// Clearing the saved clip means the next OnEnable starts fresh instead of resuming a clip
		// that this explicit hide cut off.
		currentAnimBeforeDisable = string.Empty;
		gameObject.SetActive(false);
	}

	public void StartExitAnim() {
		badgeAnim.Play(exitAnimName);
	}

	/// <summary>
	/// Can run before Awake has cached the component, so the component is looked up if the cached
	/// reference is still null.
	/// </summary>
	public float GetExitAnimationDuration() {
		if (badgeAnim == null) {
			SetBadgeAnimReference();
		}
		return badgeAnim[exitAnimName].length;
	}

	void Update(){
      SaveCurrentAnimState();
	}

	/// <summary>
	/// Update does not run while the object is inactive, so these fields keep the state of the last
	/// active frame. When neither clip is playing, only the name is cleared and the stale time goes
	/// unused.
	/// </summary>
	private void SaveCurrentAnimState() {
		if (badgeAnim.IsPlaying(enterAnimName)) {
			currentAnimBeforeDisable = enterAnimName;
			currentAnimTimeBeforeDisable = badgeAnim[currentAnimBeforeDisable].normalizedTime;
		}
		else if (badgeAnim.IsPlaying(exitAnimName)) {
			currentAnimBeforeDisable = exitAnimName;
			currentAnimTimeBeforeDisable = badgeAnim[currentAnimBeforeDisable].normalizedTime;
		}
		else {
			currentAnimBeforeDisable = string.Empty;
		}
	}

	private void OnEnable() {
		if (currentAnimBeforeDisable != string.Empty) {
			badgeAnim.Stop();
			badgeAnim.Play(currentAnimBeforeDisable);
			badgeAnim[currentAnimBeforeDisable].normalizedTime = currentAnimTimeBeforeDisable;
		}
	}

	public void SetVisible(bool isVisible) {
		isBadgeVisibilityLocked = !isVisible;
		gameObject.SetActive(isVisible);
		if (isVisible) {
			SetupPromoBadge();
		}
	}
}
