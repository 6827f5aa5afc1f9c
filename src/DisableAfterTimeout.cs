/*
 * Deactivates its GameObject once more than the Init timeout has passed since Init was called.
 */
using UnityEngine;

public class DisableAfterTimeout : MonoBehaviour
{
	private float timer;
	private float timeout;
	
	public void Init(float fTimeout)
	{
		timeout = fTimeout;
		timer = Time.time;
	}

	void Update()
	{
		if (Time.time - timer > timeout)
		{
			timer = -1;
			gameObject.SetActive(false);
		}
	}
}
