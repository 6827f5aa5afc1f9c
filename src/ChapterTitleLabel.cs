/*
 * Shows the title and flag of the chapter that the career 3D page currently reports, and swaps
 * them with a slide animation. When the reported chapter changes, Update starts an asynchronous
 * flag load through DynamicImageCacher. It then slides the label left until it is a full width
 * past its origin, commits the new text and sprite, and slides the label back. Initialize must run
 * before Update, which reads the cached RectTransform.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class ChapterTitleLabel : MonoBehaviour, DynamicImageCacher.IListener
{
    public Text titleText;
    public Image titleImage;
    public float movementSpeed = 1f;

    private RectTransform myRectTransform;
    private float originX;
    private UICareer3DPage career3DPageRef;
    private CanvasGroup myCanvasGroup;
    private Sprite loadedSprite;
    private CareerChapterUiData currentChapter;
    private CareerChapterUiData loadingChapter;
    /// <summary>
    /// Set by Initialize so the first chapter appears at once, without sliding out first.
    /// </summary>
    private bool firstTime;


    private void Start()
    {
    }

    private void Update()
    {
        CareerChapterUiData chapterAsigned = null;
        if (career3DPageRef != null)
        {
            chapterAsigned = career3DPageRef.GetCurrentVisualizedChapter();
        }

        if (chapterAsigned == null)
        {
            //nothing asigned so far
            currentChapter = null;
            loadingChapter = null;
        }

        if (currentChapter == null && myCanvasGroup != null)
        {
            //hide, no text to display
            myCanvasGroup.alpha = 0;
        }
        else if (currentChapter != null && myCanvasGroup != null)
        {
            //show
            myCanvasGroup.alpha = 1;
        }

        if (currentChapter == null || currentChapter != chapterAsigned)
        {
            // A load starts only when the target changes. Pending requests are dropped and
            // loadedSprite is cleared so that an older flag is not applied to the new chapter.
            if (loadingChapter == null || loadingChapter != chapterAsigned)
            {
                loadingChapter = chapterAsigned;
                Manager<DynamicImageCacher>.Get().StopAllRequests(this);
                loadedSprite = null;
                if (chapterAsigned != null)
                {
                    Manager<DynamicImageCacher>.Get().LoadSpriteWithID(this, chapterAsigned.FlagUiId);
                }
            }
            //if the element has already fully moved out of view, or just first time calling update, then change the text
            if (myRectTransform.anchoredPosition.x <= originX - myRectTransform.rect.width || firstTime)
            {
                firstTime = false;
                currentChapter = chapterAsigned;
                if (chapterAsigned != null)
                {
                    titleText.text = LocalizationManager.Instance.GetLocaleString(chapterAsigned.TextUiId);
                }
                if (loadedSprite != null)
                {
                    titleImage.sprite = loadedSprite;
                }

            }
            else
            {
                //keep sliding out
                myRectTransform.anchoredPosition = new Vector3(myRectTransform.anchoredPosition.x - (movementSpeed * TimeManager.deltaTime), myRectTransform.anchoredPosition.y);
            }
        }
        else
        {
            //slide back in if necessary
            if (myRectTransform.anchoredPosition.x < originX)
            {
                myRectTransform.anchoredPosition = new Vector3(myRectTransform.anchoredPosition.x + (movementSpeed * TimeManager.deltaTime), myRectTransform.anchoredPosition.y);
                // Clamps the last step's overshoot so the label rests exactly at originX.
                if (myRectTransform.anchoredPosition.x > originX) {
                    myRectTransform.anchoredPosition = new Vector3(originX, myRectTransform.anchoredPosition.y);
                }
            }
            
        }
        
    }

    public void Initialize(UICareer3DPage career3DPageRef)
    {
        if (myRectTransform == null)
        {
            myRectTransform = GetComponent<RectTransform>();
            // originX is captured only on the first Initialize, so a later call made while the
            // label is displaced keeps the original resting position.
            originX = myRectTransform.anchoredPosition.x;
        }
        firstTime = true;
        if (myCanvasGroup == null)
        {
            myCanvasGroup = GetComponent<CanvasGroup>();
        }
        currentChapter = null;
        loadingChapter = null;
        this.career3DPageRef = career3DPageRef;
    }

    public void OnSpriteLoaded(DynamicImageCacher.SpriteIdentifier spriteIdentifier)
    {
        loadedSprite = spriteIdentifier.sprite;
        // A sprite that arrives while the label is still sliding out is only stored here; the
        // commit in Update applies it.
        if (loadingChapter == currentChapter)
        {
            titleImage.sprite = loadedSprite;
        }

    }

    public void OnSpriteLoadingFailed(string id)
    {
    }

    public void OnTextureLoaded(DynamicImageCacher.TextureIdentifier textureIdentifier)
    {
    }

    public void OnTextureLoadingFailed(string id)
    {
    }
}
