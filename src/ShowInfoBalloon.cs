/*
 * Toggles a localized info balloon supplied by InfoBalloonShower. When shown, the balloon is
 * brought to the front, width-limited, and optionally set to hide after a duration. A handler on
 * its onDisable event resets the visible flag, so the next Toggle shows a new balloon instead of
 * hiding one that is already gone.
 */
using UnityEngine;


using GameSparkVO = GameDTO.GameSparkEvent.ProdCheatCheck;

public class ShowInfoBalloon : MonoBehaviour {

	public RectTransform anchor;
	public Transform parent;
	public Vector2 pivot;
	public Vector2 offset;
	public bool isUpsideDown;
	public string textId;
        /// <summary>
        /// -1 leaves the balloon up until Toggle is called again.
        /// </summary>
        public float duration = -1;
	public float maxWidth = -1;

	bool visible;
	InfoBalloonImage balloon;

	public void Toggle()
	{
		visible = !visible;
		// The text is looked up on every toggle, including the hiding one.
		string txt = LocalizationManager.Instance.GetLocaleString(textId);
		if(visible)
		{
			balloon = Manager<InfoBalloonShower>.Get().ShowUiInfoBalloon(txt, anchor, parent, pivot, offset, isUpsideDown);
			balloon.transform.SetAsLastSibling();
			balloon.SetMaxWidth(maxWidth);

			balloon.onDisable += OnBalloonDisable;

			if (duration != -1)
			{
				this.balloon.Hide(duration);
			}
		}
		else
		{
			// The handler is detached before this component hides the balloon itself.
			balloon.onDisable -= OnBalloonDisable;
			balloon.Hide(0f);
			balloon = null;
		}
	}
	
	void OnBalloonDisable(InfoBalloonImage ballon)
	{
		ballon.onDisable -= OnBalloonDisable;
		visible = false;
	}
}
