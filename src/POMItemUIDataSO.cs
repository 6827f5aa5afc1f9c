/*
 * Holds the colors an item's UI uses for its texts, outlines, progress bar, strokes, backgrounds,
 * price underline and gradients, as an asset created from the Create menu.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "POMItemUiData", menuName = "POMItemUiData", order = 2000)]
public class POMItemUIDataSO : ScriptableObject
{
    public Color textsColor;

    
    public Color outlinesColor;

    
    public Color progressBarColor;

    
    public Color bottomStrokeColor;

    
    public Color strokeColor;

    
    public Color blackStrokeColor;


    public Color backgroundColor;


    public Color backgroundColor2;

    public Color priceUnderlineColor;

    
    public Color gradientColor;

    public Color insideGradientColor;

   
    public Color insideStrokeColor;
}
