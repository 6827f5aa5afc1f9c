/*
 * Drives the career lives bar, which shows either a row of dots with a refill countdown for finite
 * lives or a separate infinite-matches panel, as CareerManager reports. Update runs UpdateHealth
 * only while EnableHealthUpdate has switched updates on. UpdateHealth redraws the layout when the
 * infinite state flips and refreshes the timer texts about once a second. It also asks the server
 * for career status when a timer has run out, and animates dots one at a time when Health differs
 * from the last value shown. Start builds the dot array, so OnEnable and Reset redraw dots only
 * after it has run.
 */
using System;
using soccer;
using UnityEngine;
using UnityEngine.UI;

public class CareerHealthBarHandler : MonoBehaviour
{
	private bool nonMandatoryLogs;

	[SerializeField]
	private GameObject Infinite;

	[SerializeField]
	private GameObject Finite;

	[SerializeField]
	private Text InfiniteMatchesText;

	[SerializeField]
	private Text InfiniteMatchesTimerText;

	public GameObject lifeRefillFxPrefab;

	public GameObject healthBarRoot;

	[SerializeField]
	private GameObject refillTextWrapper;

	[SerializeField]
	private Text tfRefillTimer;

	public GameObject infiniteMatchesRoot;

	private float careerUpdateTimer = -1f;

	private bool careerRefillLifeRequested;

	private bool infiniteMatchesActive;

	protected HealthBarDotHandler[] barDots;

	/// <summary>
	/// Health value the dots currently show. It stays 0 until Reset runs, so without Reset the
	/// first update animates a refill for every current life.
	/// </summary>
	private int healthPrev;

	private bool enableHealthUpdate;

	/// <summary>
	/// True once Start has built barDots; OnEnable and Reset check it because Unity can call
	/// OnEnable before Start, while barDots is still null.
	/// </summary>
	private bool started;

	private void UpdateHealth()
	{
		if (CareerManager.Instance.IsInfiniteMatchesActive() != infiniteMatchesActive)
		{
			infiniteMatchesActive = CareerManager.Instance.IsInfiniteMatchesActive();
			SetupHealthStatus(infiniteMatchesActive);
			// Backdating by 10 seconds makes the throttled block below run this same frame, so the
			// newly shown panel gets its texts at once.
			careerUpdateTimer = TimeManager.time - 10f;
		}
		if (TimeManager.time - careerUpdateTimer > 1f)
		{
			careerUpdateTimer = TimeManager.time;
			if (!CareerManager.Instance.IsInfiniteMatchesActive())
			{
				float num = CareerManager.Instance.NextFreeLifeRemainingTime();
				// A negative remaining time means the next free life is due; otherwise it is shown
				// as a countdown, e.g. 75 seconds becomes a TimeSpan of 00:01:15 before
				// formatting.
				if (num >= 0f)
				{
					careerRefillLifeRequested = false;
					ShowRefillTimer();
					TimeSpan timeSpan = new TimeSpan(0, 0, (int)num);
					string limitedTimeString = GameManager.Instance.GetLimitedTimeString(timeSpan, 2, true);
					tfRefillTimer.text = limitedTimeString;
				}
				else
				{
					HideRefillTimer();
					// A request is sent only while lives are missing, and only once until a fresh
					// non-negative countdown clears the flag again.
					if (CareerManager.Instance.Health < CareerManager.Instance.MaxHealth && !careerRefillLifeRequested)
					{
						careerRefillLifeRequested = true;
						ServerConnection.Instance.SendCareerStatusRequest();
					}
				}
			}
			else if (CareerManager.Instance.IsEndlessInfiniteMatchesActive())
			{
				InfiniteMatchesText.text = string.Empty;
				InfiniteMatchesTimerText.text = string.Empty;
			}
			else
			{
				float num2 = CareerManager.Instance.CareerInfiniteMatchesElapsedTime();
				if (num2 >= 0f)
				{
					string localeString2 = LocalizationManager.Instance.GetLocaleString("career_infinite_matches_timer");
					string text = UIRoot.SecondsToTimeString(num2);
					// Every "$" character is removed from the localized label; the time goes to
					// its own text field.
					localeString2 = localeString2.Replace("$", string.Empty);
					InfiniteMatchesText.text = localeString2;
					InfiniteMatchesTimerText.text = text;
				}
				else
				{
					InfiniteMatchesText.text = string.Empty;
					InfiniteMatchesTimerText.text = string.Empty;
					if (!careerRefillLifeRequested)
					{
						careerRefillLifeRequested = true;
						ServerConnection.Instance.SendCareerStatusRequest();
					}
				}
			}
		}
		// In infinite mode healthPrev is left unchanged, so a Health change made meanwhile is
		// animated after returning to finite mode.
		if (CareerManager.Instance.IsInfiniteMatchesActive())
		{
			return;
		}
		if (healthPrev != CareerManager.Instance.Health)
		{
			// Each life is animated separately: dropping from 3 to 1 calls StartLifeLostFx(2) then
			// (1); rising from 1 to 3 calls StartLifeRefillFx(1) then (2).
			if (healthPrev > CareerManager.Instance.Health)
			{
				for (int i = healthPrev; i > CareerManager.Instance.Health; i--)
				{
					StartLifeLostFx(i - 1);
				}
			}
			else
			{
				for (int j = healthPrev; j < CareerManager.Instance.Health; j++)
				{
					StartLifeRefillFx(j);
				}
			}
			healthPrev = CareerManager.Instance.Health;
		}
	}

	private void SetupHealthStatus(bool infiniteMatchesActive)
	{
		Infinite.SetActive(infiniteMatchesActive);
		Finite.SetActive(!infiniteMatchesActive);
		infiniteMatchesRoot.SetActive(infiniteMatchesActive);
		InitializeDotsBar(CareerManager.Instance.MaxHealth);
		SetupDotsBar(CareerManager.Instance.Health);
	}

	public void InitializeDotsBar(int maxLifes)
	{
		Transform transform = healthBarRoot.transform;
		barDots = new HealthBarDotHandler[maxLifes];
		for (int i = 0; i < maxLifes; i++)
		{
			// Dots are looked up by the names Dot1 to DotN under healthBarRoot; if a child is
			// missing, Find returns null and the .gameObject access throws.
			GameObject gameObject = transform.Find("Dot" + (i + 1)).gameObject;
			gameObject.SetActive(i < maxLifes);
			barDots[i] = gameObject.GetComponent<HealthBarDotHandler>();
		}
	}

	private void SetupDotsBar(int activeN)
	{
		for (int i = 0; i < barDots.Length; i++)
		{
			if (i < activeN)
			{
				barDots[i].SetFull();
			}
			else
			{
				// Only the first empty dot gets true: with 5 dots and activeN 2, dots 0 and 1 are
				// full, dot 2 gets SetEmpty(true), dots 3 and 4 get SetEmpty(false).
				barDots[i].SetEmpty(i == activeN);
			}
		}
	}

	private void StartLifeLostFx(int idx)
	{
		// Indexes past the array are ignored, which covers a Health above the MaxHealth the array
		// was built for.
		if (idx < barDots.Length)
		{
			barDots[idx].AnimateEmpty(true);
			for (int i = idx + 1; i < barDots.Length; i++)
			{
				barDots[i].EventuallyRemoveStopwatch();
			}
		}
	}

	private void StartLifeRefillFx(int idx)
	{
		if (idx < barDots.Length)
		{
			barDots[idx].AnimateFull();
			if (idx + 1 < barDots.Length)
			{
				barDots[idx + 1].EventuallyShowStopwatch();
			}
		}
	}

	private void ShowRefillTimer()
	{
		if (!refillTextWrapper.activeInHierarchy)
		{
			refillTextWrapper.SetActive(true);
		}
	}

	private void HideRefillTimer()
	{
		if (refillTextWrapper.activeInHierarchy)
		{
			refillTextWrapper.SetActive(false);
		}
	}

	private void Start()
	{
		infiniteMatchesActive = CareerManager.Instance.IsInfiniteMatchesActive();
		SetupHealthStatus(infiniteMatchesActive);
		if (!enableHealthUpdate)
		{
			base.gameObject.SetActive(false);
		}
		started = true;
	}

	private void OnEnable()
	{
		// Redraws from healthPrev without animation; any difference from the live Health is
		// animated by the next UpdateHealth.
		if (started)
		{
			SetupDotsBar(healthPrev);
		}
	}

	public void Reset()
	{
		healthPrev = CareerManager.Instance.Health;
		if (started)
			SetupDotsBar(healthPrev);
	}

	private void Update()
	{
		if (enableHealthUpdate)
		{
			UpdateHealth();
		}
	}

	public void OnCareerStatusUpdateReceived(career_status_data data)
	{
		CareerManager.Instance.SetupNextFreeLifeTime(data, -1f);
		CareerManager.Instance.SetupInfiniteMatchesTime(data, -1f);
		CareerManager.Instance.Health = (int)data.lives;
		CareerManager.Instance.MaxHealth = (int)data.max_lives;
	}

	public void Attach(RectTransform transform, Vector3 offset)
	{
		base.transform.SetParent(transform);
		base.transform.localPosition = offset;
	}

	public void EnableHealthUpdate(bool value)
	{
		// The flag and the active state change together, because Unity calls Update only while the
		// object is active.
		enableHealthUpdate = value;
		base.gameObject.SetActive(value);
	}

	public void Signal_OnBuyChancesRelease()
	{
		GameAudioManager.Instance.PlaySound("click", false);
		if (!CareerManager.Instance.IsInfiniteMatchesActive())
		{
			UIRoot.Instance.ShowCareerRefillPanel(false);
		}
	}
}
