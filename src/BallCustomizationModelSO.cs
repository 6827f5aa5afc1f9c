/*
 * Data asset, created from the asset menu, that holds a ball's material, texture, tint, normal and
 * specular settings plus the UI group, preview rotation and icons used to show it as equipment.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "BallCustomizationModel", menuName = "BallCustomizationModel", order = 1101)]
public class BallCustomizationModelSO : ScriptableObject
{
    public Material material;
    public Texture mainTexture;
    public Color tint = Color.white;
    public Texture normal;
    public Color specular = Color.white;

    [Header("# UI")]
    public CharacterCustomizationModelSO.EquipmentUIGroups UIGroup;
    public Vector3 UiCustomRotation;
    public Sprite EquipIcon;
    public Sprite EquipIconTint;
    public Color EquipIconTintColor = Color.white;
}
