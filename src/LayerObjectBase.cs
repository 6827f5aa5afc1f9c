using System;
using UnityEngine;

public abstract class LayerObject : MonoBehaviour
{
    public int layer;

    [NonSerialized]
    public bool visible = true;

    protected virtual void Awake()
    {
    }

    protected virtual void OnEnable()
    {
        Manager<LayerLayoutManager>.GetOrCreate().AddLayerObject(this);
    }

    protected virtual void OnDisable()
    {
        if (Manager<LayerLayoutManager>.Get() != null)
            Manager<LayerLayoutManager>.Get().RemoveLayerObject(this);
    }

    public void ToggleVisibility(bool isVisible)
    {
        this.visible = isVisible;
        OnToggleVisibility(isVisible);
    }

    public abstract void OnToggleVisibility(bool isVisible);
}
