/*
 * Gives static access to one overlay manager. Awake records it before the base setup, OnDestroy
 * clears it, and Get searches the scene when it is unset.
 */
using UnityEngine;

public class UI3DOverlayManager : UI3DManagerBase
{
	private static UI3DOverlayManager instance  = null;

	private void Awake()
	{
		instance = this;
		base.Awake();
	}

	protected void OnDestroy()
	{
        instance = null;
	}

	public static UI3DOverlayManager Get()
	{
		if(null == instance)
		{
			instance = (UI3DOverlayManager) FindObjectOfType<UI3DOverlayManager>();
		}
		return instance;
	}
}
