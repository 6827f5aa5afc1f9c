/*
 * Pushes this renderer's material array onto each listed renderer as their shared materials, once
 * at Start and again whenever OnMaterialChanged is called. The renderer is looked up lazily, so
 * the call also works before Start.
 */
using System.Collections.Generic;
using UnityEngine;


[RequireComponent(typeof(Renderer))]
public class MaterialSharer : MonoBehaviour
{
	public List<Renderer> rendererToShareWith;

	Renderer myRenderer;

	void Start()
	{
		if(myRenderer == null)
		{
			Init();
		}
		OnMaterialChanged();
	}

	void Init()
	{
		myRenderer = GetComponent<Renderer>();
	}

	public void OnMaterialChanged()
	{
		if(myRenderer == null)
		{
			Init();
		}

		// Renderer.materials yields this renderer's instanced materials, so the targets end up
		// sharing those instances.
		Material[] mats = myRenderer.materials;

		if (rendererToShareWith == null || rendererToShareWith.Count == 0)
		{
			return;
		}


		for (int i = 0; i < rendererToShareWith.Count; i++)
		{
			rendererToShareWith[i].sharedMaterials = mats;
		}

	}
}
