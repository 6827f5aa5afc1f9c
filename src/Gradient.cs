/*
 * Recolors a UI graphic's vertices with a two-color gradient along its height or width. ModifyMesh
 * finds the lowest and highest coordinate in the vertex stream and maps each vertex to 0 at the
 * low edge and 1 at the high edge. It subtracts Offset and then lerps from EndColor to StartColor,
 * so the low edge tends toward EndColor and the high edge toward StartColor.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[AddComponentMenu("UI/Effects/Gradient")]
public class Gradient : BaseMeshEffect
{
    [SerializeField]
    private Color32 StartColor = Color.white;

    [SerializeField]
    private Color32 EndColor = Color.black;

    [SerializeField]
    public Type GradientType;

    /// <summary>
    /// Subtracted from t before Color32.Lerp, which clamps t to 0..1, so positive values push
    /// colors toward EndColor.
    /// </summary>
    [SerializeField, Range(-1.5f, 1.5f)]
    public float Offset;

    public override void ModifyMesh(VertexHelper helper)
    {
        if (!IsActive() || helper.currentVertCount == 0)
        {
            return;
        }

        List<UIVertex> vertexList = new List<UIVertex>();
        helper.GetUIVertexStream(vertexList);
        int count = vertexList.Count;
        switch (GradientType)
        {
            case Type.Vertical:
                {
                    float bottomY = vertexList[0].position.y;
                    float topY = vertexList[0].position.y;
                    float y = 0;

                    // The scan is seeded with vertex 0 and covers the rest. Since bottomY never
                    // exceeds topY, a value cannot be both above one and below the other, so
                    // else-if misses nothing.
                    for (int i = count - 1; i >= 1; --i)
                    {
                        y = vertexList[i].position.y;
                        if (y > topY)
                        {
                            topY = y;
                        }
                        else if (y < bottomY)
                        {
                            bottomY = y;
                        }
                    }

                    // Reciprocal of the extent. For example, bottom -50 and top 50 give 0.01, so a
                    // vertex at y 0 gets t = 0.5 - Offset.
                    float uiElementHeight = 1 / (topY - bottomY);

                    UIVertex vertex;
                    vertex = new UIVertex();
                    // The stream repeats vertices per triangle but shares their positions, so its
                    // extents hold for the helper's own vertices colored here.
                    for (int i = 0; i < helper.currentVertCount; ++i)
                    {
                        helper.PopulateUIVertex(ref vertex, i);
                        vertex.color = Color32.Lerp(EndColor, StartColor, (vertex.position.y - bottomY) * uiElementHeight - Offset);
                        helper.SetUIVertex(vertex, i);
                    }
                    break;
                }
            case Type.Horizontal:
                {
                    // Same algorithm along x; the y names here stand for the left and right edges.
                    float bottomY = vertexList[0].position.x;
                    float topY = vertexList[0].position.x;
                    float y = 0;

                    for (int i = count - 1; i >= 1; --i)
                    {
                        y = vertexList[i].position.x;
                        if (y > topY)
                        {
                            topY = y;
                        }
                        else if (y < bottomY)
                        {
                            bottomY = y;
                        }
                    }

                    float uiElementHeight = 1 / (topY - bottomY);

                    UIVertex vertex;
                    vertex = new UIVertex();
                    for (int i = 0; i < helper.currentVertCount; ++i)
                    {
                        helper.PopulateUIVertex(ref vertex, i);
                        vertex.color = Color32.Lerp(EndColor, StartColor, (vertex.position.x - bottomY) * uiElementHeight - Offset);
                        helper.SetUIVertex(vertex, i);
                    }
                    break;
                }

            default:
                break;

        }
    }

    /// <summary>
    /// Vertical is value 0, so it is what a new component starts with.
    /// </summary>
    public enum Type
    {
        Vertical,
        Horizontal,
    }
}
