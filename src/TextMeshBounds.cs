/*
 * Scales a TextMesh uniformly so its rendered size fits a bounds box, and runs in edit mode as
 * well. When the object is selected, the box is drawn as a green rectangle centered on the object.
 * Awake records the starting scale as a cap and fits once. With isDynamic on, Update fits again
 * whenever the text changes.
 */
using UnityEngine;
using System;


using GameSparkVO = GameDTO.GameSparkEvent.ProdCheatCheck;

[ExecuteInEditMode]
public class TextMeshBounds : MonoBehaviour
{
	public Vector2 bounds;
	public bool isDynamic = false;
	public bool fillBounds = false;
	private Renderer textRenderer;
	private TextMesh textMesh; 
	private String oldText;
	/// <summary>
	/// The larger of the starting x and y scale, set only in Awake; it caps the scale unless
	/// fillBounds is on.
	/// </summary>
	private float prevRatio;
	
	void OnDrawGizmosSelected()
	{
		Gizmos.color = new Color(0, 1, 0, 0.5f);
		Gizmos.DrawLine(transform.position + transform.right * 0.5f * bounds.x + transform.up * 0.5f * bounds.y, transform.position - transform.right * 0.5f * bounds.x + transform.up * 0.5f * bounds.y);
		Gizmos.DrawLine(transform.position - transform.right * 0.5f * bounds.x + transform.up * 0.5f * bounds.y, transform.position - transform.right * 0.5f * bounds.x - transform.up * 0.5f * bounds.y);
		Gizmos.DrawLine(transform.position - transform.right * 0.5f * bounds.x - transform.up * 0.5f * bounds.y, transform.position + transform.right * 0.5f * bounds.x - transform.up * 0.5f * bounds.y);
		Gizmos.DrawLine(transform.position + transform.right * 0.5f * bounds.x - transform.up * 0.5f * bounds.y, transform.position + transform.right * 0.5f * bounds.x + transform.up * 0.5f * bounds.y);
	}
	
	void Awake()
	{
		if(textRenderer == null)
		{
			textRenderer = gameObject.GetComponent<Renderer>();
		}
		if(textMesh == null)
		{
			textMesh = gameObject.GetComponent<TextMesh>();
		}
		
		oldText = textMesh.text;
		
		prevRatio = Mathf.Max(transform.localScale.x, transform.localScale.y);
		
		UpdateInBounds();
	}

	public void UpdateInBounds()
	{
		// Scale is reset to one first so the renderer size is measured unscaled.
		transform.localScale = Vector3.one;
		// Bounds (4, 1) with text of size 8 by 0.5 give min(0.5, 2) = 0.5, so the text is halved
		// to fit the width.
		float ratio = Mathf.Min(bounds.x / textRenderer.bounds.size.x, bounds.y / textRenderer.bounds.size.y);
		// Without fillBounds, text only shrinks below the starting scale and never grows past it;
		// with fillBounds it is scaled to the fit ratio even when that is larger.
		if (ratio < prevRatio || fillBounds)
			transform.localScale = Vector3.one * ratio;
		else
			transform.localScale = Vector3.one * prevRatio;
	}
	
	void Update()
	{
		if(isDynamic && oldText != textMesh.text)
		{
			UpdateInBounds();
			oldText = textMesh.text;
		}
	}
}
