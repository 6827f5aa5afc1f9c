/*
 * Animates a page change: it renders a snapshot of the screen, slides that snapshot out, and
 * slides the new content in from the opposite side. ChangePage runs one transition at a time. A
 * call made during a transition queues at most one more, which waits for the running coroutine and
 * then starts. Calls made while both are busy are dropped. onSetup fills in the new content after
 * the snapshot is taken, so the snapshot still shows the old page.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ContentPagerUI : MonoBehaviour
{
	public delegate void OnSetupPage();

	public RectTransform child;

	public RectTransform shadow;

	public RectTransform pivot;

	protected Canvas canvas;

	protected Camera camera;

	protected RectTransform rectTrans;

	protected Coroutine changingPage;

	protected Coroutine waitChanginPage;

	protected OnSetupPage onSetup;

	protected Texture2D tex;

	protected Rect screenRect;

	protected RenderTexture renderTex;

	protected int index;

	private void Awake()
	{
		rectTrans = GetComponent<RectTransform>();
		canvas = GameUtils.GetCanvas(rectTrans);
		camera = canvas.worldCamera;
		Vector3[] array = new Vector3[4];
		rectTrans.GetWorldCorners(array);
		for (int i = 0; i < 4; i++)
		{
			array[i] = camera.WorldToScreenPoint(array[i]);
		}
		// World corners come back as bottom-left, top-left, top-right, bottom-right, so width is
		// corner 2 minus corner 0 in x and height is corner 1 minus corner 0 in y.
		screenRect = new Rect(array[0].x, array[0].y, array[2].x - array[0].x, array[1].y - array[0].y);
		renderTex = new RenderTexture(Screen.width, Screen.height, 16);
	}

	public void ChangePage(OnSetupPage onSetup, int pos)
	{
		if (changingPage == null)
		{
			// Direction comes from comparing with the previous index: going from position 3 to 1
			// gives rightAnim true.
			changingPage = StartCoroutine(ChangePage(pos < index));
			this.onSetup = onSetup;
			index = pos;
		}
		else if (waitChanginPage == null)
		{
			waitChanginPage = StartCoroutine(ChangePageDelayed(onSetup, pos));
		}
	}

	private IEnumerator ChangePageDelayed(OnSetupPage onSetup, int pos)
	{
		yield return changingPage;
		changingPage = StartCoroutine(ChangePage(pos < index));
		this.onSetup = onSetup;
		index = pos;
		waitChanginPage = null;
	}

	private IEnumerator ChangePage(bool rightAnim)
	{
		yield return new WaitForEndOfFrame();
		camera.targetTexture = renderTex;
		camera.Render();
		camera.targetTexture = null;
		shadow.anchoredPosition = Vector2.zero;
		RectTransform shadowChildRect = shadow.GetChild(0).GetComponent<RectTransform>();
		RawImage shadowChildImg = shadow.GetChild(0).GetComponent<RawImage>();
		shadowChildRect.position = pivot.position;
		shadowChildRect.sizeDelta = new Vector2(pivot.rect.width, pivot.rect.height);
		shadowChildImg.texture = renderTex;
		shadowChildImg.color = Color.white;
		// With rightAnim the content starts one width to the left while the snapshot leaves to the
		// right; otherwise the sides are swapped.
		child.anchoredPosition = new Vector2((!rightAnim) ? rectTrans.rect.xMax : (0f - rectTrans.rect.xMax), 0f);
		if (onSetup != null)
		{
			onSetup();
		}
		yield return null;
		float duration = 0.25f;
		float t = duration;
		// t counts down from 0.25 seconds, so 1 - t/duration rises from 0 to 1 (Lerp clamps any
		// overshoot). The snapshot travels 1.1 widths to clear the view while the content lands at
		// zero.
		while (t >= 0f)
		{
			t -= Time.smoothDeltaTime;
			if (rightAnim)
			{
				shadow.anchoredPosition = Vector2.Lerp(Vector2.zero, new Vector2(rectTrans.rect.xMax * 1.1f, 0f), 1f - t / duration);
				child.anchoredPosition = Vector2.Lerp(new Vector2(0f - rectTrans.rect.xMax, 0f), Vector2.zero, 1f - t / duration);
			}
			else
			{
				shadow.anchoredPosition = Vector2.Lerp(Vector2.zero, new Vector2((0f - rectTrans.rect.xMax) * 1.1f, 0f), 1f - t / duration);
				child.anchoredPosition = Vector2.Lerp(new Vector2(rectTrans.rect.xMax, 0f), Vector2.zero, 1f - t / duration);
			}
			yield return null;
		}
		shadowChildImg.color = Color.clear;
		yield return null;
		changingPage = null;
	}
}
