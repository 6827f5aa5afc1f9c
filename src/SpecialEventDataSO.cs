/*
 * Asset bundling the look of a special event: logo, pattern and ticket sprites, and colours for
 * text, badges, panels, lives, progress and the logo background. It also holds a logo prefab,
 * reward and presentation particle effect lists, a UI effect transform and a collect-popup flag.
 * It has no behaviour of its own; other code reads these fields.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "SpecialEventData", menuName = "SpecialEventData", order = 2000)]
public class SpecialEventDataSO : ScriptableObject {

	public Sprite Logo;
	public Texture2D LogoNormal;
	public Sprite Pattern;
	public Sprite Ticket;

	public Color[] badgeBgs;
	public Color Text1Color;
	public Color Text2Color;
	public Color TextOutline;
	public Color BadgeBgColor;
	public Color BadgeGradientColor;
	public Color BadgePatternColor;
	public Color BadgeOutlineColor;

	public Color PanelText1Color;
	public Color PanelText2Color;

	public Color LifeColor;
	public Color LifeBgColor;
	public Color LifeOutlineColor;
	public Color ProgressBgColor;
	public Color ProgressPlaceholderColor;
	public Color ProgressActiveColor;

	public Color LogoBgColor;

	public RectTransform cupSpriteLogoTransformPrefab;
	public List<Cup3D.ExternalCupEffects> rewardParticleEffects;
	public List<Cup3D.ExternalCupEffects> presentationParticleEffects;
	public Transform eventUIEffect;
	public bool showCollectPopup;
}
