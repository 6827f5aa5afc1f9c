/*
 * Shows a small spinner popup with a feedback message, choosing between competing messages by
 * priority. OnShow adds each message to msgPool and displays it unless a pooled message outranks
 * it. OnHide(string) removes that message and falls back to the highest-priority one left. Only
 * when none is left does the exit animation start. Update deactivates the object once the animator
 * reaches the PopupStart state after exiting.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class UIWaitingMiniPanel : MonoBehaviour 
{
	public Text tfFeedback;
	public GameObject loadingIcon;

	public Animator anim;
	private static int pageExitId = Animator.StringToHash("Base Layer.PopupStart");
	private float zRotation;

    public struct msgData
    {
        public string msg;
        public int priority;
    }
 
    private bool exiting;


    public List<msgData> msgPool = new List<msgData>();

    public void OnShow(string _str, int priority = 0)
    {
        // Showing the text already on screen is ignored and not pooled, unless the panel is on its
        // way out.
        if(tfFeedback.text.Equals(_str) && !exiting)
        {
            return;
        }


        if(msgPool == null)
        {
            msgPool = new List<msgData>();
        }

        msgData data = new msgData();
        data.msg = _str;
        data.priority = priority;
        msgPool.Add(data);

        // The new message is pooled even when outranked, so it can appear later once the higher
        // one is hidden. An equal priority replaces the text, because only a strictly higher
        // priority blocks it.
        if (!HasPriority(priority))
        {
            return;
        }

		tfFeedback.text = _str;
		
		exiting = false;
		anim.Play("PopupStart", 0, 0); 
		zRotation = 0;
		anim.SetBool("entering", true);
    }

    public void OnHide(string str)
    {
        if(msgPool == null)
        {
            return;
        }

        ClearMsg(str);
        string highPriorityMsg = GetHighestPriorityMsg();
        // An empty string means nothing is left to show, so a pooled message whose text is itself
        // empty also lets the panel exit.
        if (highPriorityMsg != string.Empty)
        {
            tfFeedback.text = highPriorityMsg;
            return;
        }

        if (exiting)
        {
            return;
        }

        exiting = true;
        anim.SetBool ("entering", false);
    }

    //FOR SPECIFIC CASES WHERE NO NEED TO KEEP TRACK
    public void OnHide()
    {
        // An exiting panel returns here before clearing, so the pool is only emptied on the first
        // call.
        if (exiting)
        {
            return;
        }
        ClearAllMsg();
        exiting = true;
        anim.SetBool ("entering", false);
    }

    #region FLOW
    private void ClearMsg(string str)
    {
        int count = msgPool.Count;
        for (int i = count - 1; i >= 0; --i)
        {
            if (msgPool[i].msg == str)
            {
                msgPool.RemoveAt(i);
            }
        }
    }

    private string GetHighestPriorityMsg()
    {
        int index = -1;
        int highestPriority = -1;
        int count = msgPool.Count;
        // Scans from the newest entry with a strict comparison, so among equal priorities the most
        // recently added wins. Because the start value is -1, entries with priority -1 or lower
        // are never returned.
        for (int i = count - 1; i >= 0; --i)
        {
            if(msgPool[i].priority > highestPriority)
            {
                highestPriority = msgPool[i].priority;
                index = i;
            }
        }
        if (index >= 0)
        {
            return msgPool[index].msg;
        }
        return string.Empty;
    }

    private void ClearAllMsg()
    {
        msgPool.Clear();
    }

    private bool HasPriority(int priority)
    {
        int count = msgPool.Count;
        for (int i = count - 1; i >= 0; --i)
        {
            if (msgPool[i].priority > priority)
            {
                return false;
            }
        }

        return true;
    }

    #endregion

    #region UNITY
    void Awake()
    {
        if (msgPool == null)
        {
            msgPool = new List<msgData>();
        }
    }

	void Start()
	{
		exiting = false;

		anim.Play("PopupStart");
	}

	void Update() 
	{
        if (exiting)
        {
            // The panel is deactivated once the animator is back in PopupStart while exiting.
            if (anim.GetCurrentAnimatorStateInfo(0).fullPathHash == pageExitId)
            {
                anim.SetBool ("entering", false);
                gameObject.SetActive (false);
            }
        }

		if (loadingIcon.activeInHierarchy)
		{
			// This spinner keeps its own angle and turns at 250 degrees per second.
			zRotation += TimeManager.Instance.MasterSource.DeltaTime * 250f;
			loadingIcon.transform.eulerAngles = new Vector3(0, 0, -zRotation);
		}
	}

    #endregion
}
