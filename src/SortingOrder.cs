/*
 * In Awake, copies the configured sorting layer name and order onto the MeshRenderer on the same
 * object, so that renderer sorts with these values.
 */
using UnityEngine;


using GameSparkVO = GameDTO.GameSparkEvent.ProdCheatCheck;

public class SortingOrder : MonoBehaviour
{

	public int SortingOrderNum;
	public string SortingLayerName = "Default";
	
	void Awake()
	{
		gameObject.GetComponent<MeshRenderer>().sortingLayerName = SortingLayerName;
		gameObject.GetComponent<MeshRenderer>().sortingOrder = SortingOrderNum;
	}
	
}
