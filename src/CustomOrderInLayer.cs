/*
 * Sets the MeshRenderer's sorting order from orderInLayer once, in Awake.
 */
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
public class CustomOrderInLayer : MonoBehaviour
{
	public int orderInLayer;

	private void Awake()
	{
		MeshRenderer component = GetComponent<MeshRenderer>();
		component.sortingOrder = orderInLayer;
	}
}
