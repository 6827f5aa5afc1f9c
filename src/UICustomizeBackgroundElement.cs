/*
 * Replays the rows entry clip at normal speed after stopping the rows Animation. The other methods
 * are empty.
 */
using UnityEngine;
using System;
using Object = UnityEngine.Object;

public class UICustomizeBackgroundElement : MonoBehaviour
{
    public Animation rowsFadeAnim;
    public Animation rowsAnim;
    
    public void ResetRowsAnim()
    {
    }
    
    public void StartRowsAnim()
    {
        rowsAnim.Stop();
        rowsAnim["customize_rows_enter"].speed = 1f;
        rowsAnim.Play("customize_rows_enter");
    }
    
    public void HideRows()
    {
    }
    
    void Update()
    {
    }
}
