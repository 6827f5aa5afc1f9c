/*
 * Unity component that only holds inspector settings: a template model, name characters and
 * textures to replace with their replacements, and GUI sprites.
 */
using UnityEngine;

public class ItemModelGenerator : MonoBehaviour
{
    public CharacterCustomizationModelSO templateModel;
    public string nameCharsToBeReplaced;
    public string[] nameCharsToUse;
    public Texture[] nameCharsToUseFromTextureNames;
    public Texture textureToBeReplaced;
    public Texture[] texturesToUse;
    public Sprite[] guiSpriteToSet;
}
