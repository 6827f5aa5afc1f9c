/*
 * Animates one event ticket on screen. InitPos must run first to set the first stop and the
 * destination; OnShow then activates the object, sets both sprites and starts ShowTicket.
 * ShowTicket flies the ticket out, moves it to the destination and turns it into place, then waits
 * for canHide to be set true from outside. After that it taps, shakes the camera, sends the ticket
 * off along dir and calls onAnimationFinish once near the end.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

public class SpecialEventTicketItem : MonoBehaviour
{
    public Rigidbody rigid;
    public Animation effectAnim;
    public Animation ticketAnim;
    public SpriteRenderer ticket;
    public SpriteRenderer ticketBack;

    public Action onAnimationFinish;
    [HideInInspector]
    public bool canHide;
    [HideInInspector]
    public Vector3 dir;

    Transform destination;
    Vector3 firstPos;

    [HideInInspector]
    public bool finished;

    bool reachedFirstPos = false;

    /// <summary>
    /// The first stop is the current position plus startDir.
    /// </summary>
    internal void InitPos(Transform dest, Vector3 startDir)
    {
        firstPos = transform.position + startDir; 
        destination = dest;
        canHide = true;
    }

    internal void OnShow()
    {
        gameObject.SetActive(true);
        ticketAnim.Play("TicketFloating@");
        StartCoroutine(ShowTicket());
        ticket.sprite = Manager<UIData>.Get().GetSpecialEventTicketIcon();
        ticketBack.sprite = Manager<UIData>.Get().GetSpecialEventTicketIcon();
    }

    IEnumerator ShowTicket()
    {
        rigid.AddTorque(new Vector3(UnityEngine.Random.Range(-10f,10f), UnityEngine.Random.Range(-10f,5f), UnityEngine.Random.Range(-10f,10f)), ForceMode.Impulse);

        float fDist = Vector3.Distance(transform.position, firstPos);

        // Each frame covers a share (deltaTime * 4) of the remaining distance, so the ticket slows
        // and stops within 0.06 units.
        while (fDist > 0.06f)
        {   
            transform.position = Vector3.Lerp(transform.position, firstPos, TimeManager.deltaTime * 4f);
            fDist = Vector3.Distance(transform.position, firstPos);
            yield return null;
        }
        
        Vector3 newDest = destination.position;
        
        float duration = 1f;
        float t = 0f;

        bool playedEnterSound = false;
        while (t < duration)
        {
            t += TimeManager.deltaTime;

            // The eased factor rises from 0 to 1 over one second and is applied to the current
            // position, so the ticket lands on newDest; the sound plays once after 0.4 s.
            float lerpValue = DALTETEC.Math.Easing.Ease(DALTETEC.Math.EaseType.EaseInQuad, t, 0f, 1f, duration);

            transform.position = Vector3.Lerp(transform.position, newDest, lerpValue); 

            if (!playedEnterSound && t > 0.4f)
            {
                GameAudioManager.Instance.PlaySound("achievement", 0.7f);
                playedEnterSound = true;
            }

            yield return null;
        }
        
        rigid.isKinematic = true;

        fDist = Quaternion.Angle(transform.rotation, destination.rotation);

        effectAnim.Play("event_ticket_glow");

        // Cleared here, after InitPos set it true, so the waits below hold until canHide is set
        // true again from outside.
        canHide = false;

        // Turning stops within 1 degree of the destination's rotation, or early once canHide turns
        // true.
        while (fDist > 1f && !canHide)
        {
            transform.rotation = Quaternion.Lerp(transform.rotation, destination.rotation, TimeManager.deltaTime * 4f);
            fDist = Quaternion.Angle(transform.rotation, destination.rotation);
            yield return null;
        }

        effectAnim.Play("event_ticket_glow_end");

        while(!canHide){
            yield return null;
        }

        ticketAnim.Play("TicketTap@");

        GameAudioManager.Instance.PlaySound("menu_winner_opponent", false);
        GameAudioManager.Instance.PlaySound("menu_panel", false);

        Manager<Soccer.GameplayManager>.Get().GetStateData().cameraManager.shake.RandomShake(0.016f, 5f, 0.33f);

        yield return new WaitForSeconds(0.3f);
        rigid.isKinematic = false;
        rigid.AddTorque(new Vector3(UnityEngine.Random.Range(-10f,10f), UnityEngine.Random.Range(-10f,5f), UnityEngine.Random.Range(-10f,10f)), ForceMode.Impulse);

        // The exit point lies 0.7 times dir from the current position, in the XY plane only.
        Vector3 endDestination = transform.position + new Vector3(dir.x, dir.y, 0f) * 0.7f;

        while (fDist > 0.1f)
        {
            transform.position = Vector3.Lerp(transform.position, endDestination, TimeManager.deltaTime * 2f);
            fDist = Vector3.Distance(transform.position, endDestination);
            // Within 0.25 units, finished is set and the callback runs once, since it is nulled
            // right after.
            if (fDist < 0.25f && onAnimationFinish != null)
            {
                finished = true;
                onAnimationFinish(); 
                onAnimationFinish = null;
            } 
            yield return null;
        }   
    }

    public void OnTicketClick()
    {
        UIOpenBagPage page = Manager<UIManager>.Get().ActivePage.GetComponent<UIOpenBagPage>();


        if (page != null)
        {
            page.Signal_OnTicketItemRelease();
        }
    }
}
