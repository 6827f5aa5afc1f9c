// An outline for a TextMesh: copies of its text in the outline colour, offset around it by the outline size, behind it.
using System.Collections.Generic;
using UnityEngine;

public class TextMeshOutline : MonoBehaviour
{
	static readonly Vector2[] directions =
	{
		new Vector2(-1f, -1f), new Vector2(0f, -1f), new Vector2(1f, -1f), new Vector2(-1f, 0f),
		new Vector2(1f, 0f), new Vector2(-1f, 1f), new Vector2(0f, 1f), new Vector2(1f, 1f)
	};

	public float pixelSize = 1f;
	public Color outlineColor = Color.black;
	public float pixelsPerUnit = 100f;

	readonly List<TextMesh> copies = new List<TextMesh>();

	public void Setup(bool show)
	{
		TextMesh source = GetComponent<TextMesh>();
		while (copies.Count < directions.Length)
		{
			GameObject copy = new GameObject("outline");
			copy.transform.SetParent(transform, false);
			copies.Add(copy.AddComponent<TextMesh>());
		}

		for (int i = 0; i < copies.Count; i++)
		{
			TextMesh copy = copies[i];
			copy.gameObject.SetActive(show);
			if (!show)
				continue;

			copy.text = source.text;
			copy.font = source.font;
			copy.fontSize = source.fontSize;
			copy.fontStyle = source.fontStyle;
			copy.characterSize = source.characterSize;
			copy.lineSpacing = source.lineSpacing;
			copy.anchor = source.anchor;
			copy.alignment = source.alignment;
			copy.color = outlineColor;
			float offset = pixelSize / pixelsPerUnit;
			copy.transform.localPosition = new Vector3(directions[i].x * offset, directions[i].y * offset, 0.01f);
		}
	}
}
