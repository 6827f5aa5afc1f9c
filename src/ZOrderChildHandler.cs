/*
 * Keeps children ordered by an integer z-order and mirrors that order into their sibling indices;
 * children present at Awake count as order 0.
 */
using UnityEngine;
using System.Collections.Generic;
using DALTETEC.Core;

public class ZOrderChildHandler : MonoBehaviour {
	//children always start from 0
	private List<Tuple<int, Transform>> orderedChilds;

	void Awake() {
		orderedChilds = new List<Tuple<int, Transform>>();
		for (int i = 0; i < transform.childCount; i++) {
			orderedChilds.Add(new Tuple<int, Transform>(0, transform.GetChild(i)));
		}
	}

	/// <summary>
	/// Inserts before the first entry with a greater order, so equal orders go after existing ones:
	/// orders 0,0,2 plus a new 1 gives index 2.
	/// </summary>
	public void AddChild(Transform child, int zOrder) {
		int idx = 0;
		for (int i = 0; i < orderedChilds.Count; i++) {
			if (orderedChilds[i].First > zOrder) {
				idx = i;
				break;
			} else if (orderedChilds.Count == (i + 1)) {
				idx = orderedChilds.Count;
				break;
			}
		}
		orderedChilds.Insert(idx, new Tuple<int, Transform>(zOrder, child));
		child.SetParent(transform);
		child.SetSiblingIndex(idx);
	}

	/// <summary>
	/// Ignores children of other parents; a null nextParent leaves the transform parented here.
	/// </summary>
	public void RemoveChild(Transform child, Transform nextParent) {
		if (child.parent != this.transform) {
			return;
		}
		for (int i = 0; i < orderedChilds.Count; i++) {
			if(orderedChilds[i].Second == child) {
				orderedChilds.RemoveAt(i);
				break;
			}
		}
		if (nextParent != null) {
			child.SetParent(nextParent);
		}
	}
}
