using System.Collections.Generic;
using UnityEngine;

public static class AssetsGPUPreloader
{
    private static readonly HashSet<Object> preloaded = new HashSet<Object>();

    public static void PreloadObject(GameObject go)
    {
        foreach (Renderer renderer in go.GetComponentsInChildren<Renderer>(true))
        {
            foreach (Material material in renderer.sharedMaterials)
            {
                if (material == null || !preloaded.Add(material))
                    continue;

                if (material.mainTexture != null)
                    preloaded.Add(material.mainTexture);
            }
        }
    }
}
