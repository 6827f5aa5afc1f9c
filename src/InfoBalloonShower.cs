using UnityEngine;

public class InfoBalloonShower : Manager<InfoBalloonShower>
{
    public InfoBalloonImage balloonPrefab;

    public InfoBalloonImage ShowUiInfoBalloon(string text, RectTransform anchor, Transform parent, Vector2 pivot, Vector2 offset, bool isUpsideDown)
    {
        InfoBalloonImage balloon = Instantiate(balloonPrefab, parent);
        RectTransform rect = balloon.GetComponent<RectTransform>();
        if (rect != null)
        {
            rect.pivot = pivot;
            rect.position = anchor.position;
            rect.anchoredPosition += offset;
        }
        balloon.gameObject.SetActive(true);
        balloon.Setup(text, isUpsideDown);
        return balloon;
    }
}
