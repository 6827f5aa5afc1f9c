/*
 * Registers with StadiumPersonalization while enabled so it can be handed tint groups to apply.
 * For each configured entry it loads the source texture, channel mask and three tint colors into a
 * blit material. It then renders into a RenderTexture held by the destination material, creating
 * one on first use, and BlitAll also pushes that texture onto the listed renderers. BlitWithColors
 * does the same with explicit colors for every entry, builds its render texture directly, and
 * leaves the renderer list alone.
 */
using UnityEngine;
using System.Collections.Generic;

public class BlittableTexturesHolder : MonoBehaviour
{
    [System.Serializable]
    public class BlittableTextureData
    {
        /// <summary>
        /// Matched against a tint group's groupTag in BlitAll; a null tag means the entry takes the
        /// first tint group.
        /// </summary>
        public string blitGroupTag;
        public Texture2D source;
        public Texture2D mask;  
        public Material destinationMaterial;
        /// <summary>
        /// Shader property name used both on destinationMaterial and on each renderer's material in
        /// materialInstances.
        /// </summary>
        public string destinationTextureName;
        public Material blitMaterial;
        [SerializeField]
        public List<Renderer> materialInstances;
    }

    [SerializeField]
    public List<BlittableTextureData> allBlittableTextures;
    public bool inEditorBlit = false;

    void Start()
    {

    }

    /// <summary>
    /// Paired with OnDisable so the holder is registered only while enabled; with no
    /// StadiumPersonalization present, nothing is registered.
    /// </summary>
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

    public void BlitAll(List<StadiumPersonalization.StadiumConfiguration.RGBMaskTintGroup> tintGroups)
    {
        // A null or empty list returns before any texture is touched, so the last blit result
        // stays on the materials.
        if (tintGroups == null || tintGroups.Count == 0)
            return;
        
        for (int i = 0; i < allBlittableTextures.Count; ++i)
        {
            StadiumPersonalization.StadiumConfiguration.RGBMaskTintGroup tintGroup = null;

            // The first group whose tag equals the entry's tag wins. For example, tag "Roof"
            // against groups ["Seats", "Roof"] picks index 1, and a tag matching no group leaves
            // tintGroup null so the entry is skipped.
            if (allBlittableTextures[i].blitGroupTag != null)
            {
                for (int j = 0; j < tintGroups.Count; ++j)
                {
                    if ( allBlittableTextures[i].blitGroupTag.Equals(tintGroups[j].groupTag) )
                    {
                        tintGroup = tintGroups[j];
                        break;
                    }
                    
                }
            }
            else
                tintGroup = tintGroups[0];

            if (tintGroup == null)
                continue;

            allBlittableTextures[i].blitMaterial.SetTexture("_Texture", allBlittableTextures[i].source);
            allBlittableTextures[i].blitMaterial.SetTexture("_ChannelMask", allBlittableTextures[i].mask);
            allBlittableTextures[i].blitMaterial.SetColor("_Tint1", tintGroup.tint1);
            allBlittableTextures[i].blitMaterial.SetColor("_Tint2", tintGroup.tint2);
            allBlittableTextures[i].blitMaterial.SetColor("_Tint3", tintGroup.tint3);

            // The as-cast yields null when the property holds an ordinary texture or nothing. The
            // first blit therefore replaces it with a generated render texture, and later blits
            // reuse and overwrite that same one.
            var renTexture = allBlittableTextures[i].destinationMaterial.GetTexture(allBlittableTextures[i].destinationTextureName) as RenderTexture;
            if( renTexture == null ) 
            {
                // Only the source width and a name are passed to the generator, unlike
                // BlitWithColors, which sizes from both width and height.
                renTexture = Manager<RenderTextureGenerator>.Get().GenerateRenderTexture(allBlittableTextures[i].source.width, "EnvironmentRT");
                renTexture.wrapMode = allBlittableTextures[i].source.wrapMode;
                allBlittableTextures[i].destinationMaterial.SetTexture(allBlittableTextures[i].destinationTextureName, renTexture);
            }
            
            TextureBlitter.Blit(renTexture, allBlittableTextures[i].source, allBlittableTextures[i].blitMaterial, true);

            if (allBlittableTextures[i].materialInstances != null)
            {
                for (int j = 0; j < allBlittableTextures[i].materialInstances.Count; ++j)
                {
                    // Renderer.material gives each renderer its own material instance, so the
                    // texture is set per renderer rather than on a shared asset.
                    allBlittableTextures[i].materialInstances[j].material.SetTexture(allBlittableTextures[i].destinationTextureName, renTexture);
                }
            }
        }
    }

    /// <summary>
    /// Ignores blitGroupTag, so all entries get the same three colors, and no early return exists
    /// for an empty holder list.
    /// </summary>
    public void BlitWithColors(Color tint1, Color tint2, Color tint3)
    {
        for (int i = 0; i < allBlittableTextures.Count; ++i)
        {
            allBlittableTextures[i].blitMaterial.SetTexture("_Texture", allBlittableTextures[i].source);
            allBlittableTextures[i].blitMaterial.SetTexture("_ChannelMask", allBlittableTextures[i].mask);
            allBlittableTextures[i].blitMaterial.SetColor("_Tint1", tint1);
            allBlittableTextures[i].blitMaterial.SetColor("_Tint2", tint2);
            allBlittableTextures[i].blitMaterial.SetColor("_Tint3", tint3);

            var renTexture = allBlittableTextures[i].destinationMaterial.GetTexture(allBlittableTextures[i].destinationTextureName) as RenderTexture;
            if (renTexture == null)
            {
                // No depth buffer and mipmaps generated automatically after each render, so the
                // tinted result can be sampled at a distance.
                renTexture = new RenderTexture(allBlittableTextures[i].source.width, allBlittableTextures[i].source.height, 0, RenderTextureFormat.Default);
                renTexture.wrapMode = allBlittableTextures[i].source.wrapMode;
                renTexture.useMipMap = true;
                renTexture.autoGenerateMips = true;
                allBlittableTextures[i].destinationMaterial.SetTexture(allBlittableTextures[i].destinationTextureName, renTexture);
            }
            TextureBlitter.Blit(renTexture, allBlittableTextures[i].source, allBlittableTextures[i].blitMaterial, true);
        }
    }
}
