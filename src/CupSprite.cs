/*
 * Shows one of several cup sprites on the attached Image and optionally places a logo instance
 * inside a container.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class CupSprite : MonoBehaviour {
	public RectTransform IconContainer;
	public Sprite[] cupSprites;

	private Image myImage;


	private void Initialize()
	{
		myImage = GetComponent<Image>();
	}

	/// <summary>
	/// Clamps cupValue into the array's range; 7 with 3 sprites shows index 2, and -1 shows index
	/// 0.
	/// </summary>
	public void Setup(int cupValue, RectTransform logoPrefab)
	{
		if(myImage == null){
			Initialize();
		}

		if(cupValue<0){
			cupValue=0;
		}

		if(cupValue>=cupSprites.Length){
			cupValue = cupSprites.Length-1;
		}

		myImage.sprite = cupSprites[cupValue];

		if(IconContainer != null && logoPrefab != null) {
			GameObject.Instantiate(logoPrefab, IconContainer);
		}
	}
}
