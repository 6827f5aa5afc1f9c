/*
 * Drives generic in-match UI: film bars, a showtime notice and a timing bar where an arrow slides
 * right and a tap is judged by where it is. ShowDunkBar records a start time and runs
 * ShowDunkBarTask, which shows the film bars, then the bar, and resets the arrow to its start.
 * While the bar is active, Update calls UpdateDunkArrow, which holds the arrow for a delay, then
 * moves and colours it. On a tap it shows the gold, success or fail notice and hides the bar.
 */
using UnityEngine;
using System.Collections; 
using System.Collections.Generic;

/**
 * @class UIGeneric.
 * 
 * @brief Script for all the generic UI.
 * 
 * If something has to be changed, add a new object and:
 * 1) Assign it on the BasicSoccer preafb.
 * 2) Declare it as a [SerializeField] before Start()
 * 3) Make sure you add the object to all the BasicSoccers on scene. 
 */
public class UIGeneric : MonoBehaviour
{
	[SerializeField] private GameObject ShowtimeNotice;
	[SerializeField] private GameObject FilmBars;
	
	[SerializeField] private GameObject DunkBar;
	[SerializeField] private GameObject DunkArrow;
	[SerializeField] private GameObject ArrowRed;
	[SerializeField] private GameObject ArrowGreen;
	[SerializeField] private Transform DunkStart_L;
	[SerializeField] private Transform DunkEnd_R;
	[SerializeField] private Transform DunkLimit_L;
	[SerializeField] private Transform DunkLimit_R;
	[SerializeField] private GameObject DunkSuccess;
	[SerializeField] private GameObject DunkFail;
	[SerializeField] private GameObject DunkSuccessGold;
	[SerializeField] private GameObject DunkGold;
	[SerializeField] private GameObject MissedText;
	[System.NonSerialized] public bool UseGold = true;
	/// <summary>
	/// Arrow speed in world units per second of UI time.
	/// </summary>
	private const float DUNK_ARROW_SPEED = 3.5f;
	/// <summary>
	/// Added to the 0.25 s hold before the arrow moves, and halved for the wait before the arrow
	/// reset; with the default -1, the threshold is -0.75, so there is no hold.
	/// </summary>
	[System.NonSerialized] public float DunkBarAppearDelay = -1;
	float startDunkTime;
	InterpolatedTimeEffects ite;

	//----------------------------------------------------------------------------------------------------
	void Start()
	{
		DunkSuccess.SetActive(false);
		DunkFail.SetActive(false);
		DunkSuccessGold.SetActive(false);
		
		ShowtimeNotice.SetActive(false);
		FilmBars.SetActive(false);
		DunkBar.SetActive(false);
	}
	
	//---------------------------------------------------------------------------------------
	public void HideFilmBars()
	{
		FilmBars.SetActive(false);
	}
	
	//----------------------------------------------------------------------------------------------------
	void UpdateDunkArrow()
	{
		// Elapsed time comes from the game's interpolated time source; e.g. a delay of 0.5 holds
		// the arrow until 0.75 s after ShowDunkBar.
		if (ite.TimeSource.TotalTime - startDunkTime < 0.25f + DunkBarAppearDelay)
			return;
		
		// The arrow stops once it reaches DunkEnd_R.
		if (DunkArrow.transform.position.x < DunkEnd_R.position.x)
			DunkArrow.transform.position += Vector3.right * UIManager.Instance.UITimeSource.DeltaTime * DUNK_ARROW_SPEED;
		
		// The gold zone lies between DunkLimit_R and DunkGold, and the basic zone lies between the
		// two limits; a tap checks gold first.
		bool goldArea = UseGold && DunkArrow.transform.position.x < DunkGold.transform.position.x && DunkArrow.transform.position.x > DunkLimit_R.position.x;
		bool successBasicArea = DunkArrow.transform.position.x < DunkLimit_R.position.x && DunkArrow.transform.position.x > DunkLimit_L.position.x;
		
		ArrowRed.SetActive(!(successBasicArea || goldArea));
		ArrowGreen.SetActive(successBasicArea || goldArea);
		
		if (Input.GetMouseButtonDown(0))
		{
			if (goldArea)
			{
				// Deactivating then activating makes the notice show again even if it is still
				// active from a previous tap.
				DunkSuccessGold.SetActive(false);
				DunkSuccessGold.SetActive(true);
				
				GameAudioManager.Instance.PlaySound("dunk_success_notice", false);
				GameAudioManager.Instance.PlaySound("spk_amazing", false);
				
				HideDunkBar();
				return;
			}
			
			if (!successBasicArea)
			{		
				DunkFail.SetActive(false);
				DunkFail.SetActive(true);
				
				GameAudioManager.Instance.PlaySound("dunk_fail_notice", false);
				
				HideDunkBar();
			}
			else 
			{			
				DunkSuccess.SetActive(false);
				DunkSuccess.SetActive(true);
				
				GameAudioManager.Instance.PlaySound("dunk_success_notice", false);
				HideDunkBar();
			}
		}
	}

	//---------------------------------------------------------------------------------------
	public void HideDunkBar()
	{
		DunkBar.SetActive(false);
	}
	
	//---------------------------------------------------------------------------------------
	public void ShowDunkBar()
	{
		UseGold = Random.Range(0, 2) == 0;
		
		UseGold = true; // force gold since silver doesn't count for anything
		
		// The start time is taken from the game's time source, while arrow movement uses
		// UIManager's UI time source.
		ite = GameManager.Instance.gameObject.GetComponent<InterpolatedTimeEffects>();
		startDunkTime = ite.TimeSource.TotalTime;
		
		DunkGold.SetActive(UseGold);
		MissedText.SetActive(!UseGold);
		
		StopCoroutine(ShowDunkBarTask());
		StartCoroutine(ShowDunkBarTask());
	}
	
	//---------------------------------------------------------------------------------------
	IEnumerator ShowDunkBarTask()
	{		
		FilmBars.SetActive(false);
		// Toggled off and on so the bars show again even if they are already active.
		FilmBars.SetActive(true);
		
		yield return new WaitForSeconds(0.15f);
		
		DunkBar.SetActive(false);
		DunkBar.SetActive(true);
		// Rewinds the bar's Animation to its start on each showing.
		DunkBar.GetComponent<Animation>().Rewind();
		
		yield return new WaitForSeconds(DunkBarAppearDelay/2 + 0.01f);
		// The arrow returns to its start only after the wait, starting red.
		DunkArrow.transform.position = DunkStart_L.position;
		ArrowRed.SetActive(true);
		ArrowGreen.SetActive(false);
	}

	//---------------------------------------------------------------------------------------
	void Update()
	{
		if (DunkBar.activeSelf)
			UpdateDunkArrow();
		
		// Pressing the "l" key shows the showtime notice.
		if (Input.GetKeyDown("l"))
			ShowShowtimeNotice();
	}
	
	//---------------------------------------------------------------------------------------
	public void ShowShowtimeNotice()
	{
		GameAudioManager.Instance.PlaySound("spk_showtime", 0.9f);
		GameAudioManager.Instance.PlaySound("swoosh", false);
		
		StartCoroutine(ShowtimeTask());
	}
	
	//---------------------------------------------------------------------------------------
	IEnumerator ShowtimeTask()
	{
		// Hides the in-game page while the notice plays.
		UIRoot.Instance.IngamePage.gameObject.SetActive(false);
		ShowtimeNotice.SetActive(false);
		ShowtimeNotice.SetActive(true);
		
		yield return new WaitForSeconds(2f);
	}
	
	
}
