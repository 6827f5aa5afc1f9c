/*
 * Marks the client as Offgame when the waiting page is shown, and turns its spinner using the
 * angle shared through UIRoot.loadingRotZ.
 */
using UnityEngine;
using UnityEngine.UI;
using soccer;

public class UIWaitingPage : MonoBehaviour 
{
	public GameObject loadingIcon;

	private void Signal_OnShow(UIPage page)
	{ 
		ServerConnection.Instance.CurrentState = ClientState.Offgame;
	}

	private void Signal_OnHide(UIPage page)
	{

	}
	
	void Update() 
	{
		if (loadingIcon.activeInHierarchy)
		{
			UIRoot.loadingRotZ += (TimeManager.Instance.MasterSource.DeltaTime * 150f) % 360f;
			loadingIcon.transform.eulerAngles = new Vector3(0, 0, -UIRoot.loadingRotZ);
		}
	}
}
