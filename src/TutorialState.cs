using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// TutorialManager calls OnEnter, then OnStep for each step counting from 0. It calls OnExit on a
/// normal end and OnInterrupt otherwise.
/// </summary>
public abstract class TutorialState : MonoBehaviour
{
    /// <summary>
    /// One item group, with a flag for hiding its locked graphic.
    /// </summary>
    [Serializable]
    public class LockedAffectedItems
    {
        public int itemId;
        public bool dontShowLockedGfx;
    }

    /// <summary>
    /// GoToNextState moves to id + 1, so consecutive ids set the order.
    /// </summary>
    public int id;   // For regular tutorial states, this represents the index in the completed states array
    public bool saveStateOnServer;
    public int steps;   // Number of steps in this tutorial state
    public bool autoStepWhenEntered;    // When this state starts, it automatically goes to its first step
    public bool autoNextStateWhenExited;    // When this state exits, it automatically goes to the following one

    [HideInInspector]
    public bool done;   // this value is stored in the TutorialManager

    [SerializeField]
    public List<LockedAffectedItems> lockedAffectedItemsGroups;

    public abstract void OnEnter();
    public abstract void OnStep(int step);
    public abstract void OnExit();
    public abstract void OnInterrupt();
}
