/*
 * Serializable pair of field-of-view values, one logical and one graphical.
 */
using UnityEngine;

[System.Serializable]
public struct FovSet
{
    public float logicalFov;
    public float graphicalFov;
}
