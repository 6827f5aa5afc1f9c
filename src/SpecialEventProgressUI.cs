/*
 * Holds an animator and two images for special-event progress displays.
 */
using UnityEngine;

public class SpecialEventProgressUI : MonoBehaviour {
    
    public Animator anim;
    
    public UnityEngine.UI.Image active;
    public UnityEngine.UI.Image placeholder;
}
