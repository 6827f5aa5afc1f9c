/*
 * Recycles a small pool of entry objects to show a long vertical list. Populate stores the
 * content, sizes the content rect for every element and places the first few entries. Each scroll
 * change then moves entries judged out of range into a hidden waiting container. It also pulls
 * pooled entries back for indices entering the view, creating new pool objects when none wait.
 * Entries are laid out top to bottom at a fixed step of element height minus overlap, and
 * listeners are told when the view moves and when entries leave or join.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;

public class PoolingScroller : MonoBehaviour
{
    #region Variables

    //listeners
    public delegate void ElementClicked(PoolingSliderEntry clickedElement);

    public delegate void ElementIsIn(PoolingSliderEntry elementIn);

    public delegate void ElementIsOut(PoolingSliderEntry elementOut);

    public delegate void SliderMoved(Vector2 pos);

    //Prefab to instantiate
    [SerializeField]
    private PoolingSliderEntry entryPrefab;

    //Container of all entries
    [SerializeField]
    private GameObject scrollerContent;

    //Container of all waiting entries
    [SerializeField]
    private GameObject waitingElementsContainer;

    //scroll bar
    [SerializeField]
    private ScrollRect scrollRect;

    /// <summary>
    /// Only the y component enters the layout: each element's step is oneElementSize.y minus
    /// overlapAmount.y, so the default of zero vertical overlap stacks entries edge to edge.
    /// </summary>
    [SerializeField]
    private Vector2 overlapAmount = new Vector2(80, 0);

    //The gap between the top and the bottom view with the top and bottom element
    [SerializeField]
    private float offset;

    /// <summary>
    /// Entries currently parented under the content and active; sorted by Index at the end of each
    /// scroll update.
    /// </summary>
    private List<PoolingSliderEntry> activeElements;

    //Containers used to store intantiated objects
    private List<PoolingSliderEntry> waitingElements;

    //The list with all the elements in the scroller view
    private List<object> contentList;

    //Number of elements active at the same time
    private const int maxActiveElements = 8;
    /// <summary>
    /// Entries whose Index is within this many of the last index are not recycled while their local
    /// y is at or below viewBottom, so the end of the list stays populated.
    /// </summary>
    private const int maxVisibleElements = 6;

    private const int maxWaitingElements = 5;

    //Number of elements in The content list
    private int elementCount;
    /// <summary>
    /// Measured from the first entry's sizeDelta in Populate; all layout math uses this one size
    /// for every entry.
    /// </summary>
    private Vector2 oneElementSize;

    //Variables used to see if The script has been initialized
    private bool initialized;
    /// <summary>
    /// Nothing in this class sets this, and Signal_OnValueChanged ignores every call until it is
    /// true.
    /// </summary>
    public bool canBeUpdated = false;

    //Last frame position of the container
    private Vector3 lastFramePosition;

    //Rect transform of the container
    private RectTransform scrollerContentRT;

    //View height to prevent and clamp scroller out of the borders
    private float viewHeight;

    /// <summary>
    /// Full content height: for 10 elements of height 200 with overlap 20, it is 200*10 - 20*9 =
    /// 1820.
    /// </summary>
    private float maxHeight;

    /// <summary>
    /// Only y is set, as the distance between view height and content height; with a 1200 view and
    /// 1820 content it is 620.
    /// </summary>
    private Vector2 maxPosition;

    //Event triggered when a clicked on any entry
    public event ElementClicked ElementClickedListeners;

    //Event triggered when a element is removed
    public event ElementIsOut ElementIsOutListeners;

    //Event triggered when a element is added
    public event ElementIsIn ElementIsInListeners;

    //Event triggered when scroller is moved
    public event SliderMoved SliderMovedListeners;

    #endregion

    #region Initialization

    /// <summary>
    /// Reuses existing lists if present, resets the content to the top and records its position so
    /// InsertTail can tell scroll direction. It also replaces the serialized scrollRect with this
    /// object's own ScrollRect.
    /// </summary>
    private void Initialize()
    {
        activeElements = activeElements ?? new List<PoolingSliderEntry>();
        waitingElements = waitingElements ?? new List<PoolingSliderEntry>();

        scrollerContentRT = scrollerContent.GetComponent<RectTransform>();
        scrollerContentRT.anchoredPosition = new Vector2(0, 0);
        lastFramePosition = scrollerContent.GetComponent<Transform>().localPosition;

        initialized = true;
        scrollRect = this.GetComponent<ScrollRect>();
    }

    #endregion

    #region Slider movement

    /// <summary>
    /// Called on each scroll change. The first call after Populate only runs Initialize, which
    /// snaps the content back to the top, and returns. Later calls notify SliderMovedListeners,
    /// recycle entries judged out of range, fill missing indices up to viewBottom, then reorder
    /// siblings.
    /// </summary>
    public void Signal_OnValueChanged( Vector2 containerPos )
    {
        if( !canBeUpdated )
            return;
        if (!initialized)
        {
            Initialize();
            return;
        }
        
        Vector2 scrollRectPos = this.scrollerContentRT.anchoredPosition;
        if (SliderMovedListeners != null)
                SliderMovedListeners(scrollRectPos);


        // Distance from the content top to the bottom edge of the view; with the content scrolled
        // 1000 and a 1200 view it is 2200.
        float viewBottom = Math.Abs( scrollRectPos.y ) + viewHeight;
        //Check out of view elements in active list to put them in the waiting list
        List<PoolingSliderEntry> quitList = new List<PoolingSliderEntry>();
        for( int i = 0; i < activeElements.Count; i++ )
        {
            if( activeElements[i] == null )
                continue;
            // An entry is recycled when its local y plus offset is at or below the scrolled
            // distance, or when its local y exceeds viewBottom.
            if (activeElements[i].transform.localPosition.y + this.offset <= Math.Abs(scrollRectPos.y) ||
                activeElements[i].transform.localPosition.y > viewBottom )
            {
                // With 20 elements, indices 14 to 19 are kept while their local y is at or below
                // viewBottom.
                if (activeElements[i].Index >= this.elementCount - maxVisibleElements && activeElements[i].transform.localPosition.y <= viewBottom)
                    continue;
                quitList.Add( activeElements[i] );
                activeElements[i].transform.SetParent( this.waitingElementsContainer.transform );
                activeElements[i].gameObject.SetActive( false );
                if (ElementIsOutListeners != null)
                    ElementIsOutListeners(activeElements[i]);
                waitingElements.Add( activeElements[i] );
            }
        }
        // Removal waits for this second loop because removing inside the loop above would shift
        // the list under its running index.
        for( int i = 0; i < quitList.Count; i++ )
        {
            activeElements.Remove( quitList[i] );
        }

        //Check if we need another element at the top
        int contentIndex = Mathf.FloorToInt( Mathf.Abs( this.scrollerContent.transform.localPosition.y ) / (this.oneElementSize.y - this.overlapAmount.y) ) - 4; 
        // The start index steps back four elements from the one at the current scroll, then is
        // clamped to 0: scrolled 1000 with a step of 200 gives 5 - 4 = 1.
        if( contentIndex < 0 ) contentIndex = 0;
        // Walks indices while size*i - overlap*(i-1) is below viewBottom; with step 200, no
        // overlap and viewBottom 2200 it tries 1 to 10, and InsertTail ignores indices past the
        // last element.
        while( oneElementSize.y * contentIndex - this.overlapAmount.y * (contentIndex - 1) < viewBottom )
        {
            if( !IsIndexActive( contentIndex ) )
            {
                this.InsertTail( contentIndex );
            }
            ++contentIndex;
        }

        // Updated only after all insertions, so every InsertTail in this call compares against the
        // previous call's position.
        lastFramePosition = this.scrollerContent.GetComponent<Transform>().localPosition;

        // An ascending sort followed by SetAsFirstSibling on each entry leaves the highest index
        // first and index 0 last, so lower indices render on top where entries overlap.
        activeElements.Sort( CompareElementsByIndex );

        foreach( PoolingSliderEntry child in activeElements )
        {
            child.transform.SetAsFirstSibling();
        }
    }

    //Insert another element
    private void InsertTail( int contentIndex )
    {
        // Indices outside 0 to elementCount-1 are ignored, which bounds the fill loop in
        // Signal_OnValueChanged.
        if( contentIndex < 0 || contentIndex > this.elementCount - 1 )
        {
            return;
        }
        if( this.waitingElements.Count > 0 )
        {
            PoolingSliderEntry entry = waitingElements[0];
            waitingElements.RemoveAt( 0 );
            entry.SetValues( this.contentList[contentIndex], contentIndex );
            entry.transform.SetParent( this.scrollerContent.transform );

            // When the content has moved up since the last recorded position, the entry goes last
            // among siblings, otherwise first; the re-sort at the end of Signal_OnValueChanged
            // then sets the final order.
            if (this.scrollerContent.GetComponent<Transform>().localPosition.y > lastFramePosition.y)
            {
                entry.transform.SetAsLastSibling();
            }
            else
            {
                entry.transform.SetAsFirstSibling();
            }
            
            Vector3 newPosition;
            if( contentIndex == 0 )
            {
                newPosition = new Vector3( 0 , 0 , 0 );
            }
            else
            {
                // Same layout as Populate: index 3 with height 200 and overlap 20 sits at y =
                // -(600 - 60) = -540.
                newPosition = new Vector3( 0, -(this.oneElementSize.y * contentIndex - this.overlapAmount.y*contentIndex), 0 );
            }
            entry.GetComponent<RectTransform>().anchoredPosition = newPosition;
            entry.gameObject.SetActive( true );

            this.activeElements.Add( entry );
            if (ElementIsInListeners != null)
                ElementIsInListeners(entry);
        }
        else
        {
            // CreateWaiting adds exactly one pooled entry, so the retry takes the branch above and
            // recurses only once.
            CreateWaiting();
            this.InsertTail( contentIndex );
        }
    }

    #endregion

    #region Initial Population

    /// <summary>
    /// Destroys every pooled entry, active or waiting, and empties both lists; entries whose
    /// GameObject already tests false are skipped.
    /// </summary>
    public void Clear()
    {
        if (activeElements != null)
        {
            for (int i = 0; i < activeElements.Count; i++)
            {
                if (activeElements[i].gameObject)
                    GameObject.Destroy(activeElements[i].gameObject);
            }
            activeElements.Clear();
        }
        if (waitingElements != null)
        {
            for (int i = 0; i < waitingElements.Count; i++)
            {
                if (waitingElements[i].gameObject)
                    GameObject.Destroy(waitingElements[i].gameObject);
            }
            waitingElements.Clear();
        }
    }

    //Method used to add the first entries into the scroller
    public void Populate(List<object> contentList, int count )
    {
        // Can be called again to reload: it re-initializes, destroys the old pool and starts fresh
        // lists. count sets elementCount and the content height, while at most eight entries are
        // created from contentList.
        this.contentList = contentList;

        initialized = false;
        StopAllCoroutines();
        Initialize();

        this.Clear();

        activeElements = new List<PoolingSliderEntry>();
        waitingElements = new List<PoolingSliderEntry>();

        elementCount = count;

        // Creates min(contentList.Count, 8) entries, e.g. 3 for a three-item list; further entries
        // come from CreateWaiting while scrolling.
        int numberOfElements =  Mathf.Min(contentList.Count, maxActiveElements);;

        //Creating the pooling entries

        for( int i = 0; i < numberOfElements; i++ )
        {
            PoolingSliderEntry entry = Instantiate( entryPrefab, scrollerContent.transform ).GetComponent<PoolingSliderEntry>();
            entry.SetValues( contentList[i], i );
            this.activeElements.Add( entry );

            Vector3 newPosition;
            if( i == 0 )
            {
                // The first entry fixes the element size, content height and view height; later
                // entries and all scroll math use these values.
                this.oneElementSize = entry.GetComponent<RectTransform>().sizeDelta;
                maxHeight = oneElementSize.y * elementCount - this.overlapAmount.y * (elementCount -1);
                viewHeight = GetComponent<RectTransform>().sizeDelta.y;
                maxPosition.y = Mathf.Abs(viewHeight -maxHeight);                

                this.scrollerContent.GetComponent<RectTransform>().sizeDelta = new Vector2( scrollerContent.GetComponent<RectTransform>().sizeDelta.x,maxHeight);
                newPosition = new Vector3( 0, 0, 0 );
            }
            else
            {
                newPosition = new Vector3( 0 , -(this.oneElementSize.y * i - this.overlapAmount.y*i) , 0 );
            }
            entry.GetComponent<RectTransform>().anchoredPosition = newPosition;

            entry.transform.SetAsFirstSibling();
        }

        // Leaving this false makes the next Signal_OnValueChanged re-run Initialize instead of
        // recycling.
        initialized = false;
    }

    private void CreateWaiting()
    {
        PoolingSliderEntry entry = Instantiate( entryPrefab, waitingElementsContainer.transform ).GetComponent<PoolingSliderEntry>();
        entry.gameObject.SetActive( false );
        this.waitingElements.Add( entry );
    }

    #endregion

    #region Helper Methods

    /// <summary>
    /// Orders entries ascending by Index, returning -1, 0 or 1.
    /// </summary>
    private int CompareElementsByIndex( PoolingSliderEntry x, PoolingSliderEntry y )
    {
        if( x.Index > y.Index )
        {
            return 1;
        }
        if( x.Index == y.Index )
        {
            return 0;
        }

        return -1;
    }

    /// <summary>
    /// Linear scan over the active entries, run once per candidate index in the fill loop.
    /// </summary>
    private bool IsIndexActive( int indexToCheck )
    {
        foreach( PoolingSliderEntry element in activeElements )
        {
            if( element.Index == indexToCheck )
                return true;
        }

        return false;
    }

    #endregion
}
