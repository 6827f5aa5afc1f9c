// The friends shown at a career stage: collapsed to one label (with a plus when there are more), opened by a tap on it, closed by a tap elsewhere.
using System.Collections.Generic;
using soccer;
using UnityEngine;

public class UIFriendsGroup : MonoBehaviour
{
	public static int currentOpened = -1;
	public static bool willClose;

	public UIFriendLabel labelPrefab;
	public Transform labelsRoot;
	public float labelSpacing = 0.8f;
	public Vector3 insidePosition;
	public Vector3 outsidePosition;

	readonly List<UIFriendLabel> labels = new List<UIFriendLabel>();
	int friendsCount;
	int stageId;
	bool prizeLeft;

	public void Setup(List<friend_progress> friends, int stageId, int isPrizeLeft)
	{
		this.stageId = stageId;
		prizeLeft = isPrizeLeft != 0;
		friendsCount = friends.Count;

		while (labels.Count < friendsCount)
			labels.Add(Instantiate(labelPrefab, labelsRoot));

		for (int i = 0; i < labels.Count; i++)
		{
			labels[i].gameObject.SetActive(i < friendsCount);
			if (i < friendsCount)
				labels[i].Setup(this, friends[i]);
		}

		Layout(currentOpened == stageId);
	}

	public bool OnFirendLabelClick()
	{
		if (currentOpened == stageId)
			return true;

		currentOpened = stageId;
		Layout(true);
		return false;
	}

	public void ForceCollapse()
	{
		if (currentOpened == stageId)
			currentOpened = -1;
		Layout(false);
	}

	public void MoveOutside(bool isCurrent)
	{
		labelsRoot.localPosition = isCurrent ? outsidePosition : insidePosition;
	}

	void Layout(bool open)
	{
		float direction = prizeLeft ? 1f : -1f;
		for (int i = 0; i < friendsCount; i++)
		{
			labels[i].transform.localPosition = new Vector3(open ? direction * i * labelSpacing : 0f, 0f, 0f);
			labels[i].ToggleVisibility(open || i == 0);
			labels[i].ToggleOtherFriends(!open && i == 0 && friendsCount > 1);
		}
	}

	void Update()
	{
		if (currentOpened != stageId)
			return;

		if (Input.GetMouseButtonDown(0))
			willClose = true;
		else if (Input.GetMouseButtonUp(0) && willClose)
			ForceCollapse();
	}
}
