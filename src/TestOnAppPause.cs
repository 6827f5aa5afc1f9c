/*
 * Persists across scene loads and, whenever the application regains focus and a UIFader exists,
 * calls UIFader.FadeToTransparent with a 0.3 s duration.
 */
using UnityEngine;

public class TestOnAppPause : MonoBehaviour
{
    void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    void Start ()
    {

    }
    
    // Update is called once per frame
    void Update ()
    {
    }

    void OnApplicationFocus (bool gotFocus)
    {
        if (UIFader.Instance != null)
        {
            if (gotFocus)
            {
                UIFader.FadeToTransparent(0.3f, 0.0f);
            }
        }
    }
}
