// Copies a texture onto a render texture through a material; headless, it keeps the material's state and draws nothing.
using UnityEngine;

public static class TextureBlitter
{
	public static void Blit(RenderTexture destination, Texture2D source, Material material, bool discardPrevious)
	{
		Blit(destination, source, null, null, material, discardPrevious);
	}

	public static void Blit(RenderTexture destination, Texture2D source, Rect? destinationRect, Rect? sourceRect, Material material, bool discardPrevious)
	{
		if (destination == null)
			return;
		if (discardPrevious)
			destination.DiscardContents();
		if (material != null && source != null)
			material.SetTexture("_MainTex", source);
	}
}
