using UnityEngine;

/// <summary>
/// Destory object after.
/// </summary>
public class DestroyAfter : MonoBehaviour
{
	public float time = 1f;

	private void Start()
	{
		// Destruction is timed from Start, not from instantiation.
		Destroy (gameObject, time);
	}
}
