/*
 * Copies this object's layer onto every descendant by recursing depth-first through the child
 * hierarchy when AutoLayer is called.
 */
using UnityEngine;

public class AutoLayerChilds : MonoBehaviour
{
	public void AutoLayer()
	{
		int layer = gameObject.layer;
		ChangeLayer(transform, layer);
	}

	private void ChangeLayer(Transform baseTrans, int layer)
	{
		baseTrans.gameObject.layer = layer;
		for (int i = 0; i < baseTrans.childCount; i++)
		{
			ChangeLayer(baseTrans.GetChild(i), layer);
		}
	}
}
