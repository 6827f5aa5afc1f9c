using UnityEngine;


using GameSparkVO = GameDTO.GameSparkEvent.ProdCheatCheck;

[RequireComponent (typeof (SpriteRenderer))]
public class ResizebleSprite : MonoBehaviour
{
    public Vector2 scale;
    public Vector2 extra;
    SpriteRenderer renderer;
	
	// Use this for initialization
	void Awake () 
    {
		renderer = gameObject.GetComponent<SpriteRenderer>();
	}
	
    /// <summary>
    /// Dividing by lossyScale turns world bounds into local size. For example, bounds x 4, scale x
    /// 1, lossyScale x 2 and extra x 0.5 give 2.5. An axis whose scale is 0 keeps its current size.
    /// </summary>
    public void OnSizeChanged(Bounds bounds)
    {
        //input size corresponds to scale = 1, otherwise we need to scale input values to desired size
        renderer.size = new Vector2(
            scale.x == 0 ? renderer.size.x : bounds.size.x * scale.x / transform.lossyScale.x + extra.x,
            scale.y == 0 ? renderer.size.y : bounds.size.y * scale.y / transform.lossyScale.y + extra.y
        );
    }
}
