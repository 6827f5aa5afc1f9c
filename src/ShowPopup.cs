/*
 * Forwards a popup name to UIManager.PushPopup through a public one-argument method, the form a
 * UnityEvent set in the inspector can call.
 */
using UnityEngine;


using GameSparkVO = GameDTO.GameSparkEvent.ProdCheatCheck;

public class ShowPopup : MonoBehaviour {
	
	public void PushPopup(string name)
	{
		Manager<UIManager>.Get().PushPopup(name);
	}
}
