/*
 * Replays the object's Animation clip at random intervals measured on TimeManager.time. After
 * enabling, it waits a delay drawn from the first-time range and plays the clip at animSpeed. Once
 * the clip ends, it waits a delay from the regular range before playing again.
 */
using UnityEngine;

public class UIPlayAnimWithFrequence : MonoBehaviour
{        
    public bool debugEnabled;    
    public float firstTimeFreqMin = 4.0f;
    public float firstTimeFreqMax = 8.0f;
    public float timeFreqMin = 5.0f;
    /// <summary>
    /// With min and max both 5, every wait after the first is exactly 5 seconds, while the first
    /// falls between 4 and 8.
    /// </summary>
    public float timeFreqMax = 5.0f;
    public float animSpeed = 1.0f;

    /// <summary>
    /// A negative value means no start time yet; Update fills it on its first idle frame.
    /// </summary>
    float lastTime = -1.0f;
    float timeFreq;
   
    Animation anim;

    bool animating = false;

    /// <summary>
    /// Draws a new wait, from the first-time range when idle and from the regular range while a
    /// clip plays.
    /// </summary>
    public void OnSetTimeFreqValues()
    {
        if (!animating)
        {
            timeFreq = UnityEngine.Random.Range(firstTimeFreqMin, firstTimeFreqMax);

        }
        else
        {
            timeFreq = UnityEngine.Random.Range(timeFreqMin, timeFreqMax);
        }
    }
    void Awake()
    {
        anim = GetComponent<Animation>();
    }

    void OnEnable()
    {
        // Only with a time source is the start taken here; otherwise the earlier value is kept,
        // and Update replaces it only while it is negative.
        if (TimeManager.Instance != null && TimeManager.Instance.MasterSource != null)
        {
            lastTime = TimeManager.time;
        }

        animating = false;
        timeFreq = UnityEngine.Random.Range(firstTimeFreqMin, firstTimeFreqMax);
       
        anim.Stop();
        
        GameUtils.Reset(anim);
    }

    void Update()
    {
        if (debugEnabled)
        {
        }

        if (!animating)
        {
            if (lastTime < 0.0f)
            {
                lastTime = TimeManager.time;
            }
            if (debugEnabled)
            {
            }
            if (TimeManager.time - lastTime > timeFreq)
            {
                (anim[anim.clip.name]).speed = animSpeed;
                anim.Stop();
                anim.Play();
                animating = true;

                if (debugEnabled)
                {
                }
            }
        }
        else
        {
            // The clip counts as finished when it stops playing or its normalized time reaches 1;
            // timing then restarts from now.
            if (!anim.isPlaying || anim[anim.clip.name].normalizedTime >= 1.0f)
            {
                animating = false;
                anim.Stop();
                lastTime = TimeManager.time;
                timeFreq = UnityEngine.Random.Range(timeFreqMin, timeFreqMax);
            }
        }

                
    }            
}
