/*
 * Reparents this object under one transform from a candidate list, then resets its local position,
 * rotation and scale to the configured offsets. Attach chooses the parent and AttachStep applies
 * it.
 */
using System.Collections.Generic;
using UnityEngine;

public class AttachableMesh : MonoBehaviour
{
	public string AccessoriesParentName;
	public Vector3 offsetPosition = Vector3.zero;
	public Vector3 offsetEulerAngles = Vector3.zero;
	public Vector3 localScale = Vector3.one;

	/// <summary>
	/// Returns true once a parent is used. With no parent name set, the first non-null entry wins;
	/// otherwise the first entry whose name exactly equals AccessoriesParentName (case-sensitive)
	/// wins. A null or empty list, or no match, returns false and leaves the transform untouched.
	/// </summary>
	public bool Attach(List<Transform> possibleParents)
	{
		if (possibleParents == null || possibleParents.Count <= 0)
		{
			return false;
		}
		if (string.IsNullOrEmpty(AccessoriesParentName))
		{
			for (int i = 0; i < possibleParents.Count; i++)
			{
				if (possibleParents[i] != null)
				{
					AttachStep(possibleParents[i]);
					return true;
				}
			}
		}
		else
		{
			for (int i = 0; i < possibleParents.Count; i++)
			{
				if (possibleParents[i] != null && AccessoriesParentName.Equals(possibleParents[i].name))
				{
					AttachStep(possibleParents[i]);
					return true;
				}
			}
		}
		return false;
	}

	void AttachStep(Transform parent)
	{

		transform.SetParent(parent);
		transform.localPosition = offsetPosition;
		transform.localEulerAngles = offsetEulerAngles;
		transform.localScale = localScale;
	}
}
