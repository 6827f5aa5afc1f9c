// Time effects component of the game object: gives the time source its effects act on (the master game time).
using UnityEngine;

public class InterpolatedTimeEffects : MonoBehaviour
{
	public TimeSource TimeSource
	{
		get { return TimeManager.Instance.MasterSource; }
	}
}
