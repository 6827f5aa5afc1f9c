// Shows info balloons: one balloon from a prefab, placed next to an anchor (above it, or below when upside down).
using UnityEngine;

public class InfoBalloonShower : Manager<InfoBalloonShower>
{
	public InfoBalloonImage balloonPrefab;
	public InfoBalloonImage balloonUpsideDownPrefab;

	private InfoBalloonImage balloon;
	private InfoBalloonImage balloonUpsideDown;

	public InfoBalloonImage ShowUiInfoBalloon(string text, RectTransform anchor, Transform parent, Vector2 pivot, Vector2 offset, bool isUpsideDown)
	{
		InfoBalloonImage shown = isUpsideDown ? balloonUpsideDown : balloon;
		if (shown == null)
		{
			shown = Instantiate(isUpsideDown ? balloonUpsideDownPrefab : balloonPrefab);
			if (isUpsideDown)
				balloonUpsideDown = shown;
			else
				balloon = shown;
		}

		shown.transform.SetParent(parent, false);
		shown.text.text = text;
		shown.bubble.pivot = pivot;
		shown.bubble.position = anchor.position;
		shown.bubble.anchoredPosition += offset;
		shown.gameObject.SetActive(true);
		return shown;
	}
}
