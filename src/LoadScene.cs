using UnityEngine;
using UnityEngine.SceneManagement;


public class LoadScene : MonoBehaviour 
{
	// Use this for initialization
	void Start () 
	{
		// Loads build index 2 on top of the current scene instead of replacing it.
		Application.LoadLevelAdditive(2);
	}
	
	// Update is called once per frame
	void Update () 
	{
	}
}
