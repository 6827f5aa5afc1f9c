/*
 * Stops and clears all child particle systems while UIRoot reports a panel or popup sibling index
 * above siblingIdx, and replays them once neither is. Awake caches the systems, including inactive
 * ones. Each frame, ForceUpdate acts only when the first system's playing state disagrees with the
 * wanted state.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIDisableFxForPanelOrPopup : MonoBehaviour 
{
	public int siblingIdx;
	public List<string> allowPanels;
	public List<string> allowPopups;

	private ParticleSystem[] fxList;

	void Awake()
	{
		fxList = GetComponentsInChildren<ParticleSystem>(true);
	}

	public void ForceUpdate(bool canPlay)
	{
		if(fxList[0].isPlaying && !canPlay)
		{
			for(int i = 0; i < fxList.Length; i++)
			{
				fxList[i].Stop();
				fxList[i].Clear();
			}
		}
		else if(!fxList[0].isPlaying && canPlay)
		{
			for(int i = 0; i < fxList.Length; i++)
			{
				fxList[i].Play();
			}
		}
	}

	void Update()
	{
		UIRoot root = UIRoot.Instance;

		bool hasPopup = root.SiblingIndexPopup > siblingIdx;
		bool hasPanel = root.SiblingIndexPanel > siblingIdx;

		bool canPlay = !(hasPopup || hasPanel);

		ForceUpdate(canPlay);
	}
}
