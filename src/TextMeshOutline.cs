using UnityEngine;

[RequireComponent(typeof(TextMesh))]
public class TextMeshOutline : MonoBehaviour
{
    public float pixelSize = 1f;
    public Color outlineColor = Color.black;

    private TextMesh[] outlines;

    public void Setup(bool show)
    {
        TextMesh source = GetComponent<TextMesh>();
        if (outlines == null)
        {
            outlines = new TextMesh[8];
            for (int i = 0; i < outlines.Length; i++)
            {
                GameObject outline = new GameObject("outline");
                outline.transform.SetParent(transform, false);
                outlines[i] = outline.AddComponent<TextMesh>();
            }
        }

        for (int i = 0; i < outlines.Length; i++)
        {
            outlines[i].gameObject.SetActive(show);
            if (!show)
                continue;

            outlines[i].text = source.text;
            outlines[i].font = source.font;
            outlines[i].fontSize = source.fontSize;
            outlines[i].fontStyle = source.fontStyle;
            outlines[i].characterSize = source.characterSize;
            outlines[i].anchor = source.anchor;
            outlines[i].alignment = source.alignment;
            outlines[i].color = outlineColor;

            float angle = i * Mathf.PI / 4f;
            outlines[i].transform.localPosition = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0.01f) * (pixelSize * 0.01f);
        }
    }
}
