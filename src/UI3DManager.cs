/*
 * Keeps a static handle to the scene's UI3DManager, finding it in the scene when none is stored,
 * and switches lighting to the 3D scene state whenever a scene is shown.
 */
using Soccer.Lighting;
using UnityEngine;

public class UI3DManager : UI3DManagerBase 
{
	private static UI3DManager instance = null;
	void Awake()
	{
		instance = this;
		base.Awake();
	}

	protected void OnDestroy()
	{
		instance = null;
	}
	
	public static UI3DManager Get()
	{
		if (null == instance)
		{
			instance = GameObject.FindObjectOfType<UI3DManager>();
		}
		return instance;
	}

	public override void ShowScene( string sceneName, bool forceExit = false, bool dontPlayEnterAnimIfNoOtherSceneIsShowing = false )
	{
		base.ShowScene( sceneName, forceExit, dontPlayEnterAnimIfNoOtherSceneIsShowing );
		LightingManager.Instance.SetState( LightStates.Scene3D );
	}
}
