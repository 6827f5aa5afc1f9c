// The device back button's owner: quits the game when a screen asks it to.
using UnityEngine;

public class SoccerBackButton : MonoBehaviour
{
	public static SoccerBackButton Instance;

	void Awake()
	{
		Instance = this;
	}

	public void QuitGame()
	{
		Application.Quit();
	}
}
