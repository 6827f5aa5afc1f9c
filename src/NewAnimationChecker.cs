/*
 * Checks, in the editor, whether every hit-box frame listed in the GoalkeeperAnimation entries
 * exists in the KeeperAnim with the same clip name. Ticking checkCompatibility runs one pass from
 * Update, and every missing clip or frame is logged as an error.
 */
#pragma warning disable

using UnityEngine;
using Soccer.Goalkeeper;

/// <summary>
/// used for editor purposes only
/// </summary>
[ExecuteInEditMode]
public class NewAnimationChecker : MonoBehaviour
{
    public KeeperAnim[] newAnims;
    public GoalkeeperAnimation[] oldAnims;

    public bool checkCompatibility;

    void Start()
    {
    }
    void Update()
    {
        if (checkCompatibility)
        {
            // The flag is cleared before checking, so each tick of the box in the inspector runs
            // exactly one pass.
            checkCompatibility = false;
            for (var i = 0; i < oldAnims.Length ; i++)
            {
                var oldAnim = oldAnims[i];
                CheckAnim( oldAnim );
            }
        }
    }

    void CheckAnim( GoalkeeperAnimation anim )
    {
        var newAnim = GetNewAnim(anim.clipName);
        if ( null == newAnim)
        {
            return;
        }
        for (int i = 0; i < anim.hitboxes.Length; i++)
        {
            var frameNumber = anim.hitboxes[i].frame;
            // GetFrame with autoCreate false adds no frame, but it first prunes frames without hit
            // boxes from the new asset, so such frames are also reported as missing.
            var newFrame = newAnim.GetFrame(frameNumber, false);
            if ( null == newFrame )
            {
                Debug.LogError(newAnim.clipName + " -> frame: " + frameNumber);
            }
        }
    }

    /// <summary>
    /// Returns the first KeeperAnim whose clipName matches, or logs the name and returns null.
    /// </summary>
    KeeperAnim GetNewAnim( string name )
    {
        for (int i = 0; i < newAnims.Length; i++)
        {
            if (newAnims[i].clipName == name)
                return newAnims[i];
        }
        Debug.LogError(name);
        return null;
    }
}
