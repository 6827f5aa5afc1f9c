/*
 * Spawns floating images from a fixed pool at random intervals and advances them each frame.
 * Shared settings such as path, scale, alpha, rotation and noise ranges are read by each
 * UIFloatingImage. Start builds the pool, StartSpawn begins emitting, and Update advances and
 * retires images. StopSpawn ends emission, and isActive turns false only once every image in
 * flight has finished.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIFloatingImageController : MonoBehaviour
{
    public GameObject prefabGo;
    public int poolSize = 20;

    public float floatingDurationMin = 1f;
    public float floatingDurationMax = 1f;
    public float spawnFrequencyMin = 0.5f;
    public float spawnFrequencyMax = 0.5f;

    public Vector3 startPos = Vector3.zero;
    public Vector3 endPos = Vector3.zero;

    public float sinCoeff = 0f;

    public float startAlpha = 1f;
    public float middleAlpha = 1f;
    public float endAlpha = 1f;

    public float startScale = 1f;
    public float middleScale = 1f;
    public float endScale = 1f;

    public Vector3 startRotationMin = Vector3.zero;
    public Vector3 startRotationMax = Vector3.zero;

    public Vector3 endRotationMin = Vector3.zero;
    public Vector3 endRotationMax = Vector3.zero;
    public Vector3 noiseVectorMin = Vector3.zero;
    public Vector3 noiseVectorMax = Vector3.zero;
    public float noiseDurationCoeff = 0f;

    public enum EasingType
    {
        LINEAR,
        EaseInOutCirc,
    }
    public EasingType InterpType = EasingType.LINEAR;

    /// <summary>
    /// Empty until Start fills it, so the ResetAll call from OnEnable before Start loops over
    /// nothing.
    /// </summary>
    UIFloatingImage[] pool = new UIFloatingImage[0];
    float lastSpawnTimer = -1f;
    int currentIdx = -1;

    public bool isActive { get; private set; }
    bool haveToStop;
    float spawnFrequency;

    /// <summary>
    /// Created by StartSpawn. Update reads it only while isActive is true.
    /// </summary>
    List<UIFloatingImage> floatingList;

    void Reset()
    {
        isActive = false;
        haveToStop = false;
        currentIdx = -1;
    }

    UIFloatingImage GetNextPoolItem()
    {
        currentIdx++;
        // The pool is used round-robin, whether or not the next item is still floating.
        if (currentIdx >= poolSize) currentIdx = 0;
        return pool[currentIdx];
    }

    public void ResetAll()
    {
        Reset();
        if (pool == null) return;

        foreach (UIFloatingImage floatingImage in pool)
        {
            floatingImage.gameObject.SetActive(false);
        }
    }

    public void ResetPoolSprite(Sprite sprite)
    {
        foreach (UIFloatingImage floatingImage in pool)
        {
            floatingImage.GetComponent<Image>().sprite = sprite;
        }
    }

    public void StartSpawn()
    {
        this.isActive = true;
        this.haveToStop = false;
        this.lastSpawnTimer = TimeManager.time;
        this.spawnFrequency = Random.Range(spawnFrequencyMin, spawnFrequencyMax);
        this.floatingList = new List<UIFloatingImage>();
    }

    public void StopSpawn()
    {
        this.haveToStop = true;
    }

    void Start()
    {
        pool = new UIFloatingImage[poolSize];
        for (int i = 0; i < poolSize; i++)
        {
            GameObject newGo = (GameObject)GameObject.Instantiate(prefabGo);
            newGo.GetComponent<RectTransform>().SetParent(transform);
            newGo.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
            newGo.SetActive(false);
            UIFloatingImage newUIFloatingImage = newGo.GetComponent<UIFloatingImage>();
            newUIFloatingImage.uiFloatingImageController = this;
            pool[i] = newUIFloatingImage;
            // Each pooled image becomes the first child, so it draws behind the controller's other
            // UI children.
            newUIFloatingImage.GetComponent<RectTransform>().SetAsFirstSibling();
        }

        Reset();
    }

    void OnEnable()
    {
        ResetAll();
    }

    void OnDisable()
    {
        ResetAll();
    }

    void Update()
    {
        if (!isActive) return;

        int floatingCount = floatingList.Count;
        if (floatingCount > 0)
        {
            // The loop runs backward so RemoveAt doesn't shift entries that are still to be
            // visited.
            for (int i = floatingCount - 1; i >= 0; i--)
            {
                if (floatingList[i].UpdateFloating())
                {
                    floatingList[i].gameObject.SetActive(false);
                    floatingList.RemoveAt(i);
                }
            }
        }

        
        if(!haveToStop)
        {
            float now = TimeManager.time;
            // At most one image spawns per frame.
            if (now - lastSpawnTimer > spawnFrequency)
            {
                // The timer advances by the interval rather than jumping to now, so spawning keeps
                // its cadence. For example, with a timer of 10, an interval of 0.5 and now at
                // 10.6, one image spawns and the timer becomes 10.5.
                lastSpawnTimer += spawnFrequency;
                spawnFrequency = Random.Range(spawnFrequencyMin, spawnFrequencyMax);
                

                UIFloatingImage uiFloatingImageToGo = GetNextPoolItem();
                uiFloatingImageToGo.gameObject.SetActive(true);

                uiFloatingImageToGo.StartFloating(now, Random.Range(floatingDurationMin, floatingDurationMax));

                floatingList.Add(uiFloatingImageToGo);
            }
        }
        else
        {
            // After StopSpawn, the controller stays active until the last image finishes.
            if(floatingList.Count == 0)
            {
                isActive = false;
            }
        }

    }
}
