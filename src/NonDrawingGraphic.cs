using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Graphic that doesn't need to be rendered.  If present on a Graphic under a Mask, this graphic will cause the mask to mask it out.
/// </summary>
public class NonDrawingGraphic : Graphic
{
    /// <summary>
    /// Empty overrides mean this graphic never marks its material or mesh for rebuild, so it
    /// creates no draw work.
    /// </summary>
    public override void SetMaterialDirty() { }
    public override void SetVerticesDirty() { }

    /// Probably not necessary since the chain of calls `Rebuild()`->`UpdateGeometry()`->`DoMeshGeneration()`->`OnPopulateMesh()` won't happen；
    /// so here really just as a fail-safe.
    protected override void OnPopulateMesh(VertexHelper vh)
    {
        // Any mesh that does get built stays empty.
        vh.Clear();
    }
}
