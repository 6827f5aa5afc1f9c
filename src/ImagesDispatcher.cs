/*
 * Spawns pooled copies of imagePrefab at random spots inside this RectTransform, spins each one
 * and fades its color through three stages until its randomized lifetime runs out, then returns it
 * to the pool. At most maxNum images are visible, and a new one appears no sooner than
 * emissionFrequency seconds after the last, which is used as an interval. The whole update can be
 * thinned out to run only every updateEveryFrames frames.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ImagesDispatcher : MonoBehaviour {

    // Editor public
    public Image imagePrefab;

    // Editor public
	public int maxNum;
    public float emissionFrequency;

    public float lifeSpanBase;
    public float lifeSpanVarianceFactor;
    public float rotationSpeedBase;
    public float rotationSpeedVarianceFactor;
    public bool reflectRotation;

    public Color initialColor;
    public Color midColor;
    public Color FinalColor;

	public int updateEveryFrames = 1;

    // Internal
    class ImageData {
        public Image image;
        public float startTime;
        public float lifeTime;
        public float rotationSpeed;
    }
    private RectTransform myTransform;

    private QueuePool<Image> imagesPool;
    private List<ImageData> visibleImages;
    private float nextSpawnAt;
    private float cumulativeSpawnRandomError;
	private int updateDelay;

    // Use this for initialization
    void Awake () {
		myTransform = transform as RectTransform;
        imagesPool = new QueuePool<Image>(imagePrefab, transform, maxNum);
        visibleImages = new List<ImageData>();
        nextSpawnAt = Time.time;
		updateDelay = 1;
    }
	
	// Update is called once per frame
    void Update () {

		// Awake sets the counter to 1 so the first frame runs; afterwards, with updateEveryFrames
		// = 3, work happens on frames 1, 4, 7 and so on.
		if (--updateDelay > 0) {
			return;
		}

        // Should we emit a new one?
        if (nextSpawnAt <= Time.time && visibleImages.Count < maxNum) {
            Image image = imagesPool.GetItemFromPool();
            // A random point in the rect, shifted by the pivot, gives a position relative to the
            // pivot; with width 100 and pivot x 0.5, x falls in -50 to 50.
            image.rectTransform.anchoredPosition = new Vector2(Random.value * myTransform.rect.width, Random.value * myTransform.rect.height) - new Vector2(myTransform.pivot.x * myTransform.rect.width, myTransform.pivot.y * myTransform.rect.height);
            image.rectTransform.localScale = Vector3.one;
            image.rectTransform.eulerAngles = new Vector3(0f, 0f, Random.value * 360f);
            image.color = initialColor;

            ImageData data = new ImageData {
                image = image,
                startTime = Time.time,
                lifeTime = lifeSpanBase + Random.Range(-1f, 1f) * lifeSpanVarianceFactor,
                rotationSpeed = (reflectRotation ? Mathf.Sign(Random.Range(-1f, 1f)) : 1f) * rotationSpeedBase + Random.Range(-1f, 1f) * rotationSpeedVarianceFactor
            };

            visibleImages.Add(data);

            nextSpawnAt = Time.time + emissionFrequency;
        }

        // Update existing images
        for (int i = visibleImages.Count - 1; i >= 0; --i) {
            float ts = Time.time - visibleImages[i].startTime;

            if (ts >= visibleImages[i].lifeTime) {
                imagesPool.ReleaseItem(visibleImages[i].image);
                visibleImages.RemoveAt(i);
            } else {
                // Rotation
                visibleImages[i].image.rectTransform.Rotate(Vector3.forward, visibleImages[i].rotationSpeed * Time.deltaTime);

                // Changing color
                if (ts > visibleImages[i].lifeTime / 2f) {
                    visibleImages[i].image.color = Color.Lerp(midColor, FinalColor, (ts - visibleImages[i].lifeTime / 2f) / (visibleImages[i].lifeTime / 2f));
                } else {
                    visibleImages[i].image.color = Color.Lerp(initialColor, midColor, ts / (visibleImages[i].lifeTime / 2f));
                }
            }
        }

		updateDelay = updateEveryFrames;
    }
}
