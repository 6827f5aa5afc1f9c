/*
 * Shows padlock images and disables the Button while TutorialManager reports its group unusable,
 * and hides them and enables the button once it becomes usable or the tutorials end. It subscribes
 * in Start, takes its first state from IsUsable and unsubscribes on destroy if a manager is still
 * returned.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class TutorialLockedButton : MonoBehaviour, ITutorialAffectedItem
{
	public int groupId;
	public Image padlockBody;
	public Image padlockHook;

    private Button myButton;

	private bool usable;

	public int GetGroupId()
	{
		return groupId;
	}

	public void OnTutorialsEnded()
	{
		usable = true;
        SetUsable(true);
	}

	public void OnTutorialStateChanged(bool gfxLocked, bool usable, int tutorialState, int tutorialStep)
    {
		// The cached flag drives Update, so it must be stored before the visuals are applied.
		this.usable = usable;
        SetUsable(usable);
	}
	
	public void Awake()
	{
        myButton = GetComponent<Button>();
	}
	
	public void Start()
	{
		Manager<TutorialManager>.Get().Subscribe(this);

		usable = Manager<TutorialManager>.Get().IsUsable(this);
        SetUsable(usable);
	}
	
    public void Update()
    {
        // Re-applied every frame while locked, so any other code that enables the button is
        // overridden; while usable, the button is left to other code.
        if (!usable)
        {
            myButton.interactable = false;
        }
    }

	/// <summary>
	/// The padlock parts and interactable are always switched together, so the padlock is visible
	/// exactly when the button is disabled here.
	/// </summary>
	public void SetUsable(bool usable)
    {
		if(usable)
		{
			padlockBody.gameObject.SetActive(false);
			padlockHook.gameObject.SetActive(false);

            myButton.interactable = true;
		}
		else
		{
			padlockBody.gameObject.SetActive(true);
			padlockHook.gameObject.SetActive(true);
			
            myButton.interactable = false;
		}
	}
	
	private void OnDestroy()
	{
		if(Manager<TutorialManager>.Get() != null)
		{
			Manager<TutorialManager>.Get().Unsubscribe(this);
		}
	}

    public void OnTutorialSessionStart()
    {
    }

    public bool IsAlive()
    {
        try
        {
            // Accessing gameObject on a destroyed component throws, so the catch reports the
            // button as no longer alive.
            return gameObject != null;
        }
        catch
        {
            return false;
        }
    }
}
