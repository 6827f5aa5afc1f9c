// The active special event's progress: one mark per stage (passed ones active) and one per life left.
using UnityEngine;

public class UISpecialEventProgressPanel : MonoBehaviour
{
	public SpecialEventProgressUI[] stageMarks;
	public SpecialEventProgressUI[] lifeMarks;

	public void Setup(bool animate)
	{
		ActiveEventState activeEvent = Manager<SpecialEventsManager>.Get().GetActiveEvent(false);
		if (activeEvent == null || activeEvent.currentProgress == null)
			return;

		int stagesPassed = 0;
		for (int i = 0; i < activeEvent.thisEvent.stages.Count; i++)
		{
			if (activeEvent.thisEvent.stages[i].stageId == activeEvent.currentProgress.currentStageId)
				stagesPassed = i;
		}

		for (int i = 0; i < stageMarks.Length; i++)
		{
			bool exists = i < activeEvent.thisEvent.stages.Count;
			stageMarks[i].gameObject.SetActive(exists);
			stageMarks[i].active.gameObject.SetActive(i < stagesPassed);
			if (animate && i == stagesPassed - 1)
				stageMarks[i].anim.Play("Activate");
		}

		for (int i = 0; i < lifeMarks.Length; i++)
		{
			lifeMarks[i].gameObject.SetActive(i < activeEvent.thisEvent.numberOfLifes);
			lifeMarks[i].active.gameObject.SetActive(i < activeEvent.currentProgress.lifesRemaining);
		}
	}
}
