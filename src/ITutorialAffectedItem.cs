using UnityEngine;

//=======================================================================

public interface ITutorialAffectedItem
{
    /// <summary>
    /// GroupId.
    /// </summary>
    int GetGroupId();
    /// <summary>
    /// Called on start. Useful when some object or class does not know anything on start because tutorial class could be instantiated after
    /// </summary>
    void OnTutorialSessionStart();

    /// <summary>
    /// This function is used by tutorials to check if an associated object is alive. If not, new request is sent.
    /// </summary>
    /// <returns>true if object is alive, false otherwise</returns>
    bool IsAlive();

    // states parameters
    void OnTutorialStateChanged( bool gfxLocked, bool usable, int tutorialState, int tutorialStep );
    /// <summary>
    /// Takes no arguments, unlike OnTutorialStateChanged, so implementers get no final lock,
    /// usable, state or step values here.
    /// </summary>
    void OnTutorialsEnded();
}
