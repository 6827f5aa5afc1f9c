/*
 * Sets the playback speed of the Animation's default clip once, during Awake.
 */
using UnityEngine;

public class UIAnimSetup : MonoBehaviour {
	public Animation anim;
	public float speed = 1.0f;
	// Use this for initialization
	void Awake () {
		if(anim != null && anim.clip != null) anim[anim.clip.name].speed = speed;
	}
}
