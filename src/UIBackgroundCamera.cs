/*
 * Declares UIBackgroundCamera as a Manager subclass with no members of its own.
 */
using UnityEngine;

public class UIBackgroundCamera : Manager<UIBackgroundCamera>
{
    
}
