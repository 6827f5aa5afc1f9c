/*
 * Marks an object that StadiumPersonalization can customize and registers it with that manager
 * while enabled. ResetVertexColor overwrites chosen RGBA channels of every vertex color in the
 * object's mesh. OnConfigurationComplete hides its renderers on devices whose performance mark is
 * at or below toggleMark.
 */
using UnityEngine;

public class StadiumPersonalizationItem : MonoBehaviour
{
    public StadiumPersonalization.StadiumPersonalizationItemType stadiumPersonalizationItemType;

    public bool isOptional = false;

    public string changingTextureName; 

    //Vertex Custom stuff
    public bool useCustomVertexColor;
    public float[] vertexColorChannel = new float[4] { -1, -1, -1, -1 }; // -1 means mantain, not -1 then apply the corresponding color in the r g b a order

    /// <summary>
    /// With the default of -1, renderers are hidden only if the performance mark is -1 or lower.
    /// </summary>
    public float toggleMark = -1;

    Mesh currentMesh;
    Renderer[] renderers;

    void OnEnable()
    {
        var psm = Manager<StadiumPersonalization>.Get();
        if (psm != null)
            psm.Subscribe(this);
    }

    void OnDisable()
    {
        var psm = Manager<StadiumPersonalization>.Get();
        if (psm != null)
            psm.Unsubscribe(this);
    }

    public void ResetVertexColor()
    {
        // The object is made non-static before editing and static again only after a successful
        // write, so the early returns leave it non-static.
        gameObject.isStatic = false;

        if (!useCustomVertexColor)
            return;

        if (!(currentMesh != null))
        {
            if (!GetMesh())
                return;
        }

        var colorArray = currentMesh.colors;
        // A mesh without colors yields a shorter array; resizing pads it with default colors, so
        // channels left at -1 end up zero.
        System.Array.Resize(ref colorArray, currentMesh.vertexCount);

        for (int i = 0; i < currentMesh.vertexCount; i++)
        {
            // Only the first four entries are used. Example: {-1, -1, -1, 0.5} sets alpha to 0.5
            // and keeps red, green and blue.
            for (int j = 0; j < Mathf.Min(4, vertexColorChannel.Length); j++)
            {
                if (vertexColorChannel[j] != -1) 
                    colorArray[i][j] = vertexColorChannel[j];
            }
        }
        currentMesh.colors = colorArray;

        gameObject.isStatic = true;
    }

    bool GetMesh()
    {
        MeshFilter mf = gameObject.GetComponent<MeshFilter>();
        SkinnedMeshRenderer smr = gameObject.GetComponent<SkinnedMeshRenderer>();
        // MeshFilter.mesh returns a per-object copy; a skinned mesh is cloned and reassigned so
        // edits do not reach the shared asset.
        if (mf != null)
            currentMesh = mf.mesh;
        else
            if (smr != null)
            {
                currentMesh = UnityEngine.Object.Instantiate(smr.sharedMesh);
                smr.sharedMesh = currentMesh;
            }

        return currentMesh != null;
    }

    public void OnConfigurationComplete()
    {
        renderers = GetComponentsInChildren<Renderer>(true);
        bool shouldHide = Manager<DevicePerformanceEvaluator>.Get().GetPerformanceMark() <= toggleMark;
        for (int i = 0; i < renderers.Length; i++)
        {
            // Already disabled renderers stay disabled; this never re-enables any.
            renderers[i].enabled = !(shouldHide) && renderers[i].enabled;
        }
    }
}
