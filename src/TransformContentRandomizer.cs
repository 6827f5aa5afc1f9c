/*
 * When children exist, keeps one randomly chosen child active and deactivates every other child.
 */
using UnityEngine;

public class TransformContentRandomizer : MonoBehaviour
{
	void Awake ()
	{
		int childCount = transform.childCount;

		if (childCount > 0)
		{
			int someChild = Random.Range (0, childCount);
			for(int i = 0; i < childCount; i++)
			{
				transform.GetChild(i).gameObject.SetActive(i == someChild);
			}
		}
	}

}
