/*
 * Describes a currency icon as a sprite, a flag for whether a mask applies, and a size delta.
 */
using UnityEngine;

[System.Serializable]
public struct ShopCurrencyIcon
{
	[SerializeField]
	public Sprite sprite;

	[SerializeField]
	public bool useMask;

	[SerializeField]
	public Vector2 sizeDelta;
}
