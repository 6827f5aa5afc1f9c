/*
 * Restarts the rows entry clip from its first frame: it rewinds, samples that pose, then plays.
 */
using UnityEngine;
using System;
using Object = UnityEngine.Object;

public class UICustomizeBackgroundController : MonoBehaviour
{
    public Animation anim;
    
    public void StartRowsAnim()
    {
        anim["customize_rows_enter"].normalizedTime = 0f;
        anim.Sample();
        anim.Play();
    }
    
    public void HideRows()
    {
    }
}
