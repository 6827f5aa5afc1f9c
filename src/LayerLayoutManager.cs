/*
 * Hides layer objects that sit below the highest active layout layer. Layouts register and
 * unregister themselves here. Each change recomputes the top layer, and only when the top layer
 * moves are all objects rechecked and toggled. An object registered while the top is already above
 * it is hidden at once.
 */
using UnityEngine;
using System.Collections.Generic;


using GameSparkVO = GameDTO.GameSparkEvent.ProdCheatCheck;

public class LayerLayoutManager: Manager<LayerLayoutManager>
{
	private HashSet<LayerObject> activeObjects;
	private HashSet<LayerLayout> activeLayouts;
	/// <summary>
	/// Highest layer among active layouts; 0 when there are none.
	/// </summary>
	private int topLayerValue = 0;
	
	public void Awake()
	{
		this.activeObjects = new HashSet<LayerObject>();
		this.activeLayouts = new HashSet<LayerLayout>();
	}
	
	public void AddLayerObject(LayerObject layerObject)
	{
		this.activeObjects.Add(layerObject);
		
		// A new object at or above the top layer is left as it is; this call only hides.
		if (layerObject.layer < this.topLayerValue)
			layerObject.ToggleVisibility(false);
	}
	
	public void RemoveLayerObject(LayerObject layerObject)
	{
		this.activeObjects.Remove(layerObject);
	}
	
	public void AddLayerLayout(LayerLayout layerObject)
	{
		this.activeLayouts.Add(layerObject);
		
		if(this.ComputeMaxLayer())
			this.NotifyTopLayerChanged();
	}
	
	public void RemoveLayerLayout(LayerLayout layerObject)
	{
		this.activeLayouts.Remove(layerObject);

		if(this.ComputeMaxLayer())
			this.NotifyTopLayerChanged();
	}
	
	/**
	* returns if "topLayer" has changed
	*/
	public bool ComputeMaxLayer()
	{
		int oldValue = this.topLayerValue;
		
		// Starting from 0 means layouts with negative layers never pull the top below 0.
		this.topLayerValue = 0;
		
		foreach(LayerLayout layout in this.activeLayouts)
		{
			if(layout.layer > this.topLayerValue)
				this.topLayerValue = Mathf.Max(this.topLayerValue, layout.layer);
		}
		
		return oldValue != this.topLayerValue;
	}
	
	public void NotifyTopLayerChanged()
	{
		foreach(LayerObject layerObject in this.activeObjects)
		{
			// With layouts at 2 and 5 the top is 5, so an object at layer 3 is hidden; removing
			// the layout at 5 drops the top to 2 and makes it visible again.
			bool newLayerObjectVisibility = (layerObject.layer >= this.topLayerValue);
			
			if(layerObject.visible != newLayerObjectVisibility)
				layerObject.ToggleVisibility(newLayerObjectVisibility);
		}
	}
}
