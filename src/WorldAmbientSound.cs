/*
 * Plays this object's AudioSource only while the main camera is within the source's maxDistance,
 * rechecking at staggered intervals of 0.1 to 0.148 seconds of master time. The mute state is
 * recomputed every frame from the sound setting and the pause state.
 */
using UnityEngine;

public class WorldAmbientSound : MonoBehaviour
{

	protected AudioSource myAudioSource;
	protected Transform myListener;
	protected float maxDistance;
	protected float nextUpdateTime = -1;

	void Start() {
		myAudioSource = gameObject.GetComponent<AudioSource>();
		myListener = GameObject.FindGameObjectWithTag("MainCamera").transform;
		maxDistance = myAudioSource.maxDistance;

		nextUpdateTime = TimeManager.Instance.MasterSource.TotalTime;
	}

	void Update() {
		myAudioSource.mute = GameAudioManager.Instance.SoundsEnabled == false || TimeManager.Instance.MasterSource.IsPaused == true;
		if (TimeManager.Instance.MasterSource.TotalTime > nextUpdateTime)
		{
			nextUpdateTime = TimeManager.Instance.MasterSource.TotalTime + 0.1f + Random.Range(0, 4) * 0.016f;
			// Squared distances are compared, which avoids a square root.
			float distance = Vector3.SqrMagnitude(myListener.position - transform.position);
			if (distance <= maxDistance * maxDistance)
			{
				if (myAudioSource.isPlaying == false)
				{
					myAudioSource.Play();
				}
			}
			else if (myAudioSource.isPlaying == true)
			{
				myAudioSource.Stop();
			}
		}
	}
}
