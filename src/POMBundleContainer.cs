// The root of a downloaded POM promo bundle: the header, the prize, the dividers' colours and, for each promo item, its icon and its content.
using System.Collections.Generic;
using UnityEngine;

public class POMBundleContainer : MonoBehaviour
{
	public GameObject header;
	public GameObject prize;
	public List<Sprite> itemsUIData;
	public List<GameObject> itemsCotent;
	public Color divider1Color;
	public Color divider2Color;
}
