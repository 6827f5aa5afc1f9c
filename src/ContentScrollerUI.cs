/*
 * Shows a list of BallObj in rows of three inside a vertical scroller that recycles a fixed pool
 * of row objects. Init sizes the pool to one row more than fits in the view. Setup takes the list
 * and resets the scroll bounds. If the pool is not shown yet, a coroutine reveals the rows one per
 * frame behind a loading view. Update handles the finger-0 drag, release inertia and spring-back
 * past the ends. It then places each pool row and refreshes its three items only when the data row
 * it stands for changes.
 */
using System.Collections;
using System.Collections.Generic;
using Soccer;
using UnityEngine;
using UnityEngine.UI;

public class ContentScrollerUI : MonoBehaviour
{
	public GameObject prefab;

	public GameObject loadingView;

	public Scrollbar scrollBar;

	public Canvas canvas;

	protected RectTransform trans;

	protected CanvasGroup canvasGroup;

	protected List<GameObject> pool;

	protected List<BallObj> balls;

	protected Camera camera;

	protected Vector2 scrollStartPos;

	protected bool flying;

	protected float flyingStartDelta;

	protected float inverseScrollFactor;

	protected float scrollStartTime;

	protected float inititalScrollDelta;

	/// <summary>
	/// Scroll offset in canvas units: 0 is the top and fullScroll the bottom, and a drag may go 140
	/// past either end.
	/// </summary>
	protected float scrollDelta;

	protected float scrollXDelta;

	protected float maxScroll;

	protected float minScroll;

	protected float fullScroll;

	protected float scrollInertia;

	protected float childHeight;

	protected float scrollerHeight;

	protected int maxNeededChild;

	protected int indexOver;

	protected int lastIndexOver;

	protected int indexOverTimes;

	/// <summary>
	/// The data row each pool slot last showed; -1 forces that slot to reload its items on the next
	/// layout pass.
	/// </summary>
	protected int[] indexesLast;

	protected int childCount;

	protected bool hasToUpdate;

	protected bool inited;

	protected bool eventCalled;

	protected int scrollTouchIndex = -1;

	protected Vector2 mousePosInRect;

	public void Setup(List<BallObj> balls, float waitAmount)
	{
		if (!inited)
		{
			Init();
		}
		this.balls = balls;
		// Rows of three, rounded up: for example, 7 balls give 3 rows.
		childCount = Mathf.CeilToInt((float)balls.Count / 3f);
		// If the pool is already visible, only the cached rows are cleared, so the next Update
		// redraws them; otherwise the reveal coroutine restarts.
		if (pool[0].activeInHierarchy)
		{
			for (int i = 0; i < maxNeededChild; i++)
			{
				indexesLast[i] = -1;
			}
		}
		else
		{
			StopAllCoroutines();
			StartCoroutine(SetupInternal(waitAmount));
		}
		// The handle shrinks as the list grows: 1 ball gives size 1, 100 or more give 0, and 50
		// gives about 0.505.
		scrollBar.size = 1f - Mathf.InverseLerp(1f, 100f, balls.Count);
		flying = false;
		scrollTouchIndex = -1;
		inititalScrollDelta = 0f;
		scrollDelta = 0f;
		scrollInertia = 0f;
		flying = false;
		hasToUpdate = true;
		// The scrollable length is every row but the first, times the row height. If that is not
		// more than one row, it becomes 0 and the list cannot scroll. For example, 3 rows of 200
		// give 400, which is kept, while 2 rows give 200, which becomes 0.
		fullScroll = Mathf.Clamp((float)(childCount - 1) * childHeight, 0f, 2.14748365E+09f);
		fullScroll = ((!(fullScroll > childHeight)) ? 0f : fullScroll);
		maxScroll = fullScroll + 140f;
		minScroll = -140f;
	}

	public void UpdateAllChildren()
	{
		for (int i = 0; i < maxNeededChild; i++)
		{
			indexesLast[i] = -1;
		}
		hasToUpdate = true;
	}

	public void DisableAllChildren()
	{
		StopAllCoroutines();
		for (int i = 0; i < maxNeededChild; i++)
		{
			GameObject gameObject = pool[i];
			gameObject.SetActive(value: false);
		}
		loadingView.SetActive(value: true);
	}

	private void Start()
	{
		if (!inited)
		{
			Init();
		}
	}

	private void Init()
	{
		trans = GetComponent<RectTransform>();
		canvasGroup = GetComponent<CanvasGroup>();
		canvasGroup.interactable = true;
		canvas = GameUtils.GetCanvas(trans);
		camera = canvas.worldCamera;
		childHeight = prefab.GetComponent<RectTransform>().sizeDelta.y;
		Vector3[] array = new Vector3[4];
		trans.GetLocalCorners(array);
		scrollerHeight = array[1].y - array[0].y;
		// One row more than fits, so partly shown rows at both edges are covered: a view 1000 high
		// with rows of 300 gives ceil(3.33) + 1 = 5.
		maxNeededChild = Mathf.CeilToInt(scrollerHeight / childHeight) + 1;
		pool = new List<GameObject>();
		indexesLast = new int[maxNeededChild];
		// Converts finger travel in screen pixels into canvas units.
		inverseScrollFactor = 1f / canvas.scaleFactor;
		for (int i = 0; i < maxNeededChild; i++)
		{
			GameObject gameObject = Object.Instantiate(prefab, base.transform);
			// Slot i starts at -(i + 0.5) * childHeight, so the rows stack downward from the top.
			gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, (0f - childHeight) * (float)i - childHeight * 0.5f);
			gameObject.gameObject.SetActive(value: false);
			pool.Add(gameObject);
			indexesLast[i] = -1;
		}
		inited = true;
	}

	public void OnEvent(bool down)
	{
		eventCalled = down;
	}

	private void Update()
	{
		for (int i = 0; i < Input.touchCount; i++)
		{
			Touch touch = Input.GetTouch(i);
			// Only finger ids 0 to 3 are read, and only finger 0 can start a scroll, and only
			// while OnEvent has reported a press.
			if (touch.fingerId < 0 || touch.fingerId >= 4)
			{
				continue;
			}
			switch (touch.phase)
			{
			case TouchPhase.Began:
			{
				if (scrollTouchIndex != -1 || touch.fingerId != 0 || !eventCalled)
				{
					break;
				}
				RectTransformUtility.ScreenPointToLocalPointInRectangle(trans, touch.position, camera, out mousePosInRect);
				Vector2 vector = Rect.PointToNormalized(trans.rect, mousePosInRect);
				// PointToNormalized clamps, so a touch outside the rect lands on 0 or 1. That
				// makes Update return for this frame, which skips the later touches and the
				// layout.
				if (vector.y == 0f || vector.x == 0f || vector.y == 1f || vector.x == 1f)
				{
					return;
				}
				startScroll(touch.position);
				scrollTouchIndex = touch.fingerId;
				canvasGroup.interactable = true;
				break;
			}
			case TouchPhase.Moved:
			case TouchPhase.Stationary:
				if (touch.fingerId == scrollTouchIndex)
				{
					updateScroll(touch.position);
				}
				break;
			case TouchPhase.Ended:
			case TouchPhase.Canceled:
				if (touch.fingerId == scrollTouchIndex)
				{
					updateScroll(touch.position);
					if (scrollTouchIndex > -1)
					{
						endScroll(touch.position);
					}
					canvasGroup.interactable = true;
				}
				break;
			}
		}
		// With no finger down, inertia loses 5% each frame. It stops once it falls to 2 times the
		// canvas scale or less, or once the offset leaves the overscroll bounds. When not flying,
		// an overscrolled list moves back toward the nearer end at three rows per second.
		if (scrollTouchIndex <= -1)
		{
			if (flying)
			{
				if (scrollDelta > maxScroll || scrollDelta < minScroll || flyingStartDelta > fullScroll || flyingStartDelta < 0f)
				{
					flying = false;
				}
				else
				{
					scrollInertia *= 0.95f;
					if (Mathf.Abs(scrollInertia) > 2f * canvas.scaleFactor)
					{
						scrollDelta += scrollInertia;
					}
					else
					{
						flying = false;
					}
				}
			}
			else if (scrollDelta > fullScroll)
			{
				scrollDelta = Mathf.MoveTowards(scrollDelta, fullScroll, Time.deltaTime * childHeight * 3f);
			}
			else if (scrollDelta < 0f)
			{
				scrollDelta = Mathf.MoveTowards(scrollDelta, 0f, Time.deltaTime * childHeight * 3f);
			}
			else if (hasToUpdate)
			{
				hasToUpdate = false;
			}
			else if (Mathf.Abs(scrollXDelta) <= 1f)
			{
				scrollXDelta = 0f;
				return;
			}
		}
		// scrollXDelta eases toward 0, which plays the horizontal slide-in that SetupInternal
		// starts.
		scrollXDelta = Mathf.Lerp(scrollXDelta, 0f, Time.smoothDeltaTime * 8f);
		scrollBar.value = 1f - Mathf.InverseLerp(0f, fullScroll, scrollDelta);
		lastIndexOver = indexOver;
		// indexOver is one less than the number of whole rows scrolled past, never below -1.
		// indexOverTimes counts how many full pool cycles have gone by.
		indexOver = Mathf.Max(Mathf.FloorToInt(scrollDelta / childHeight) - 1, -1);
		indexOverTimes = Mathf.Clamp(Mathf.FloorToInt((float)indexOver / (float)maxNeededChild), 0, int.MaxValue);
		for (int j = 0; j < maxNeededChild; j++)
		{
			GameObject gameObject = pool[j];
			// Slots up to indexOver % maxNeededChild have wrapped below the others and take the
			// next cycle. With 5 slots, rows 200 high and scrollDelta 1300, indexOver is 5 and
			// times is 1, so slot 0 shows row 10 and slots 1 to 4 show rows 6 to 9. An indexOver
			// of -1 leaves remainder -1 in C#, so no slot wraps.
			int num = ((j <= indexOver % maxNeededChild) ? (maxNeededChild + j + indexOverTimes * maxNeededChild) : (j + indexOverTimes * maxNeededChild));
			Vector2 anchoredPosition = ((j <= indexOver % maxNeededChild) ? new Vector2(scrollXDelta, (0f - childHeight) * (float)(maxNeededChild + j) - childHeight * 0.5f + scrollDelta - (float)(maxNeededChild * indexOverTimes) * childHeight) : new Vector2(scrollXDelta, (0f - childHeight) * (float)j - childHeight * 0.5f + scrollDelta - (float)(maxNeededChild * indexOverTimes) * childHeight));
			gameObject.GetComponent<RectTransform>().anchoredPosition = anchoredPosition;
			if (num != indexesLast[j])
			{
				// The ball index is row * 3 + k. Cells past the end of balls are hidden and their
				// coroutines stopped.
				for (int k = 0; k < 3; k++)
				{
					int num2 = num * 3 + k;
					CanvasGroup component = gameObject.transform.GetChild(k).GetComponent<CanvasGroup>();
					if (num2 < balls.Count)
					{
						component.alpha = 1f;
						component.interactable = true;
						gameObject.transform.GetChild(k).GetChild(0).GetComponent<UIBallItem>().Setup(balls[num2], false, false);
					}
					else
					{
						global::Soccer.Soccer.ToggleCanvasGroup(component, false, false);
						gameObject.transform.GetChild(k).GetChild(0).GetComponent<UIBallItem>()
							.StopAllCoroutines();
					}
				}
			}
			indexesLast[j] = num;
		}
	}

	private void startScroll(Vector2 pos)
	{
		inititalScrollDelta = scrollDelta;
		scrollStartPos = pos;
		scrollStartTime = Time.time;
		flying = false;
	}

	private void endScroll(Vector2 pos)
	{
		scrollTouchIndex = -1;
		float num = Time.time - scrollStartTime;
		// Release speed is the whole drag distance over the whole drag time, turned into a
		// per-frame step by this frame's deltaTime and 0.8. For example, 600 units in 0.5 seconds
		// at 60 fps gives 1200 / 60 * 0.8 = 16 per frame.
		float num2 = (pos.y - scrollStartPos.y) * inverseScrollFactor;
		float num3 = num2 / num;
		scrollInertia = num3 * Time.deltaTime * 0.8f;
		flyingStartDelta = scrollDelta;
		flying = true;
	}

	private void updateScroll(Vector2 pos)
	{
		// The offset is the finger's total travel since startScroll, added to the offset at touch
		// start and clamped to the overscroll bounds.
		float num = (pos.y - scrollStartPos.y) * inverseScrollFactor;
		scrollDelta = Mathf.Clamp(inititalScrollDelta + num, minScroll, maxScroll);
		// Once the drag passes Screen.dpi * 0.2, the items stop taking input, so the drag is not
		// read as a tap; a touch end restores it.
		if (canvasGroup.interactable && Mathf.Abs(num) > Screen.dpi * 0.2f)
		{
			canvasGroup.interactable = false;
		}
	}

	/// <summary>
	/// Writes the numbers as one error-level log line, such as "[ 1, 2, ]".
	/// </summary>
	private void LogArray(int[] numbers)
	{
		string text = "[ ";
		for (int i = 0; i < numbers.Length; i++)
		{
			text = text + numbers[i] + ", ";
		}
		text += "]";
		Debug.LogError(text);
	}

	/// <summary>
	/// Slots are first marked as rows 0 to n-1, which match what a layout at offset 0 expects, so
	/// no pass reloads them during the wait. After waitAmount, each slot is switched on with its
	/// three cells hidden, one slot per frame.
	/// </summary>
	private IEnumerator SetupInternal(float waitAmount)
	{
		scrollXDelta = 0f;
		hasToUpdate = false;
		for (int i = 0; i < maxNeededChild; i++)
		{
			indexesLast[i] = i;
		}
		yield return new WaitForSeconds(waitAmount);
		for (int j = 0; j < maxNeededChild; j++)
		{
			GameObject gameObject = pool[j];
			gameObject.SetActive(value: true);
			global::Soccer.Soccer.ToggleCanvasGroup(gameObject.transform.GetChild(0).GetComponent<CanvasGroup>(), false, false);
			global::Soccer.Soccer.ToggleCanvasGroup(gameObject.transform.GetChild(1).GetComponent<CanvasGroup>(), false, false);
			global::Soccer.Soccer.ToggleCanvasGroup(gameObject.transform.GetChild(2).GetComponent<CanvasGroup>(), false, false);
			indexesLast[j] = -1;
			yield return null;
		}
		// The rows then start 1.25 item widths to the side and ease in; their indexesLast of -1
		// makes that pass load the balls.
		scrollXDelta = prefab.GetComponent<RectTransform>().sizeDelta.x * 1.25f;
		hasToUpdate = true;
		yield return null;
		loadingView.SetActive(value: false);
	}
}
