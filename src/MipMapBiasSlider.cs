using UnityEngine;
using UnityEngine.Rendering;

public class MipMapBiasSlider : MonoBehaviour 
{
	public Texture texture;
	public float MipMapBias;
	private float oldMipMapBias;

	void Awake()
	{
	}

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () 
	{
		// The bias is written only on change. oldMipMapBias starts at 0, so a bias of 0 is never
		// pushed at startup.
		if (MipMapBias != oldMipMapBias)
		{
			texture.mipMapBias = MipMapBias;
			oldMipMapBias = MipMapBias;
		}
	}
}
