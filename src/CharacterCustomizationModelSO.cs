/*
 * Defines an asset that describes one customization item: the object name it applies to,
 * conditional alternative objects, material appearances, texture blit rules with position anchors,
 * needed and excluded objects, related models, an equipment icon and association tags. Most nested
 * classes offer a Clone that builds a new object, copying strings and value fields and recursing
 * into nested lists and sub-objects, while Unity assets such as materials and textures stay shared
 * by reference. The icon path is GenerateRenderTextureForIcon followed by BlitIconOnRenderTexture
 * on the texture it returned. Tag matching works on string hashes built lazily on first use, and
 * GetScore records its result for GetLastScore.
 */
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Makes the asset creatable from the editor's Create menu, where order positions the entry among
/// other menu items.
/// </summary>
[CreateAssetMenu(fileName = "CharacterCustomizationModel", menuName = "CharacterCustomizationModel", order = 1100)]
public class CharacterCustomizationModelSO : ScriptableObject
{
    public string GOName;

    /// <summary>
    /// Pairs a condition (one name, or a list of names combined as described by conditionRelation)
    /// with the object name GOName.
    /// </summary>
    [System.Serializable]
    public class GameObjectsRelation
    {
        public enum ConditionRelation
        {
            Single,
            And,
            Or
        }

        public ConditionRelation conditionRelation;
        public string conditionName;
        public List<string> conditionNames;
        public string GOName;

        public GameObjectsRelation() { }

        /// <summary>
        /// string.Copy throws on null, so GOName must be set before cloning, while a null
        /// conditionNames list simply stays null in the copy.
        /// </summary>
        public GameObjectsRelation Clone()
        {
            GameObjectsRelation relation = new GameObjectsRelation();
            relation.conditionRelation = conditionRelation;
            relation.conditionName = conditionName;
            if (conditionNames != null)
            {
                relation.conditionNames = new List<string>();
                for (int i = 0; i < conditionNames.Count; i++)
                {
                    relation.conditionNames.Add(string.Copy(conditionNames[i]));
                }
            }
            relation.GOName = string.Copy(GOName);
            return relation;
        }
    }

    public List<GameObjectsRelation> alternativeGOs;

    [SerializeField]
    public List<Appearance> AppearancesList;

    [SerializeField]
    public List<BlitRule> BlitRulesList;

    [SerializeField]
    public List<PositionAnchorRule> PositionAnchorRulesList;

    [System.Serializable]
    public class Appearance
    {
        public Material material;
        public Texture mainTexture;

        [System.Serializable]
        public class ShaderTextureDefinition
        {
            public string textureName;
            public Texture texture;

            public ShaderTextureDefinition(string textureName, Texture texture)
            {
                this.textureName = textureName;
                this.texture = texture;
            }
        }

        [SerializeField]
        public List<ShaderTextureDefinition> otherTextures;
        public bool setTint = true;
        public Color tint = Color.white;
        public Color specular = Color.white;
        public bool weatherAffected;
        public bool customWeatherData;
        public string defaultWeatherVariationsCategory;
        public List<WeatherManager.MaterialVariation> customWeatherVariations;

        public Appearance() { }

        /// <summary>
        /// Material, mainTexture and the textures inside otherTextures are copied as references, so
        /// the clone points at the same Unity assets; only the lists and their entry objects are
        /// new.
        /// </summary>
        public Appearance Clone()
        {
            Appearance appearance = new Appearance();
            appearance.material = material;
            appearance.mainTexture = mainTexture;
            if (otherTextures != null)
            {
                appearance.otherTextures = new List<ShaderTextureDefinition>();
                for(int i = 0; i < otherTextures.Count; i++)
                {
                    appearance.otherTextures.Add(new ShaderTextureDefinition(string.Copy(otherTextures[i].textureName), otherTextures[i].texture));
                }
            }
            appearance.setTint = setTint;
            appearance.tint = tint;
            appearance.specular = specular;
            appearance.weatherAffected = weatherAffected;
            appearance.customWeatherData = customWeatherData;
            appearance.defaultWeatherVariationsCategory = defaultWeatherVariationsCategory;
            if(customWeatherVariations != null)
            {
                appearance.customWeatherVariations = new List<WeatherManager.MaterialVariation>();
                for (int i = 0; i < customWeatherVariations.Count; i++)
                {
                    // Each weather variation is cloned through its own Clone, so editing the
                    // copy's variations leaves this appearance untouched.
                    appearance.customWeatherVariations.Add(customWeatherVariations[i].Clone());
                }
            }
            return appearance;
        }
    }

    /// <summary>
    /// Lists of object-name alternatives for items that must be present; excludedObjects uses the
    /// same shape for items that must be absent.
    /// </summary>
    [SerializeField]
    public List<GOAlternatives> neededObjects;

    [SerializeField]
    public List<GOAlternatives> excludedObjects;

    [SerializeField]
    public List<string> runtimeMaterialSharingGOs;

    [System.Serializable]
    public class GOAlternatives
    {
        [SerializeField]
        public List<string> GONames;
        [SerializeField]
        public List<string> equippedItems;
        [SerializeField]
        public List<string> equippedTypes;

        public GOAlternatives() { }

        /// <summary>
        /// Unlike the other Clone methods, this one keeps null entries as null instead of passing
        /// them to string.Copy, so the copied lists keep the same length and indices as the
        /// originals.
        /// </summary>
        public GOAlternatives Clone()
        {
            GOAlternatives alternatives = new GOAlternatives();
            if (GONames != null)
            {
                alternatives.GONames = new List<string>();
                for(int i = 0; i < GONames.Count; i++)
                {
                    if (GONames[i] != null) alternatives.GONames.Add(string.Copy(GONames[i]));
                    else alternatives.GONames.Add(null);
                }
            }
            if(equippedItems != null)
            {
                alternatives.equippedItems = new List<string>();
                for (int i = 0; i < equippedItems.Count; i++)
                {
                    if (equippedItems[i] != null) alternatives.equippedItems.Add(string.Copy(equippedItems[i]));
                    else alternatives.equippedItems.Add(null);
                }
            }

            if (equippedTypes != null)
            {
                alternatives.equippedTypes = new List<string>();
                for (int i = 0; i < equippedTypes.Count; i++)
                {
                    if (equippedTypes[i] != null) alternatives.equippedTypes.Add(string.Copy(equippedTypes[i]));
                    else alternatives.equippedTypes.Add(null);
                }
            }

            return alternatives;
        }
    }

    [System.Serializable]
    public class BlitRule
    {
        [System.Serializable]
        public class BlitInstance
        {
            public string goName;
            public int destMaterialIdx;

            public string destMaterialTextureName;

            public bool useSpecificDestRect;
            public Rect instanceSpecificBlitRect;

            public BlitInstance() { }

            /// <summary>
            /// goName and destMaterialTextureName must be non-null here, because string.Copy
            /// rejects null.
            /// </summary>
            public BlitInstance Clone()
            {
                return new BlitInstance
                {
                    goName = string.Copy(goName),
                    destMaterialIdx = destMaterialIdx,
                    destMaterialTextureName = string.Copy(destMaterialTextureName),
                    useSpecificDestRect = useSpecificDestRect,
                    instanceSpecificBlitRect = instanceSpecificBlitRect.Clone(),
                };
            }
        }

        public List<BlitInstance> blitInstances;

        public bool attachToPosition;
        public string positionAnchorRuleTag;
        public Vector2 positionAnchorPivot;

        public Material blitMaterial;
        public Texture2D blitTexture;

        public bool customRects;
        public Rect destRect;
        public Rect sourceRect;

        public enum ParameterType
        {
            Color,
            Float,
            Int,
            Texture
        }

        [System.Serializable]
        public class CustomParameter
        {
            public string name;
            public ParameterType type;
            public Color myColor;
            public float myFloat;
            public int myInt;
            public Texture myTexture;

            public CustomParameter() { }

            public CustomParameter Clone()
            {
                return new CustomParameter
                {
                    name = string.Copy(name),
                    type = type,
                    myColor = new Color(myColor.r, myColor.g, myColor.b, myColor.a),
                    myFloat = myFloat,
                    myInt = myInt,
                    myTexture = myTexture,
                };
            }
        }

        public List<CustomParameter> customParameters;

        public Color tint = Color.white;
        public Color specular = Color.white;
        public int blitPriority;
        public int ruleGroupId;
        public int renderTextureMinSquare;
        public int renderTextureGeneratorGroupId;
        public bool writeText;
        public int writeInstanceRef;
        public TextToTexture.TextRenderPosition textPosition;
        public TextToTexture.TextRenderDefinition textDefinition;
        public int tabIdInInspector;

        public BlitRule() { }

        public BlitRule Clone()
        {
            BlitRule rule = new BlitRule();

            // A null blitInstances list stays null in the copy rather than becoming an empty list,
            // and the same holds for customParameters below.
            if (blitInstances != null)
            {
                rule.blitInstances = new List<BlitInstance>();
                for(int i = 0; i < blitInstances.Count; i++)
                {
                    rule.blitInstances.Add(blitInstances[i].Clone());
                }
            }

            rule.attachToPosition = attachToPosition;
            // Only this tag is guarded against null; when it is null the copy's tag is left at its
            // default of null.
            if (positionAnchorRuleTag != null)
            {
                rule.positionAnchorRuleTag = string.Copy(positionAnchorRuleTag);
            }
            rule.positionAnchorPivot = new Vector2(positionAnchorPivot.x, positionAnchorPivot.y);

            rule.blitMaterial = blitMaterial;
            rule.blitTexture = blitTexture;

            rule.customRects = customRects;
            rule.destRect = destRect.Clone();
            rule.sourceRect = sourceRect.Clone();

            if(customParameters != null)
            {
                rule.customParameters = new List<CustomParameter>();
                for(int i = 0; i < customParameters.Count; i++)
                {
                    rule.customParameters.Add(customParameters[i].Clone());
                }
            }

            rule.tint = new Color(tint.r, tint.g, tint.b, tint.a);
            rule.specular = new Color(specular.r, specular.g, specular.b, specular.a);

            rule.blitPriority = blitPriority;
            rule.ruleGroupId = ruleGroupId;
            rule.renderTextureMinSquare = renderTextureMinSquare;
            rule.renderTextureGeneratorGroupId = renderTextureGeneratorGroupId;
            rule.writeText = writeText;
            rule.writeInstanceRef = writeInstanceRef;
            // textPosition and textDefinition are cloned only when present, so a rule without text
            // settings yields a copy whose fields are also null.
            if (textPosition != null)
            {
                rule.textPosition = textPosition.Clone();
            }
            if (textDefinition != null)
            {
                rule.textDefinition = textDefinition.Clone();
            }

            return rule;
        }
    }

    [System.Serializable]
    public class PositionAnchorRule
    {
        public string ruleTag;
        public BlitRule.BlitInstance blitInstance;
        public Vector2 blitRectCenter;
        public float blitRectScaleFactor;

        public PositionAnchorRule() { }

        /// <summary>
        /// Both ruleTag and blitInstance must be non-null, since one goes to string.Copy and the
        /// other is dereferenced for its Clone.
        /// </summary>
        public PositionAnchorRule Clone()
        {
            return new PositionAnchorRule
            {
                ruleTag = string.Copy(ruleTag),
                blitInstance = blitInstance.Clone(),
                blitRectCenter = new Vector2(blitRectCenter.x, blitRectCenter.y),
                blitRectScaleFactor = blitRectScaleFactor,
            };
        }
    }

    [SerializeField]
    public List<RelatedModelSpecs> RelatedModelSpecsList;

    [System.Serializable]
    public class RelatedModelSpecs
    {
        public string RelatedGOName;
        [SerializeField]
        public List<Appearance> AppearancesList;

        public RelatedModelSpecs() { }

        /// <summary>
        /// RelatedGOName must be set, and each appearance is deep-cloned through Appearance.Clone.
        /// </summary>
        public RelatedModelSpecs Clone()
        {
            RelatedModelSpecs specs = new RelatedModelSpecs();
            specs.RelatedGOName = string.Copy(RelatedGOName);
            if (AppearancesList != null)
            {
                specs.AppearancesList = new List<Appearance>();
                for (int i = 0; i < AppearancesList.Count; i++)
                {
                    specs.AppearancesList.Add(AppearancesList[i].Clone());
                }
            }
            return specs;
        }
    }

    public bool blitIcon;
    public Sprite EquipIcon;
    public Texture2D EquipIconTexture;
    public Texture2D EquipIconMask;
    public Material EquipIconBlitMaterial;
    public Color EquipIconBlitTint01;
    public Color EquipIconBlitTint02;
    public Color EquipIconBlitTint03;
    public Sprite EquipIconTint;
    public bool useIconTintSize;
    public bool useIconTintColor;
    public Color EquipIconTintColor = Color.white;

    public List<string> unequipWhenManuallyEquipped;

    public List<string> associationTags;
    /// <summary>
    /// Private and not serialized by Unity, so this cache of tag hashes starts out null and is
    /// filled by BuildAssociationTagsHashesList.
    /// </summary>
    private List<int> associationTagHashes;
    /// <summary>
    /// Holds the value returned by the most recent GetScore call and is read back by GetLastScore.
    /// </summary>
    private int tagHashesLastScore;

    public bool unavailableIfOfficialKitEquipped;
    public string officialKitTag;
    public Sprite officialKitSprite;
    /// <summary>
    /// The value -1 marks a hash that has not been computed yet; GetOfficialKitHash replaces it on
    /// first use when a tag exists.
    /// </summary>
    private int officialKitHash = -1;

    public enum EquipmentUICategories
    {
        style,
        outfit,
        addon,
        /// <summary>
        /// appereance is an alias that shares the value of style, so both names compare equal.
        /// </summary>
        appereance = style
    }

    public enum EquipmentUIGroups
    {
        skins,
        hairs,
        beards,
        shirts,
        trousers,
        shoes,
        socks,
        gloves,
        tattoos,
        misc,
        badges
    }

    /// <summary>
    /// Sizes the texture to the icon texture with no depth buffer, which is what
    /// BlitIconOnRenderTexture checks for; it returns null when icon blitting is off or no icon
    /// texture is set, and the caller owns the new texture.
    /// </summary>
    public RenderTexture GenerateRenderTextureForIcon()
    {
        if (!blitIcon || EquipIconTexture == null) return null;

        return new RenderTexture(EquipIconTexture.width, EquipIconTexture.height, 0);
    }

    public bool BlitIconOnRenderTexture(RenderTexture renderTexture)
    {
        // Fails without drawing when any input is missing or the target size differs from the icon
        // texture, for example a 256x256 target against a 128x128 icon returns false.
        if (!blitIcon || EquipIconTexture == null || EquipIconMask == null || EquipIconBlitMaterial == null || renderTexture == null 
            || (renderTexture.width != EquipIconTexture.width || renderTexture.height != EquipIconTexture.height)) return false;

        // These values are written into EquipIconBlitMaterial itself, so they remain on that
        // material after the call.
        EquipIconBlitMaterial.SetTexture("_Texture", EquipIconTexture);
        EquipIconBlitMaterial.SetTexture("_ChannelMask", EquipIconMask);

        EquipIconBlitMaterial.SetColor("_Tint1", EquipIconBlitTint01);
        EquipIconBlitMaterial.SetColor("_Tint2", EquipIconBlitTint02);
        EquipIconBlitMaterial.SetColor("_Tint3", EquipIconBlitTint03);

        TextureBlitter.Blit(renderTexture, EquipIconTexture, EquipIconBlitMaterial, true);

        return true;
    }

    /// <summary>
    /// Builds the list once: with three tags the first call adds three hashes, and later calls see
    /// matching counts and return early.
    /// </summary>
    public void BuildAssociationTagsHashesList()
    {
        if(associationTagHashes == null)
        {
            associationTagHashes = new List<int>();
        }

        if(associationTagHashes.Count == associationTags.Count)
        {
            return;
        }

        for(int i = 0; i < associationTags.Count; i++)
        {
            associationTagHashes.Add(associationTags[i].GetHashCode());
        }
    }

    public int GetOfficialKitHash()
    {
        // When officialKitTag is null or empty the hash stays -1, so an item without a kit reports
        // -1.
        if(officialKitHash == -1 && !string.IsNullOrEmpty(officialKitTag))
        {
            officialKitHash = officialKitTag.GetHashCode();
        }

        return officialKitHash;
    }

    /// <summary>
    /// Counts how many of this item's tag hashes appear in tagHashes, for example own hashes {A, B,
    /// C} against {B, C, D} gives 2; duplicate tags in associationTags are counted once each.
    /// </summary>
    public int GetScore(List<int> tagHashes)
    {
        BuildAssociationTagsHashesList();
        int score = 0;
        for(int i = 0; i < associationTagHashes.Count; i++)
        {
            if(tagHashes.Contains(associationTagHashes[i]))
            {
                score++;
            }
        }
        return (tagHashesLastScore = score);
    }

    public int GetLastScore()
    {
        return tagHashesLastScore;
    }
    
    /// <summary>
    /// Returns the cached list itself, not a copy, so changes made by the caller also change later
    /// scores.
    /// </summary>
    public List<int> GetAssociationTagHashes()
    {
        BuildAssociationTagsHashesList();
        return associationTagHashes;
    }

    /// <summary>
    /// Merges this item's tag hashes into tagHashes, skipping any already present, so adding {A, B}
    /// to {B, C} yields {B, C, A}.
    /// </summary>
    public void AddTagHashes(ref List<int> tagHashes)
    {
        BuildAssociationTagsHashesList();
        for(int i = 0; i < associationTagHashes.Count; i++)
        {
            if(!tagHashes.Contains(associationTagHashes[i]))
            {
                tagHashes.Add(associationTagHashes[i]);
            }
        }
    }

    public bool HasOfficialKit()
    {
        return (!string.IsNullOrEmpty(officialKitTag));
    }

    /// <summary>
    /// Compares against the lazily computed hash, so an item with no official kit matches the value
    /// -1.
    /// </summary>
    public bool IsOfOfficialKit(int officialKitHash)
    {
        return (GetOfficialKitHash() == officialKitHash);
    }
}
