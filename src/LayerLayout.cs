using UnityEngine;

public class LayerLayout : MonoBehaviour
{
    public int layer;

    void OnEnable()
    {
        Manager<LayerLayoutManager>.GetOrCreate().AddLayerLayout(this);
    }

    void OnDisable()
    {
        if (Manager<LayerLayoutManager>.Get() != null)
            Manager<LayerLayoutManager>.Get().RemoveLayerLayout(this);
    }
}
