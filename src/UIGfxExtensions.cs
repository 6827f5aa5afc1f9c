using UnityEngine;

/**
 * @attention Deprecated.
 * 
 * @class UIGfxExtensions.
 * 
 * Purpose: to control the appearance of GFX packages within the Shop Appearance page.
 * 
 */
public class UIGfxExtensions : MonoBehaviour
{
	/// <summary>
	/// GFX package objects for the appearance page; the class is marked deprecated.
	/// </summary>
	public GameObject[] gfxExtensions;
}
