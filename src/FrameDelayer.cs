// Spreads work over frames: each frame it carries out one queued request (activating its objects), then reports all done or failed.
using System;
using System.Collections.Generic;
using UnityEngine;

public class FrameDelayedObjectActivationRequest
{
	public List<GameObject> ObjectsToBeActivated;
}

public class FrameDelayer : MonoBehaviour
{
	public event EventHandler OnAllCurrentRequestsFulfilled;
	public event EventHandler OnAllCurrentRequestsFailed;

	private readonly Queue<FrameDelayedObjectActivationRequest> requests = new Queue<FrameDelayedObjectActivationRequest>();

	public void AddRequest(FrameDelayedObjectActivationRequest request)
	{
		requests.Enqueue(request);
	}

	void Update()
	{
		if (requests.Count == 0)
			return;
		FrameDelayedObjectActivationRequest request = requests.Dequeue();
		bool failed = false;
		if (request.ObjectsToBeActivated != null)
		{
			foreach (GameObject go in request.ObjectsToBeActivated)
			{
				if (go == null)
					failed = true;
				else
					go.SetActive(true);
			}
		}
		if (failed)
		{
			requests.Clear();
			if (OnAllCurrentRequestsFailed != null)
				OnAllCurrentRequestsFailed(this, EventArgs.Empty);
		}
		else if (requests.Count == 0 && OnAllCurrentRequestsFulfilled != null)
		{
			OnAllCurrentRequestsFulfilled(this, EventArgs.Empty);
		}
	}
}
