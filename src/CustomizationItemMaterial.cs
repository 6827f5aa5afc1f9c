/*
 * Describes a material with its texture and colour, plus a second material, texture, rectangle and
 * colour parameter used for a blit.
 */
using UnityEngine;

public class CustomizationItemMaterial
{
    public Material materialReference;
    public string materialTextureName;
    public Texture textureReference;
    public Color color;

    public Material blitMaterialReference;
    public Texture blitTextureReference;
    public Rect blitRect;
    public string blitColorParameterName;
    public Color blitColor;
}
