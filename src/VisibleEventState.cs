/*
 * Tracks how long an event stays visible. UpdateTimers counts the time down, and when it runs out
 * it clears the visible event in SpecialEventsManager and raises OnVisibleEventStateUpdated.
 */
using System;
using UnityEngine;


[Serializable]
public class VisibleEventState{
    
    public VisibleEventState(int id, float secsToEndOfVisibility)
    {
        thisEventId = id;
        this.secsToEndOfVisibility = secsToEndOfVisibility;
    }

    public int thisEventId; //when not equal 0: gui es visible
    public SpecialEventDescription thisEvent = null;
    public  float secsToEndOfVisibility; //when =<-1f then inf time. when>0, count

    public event EventHandler OnVisibleEventStateUpdated;

    public void UpdateTimers(float deltaTime)
    {
        float oldTime = secsToEndOfVisibility;
        
        if(secsToEndOfVisibility>-1f)
            secsToEndOfVisibility-=deltaTime;

        // Fires only on the update that takes a positive timer to zero or below. A timer starting
        // at zero or below never fires, and -1 or less never counts down.
        if (oldTime > 0 && secsToEndOfVisibility <= 0)
        {
            Manager<SpecialEventsManager>.Get().UnsetVisibleEvent();
            OnVisibleEventStateUpdated?.Invoke(this, null);
        }
    }

}
