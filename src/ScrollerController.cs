/*
 * Turns a ScrollRect into a paged carousel: items sit at fixed spacing along one axis, and the
 * content settles on one item after each drag or navigation call. Init sizes the content, lays out
 * its active children and jumps to a start index. Each frame, Update picks a snap target once the
 * release speed drops, eases toward it, holds the content inside optional drag limits, tracks the
 * nearest item and hides items outside the viewport. Positions pass between item index, a
 * normalized value (0 and 1 are the first and last item centres) and the content's local position,
 * all using one layout formula.
 */
using System;
using DALTETEC.Core;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class ScrollerController : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler {
  public bool horizontal = true;
  /// <summary>
  /// Number of slots used for layout and snapping; Init sets it to the active child count, or to
  /// preSize when that is zero or more.
  /// </summary>
  public int scrollTotItems = 1;
  public bool initOnStart = true;
  public GameObject scrollerContent;
  /// <summary>
  /// Gap before the first and after the last item, in content units along the scroll axis;
  /// itemsSpace is the gap between items and itemSize each item's length.
  /// </summary>
  public float itemsMargin;
  public float itemsSpace;
  public float itemSize;
  /// <summary>
  /// Added to every computed content position, moving the point where a snapped item comes to rest.
  /// </summary>
  public float offset = 0f;
  public bool autoResizeOnAwake = false;
  /// <summary>
  /// Release speed, in ScrollRect velocity units, below which Update stops waiting for inertia and
  /// picks a snap target.
  /// </summary>
  public float slideVelThreshold = 500f;
  /// <summary>
  /// Multiplied by the frame time to get the fraction of the remaining distance covered per frame
  /// while easing.
  /// </summary>
  public float lerpCoeff = 7.5f;
  public bool changeLastSiblingEnabled = false;
  public bool snappingOn = true;
  /// <summary>
  /// Scale an item reaches at one itemSize or more from the viewport centre; a value of 1 turns the
  /// effect off.
  /// </summary>
  public float itemsScaleOut = 1f;
  public bool disactivateItemsOutOfScroll = true;
  /// <summary>
  /// Fired with the new current index whenever it changes, from the navigation calls,
  /// SetScrollActualItemIdx and Update's tracking.
  /// </summary>
  public Signal onActualItemIdxChanged = Signal.Create<int>();
  /// <summary>
  /// haveToSnap means a release or jump still needs a snap target; lerping means the content is
  /// easing toward snapValueTo; dragging means the pointer is holding the content.
  /// </summary>
  private bool haveToSnap = false;
  private bool lerping = false;
  private bool dragging = false;
  /// <summary>
  /// Target as a normalized position, always a multiple of scrollNormalizedItemsStep.
  /// </summary>
  private float snapValueTo = 0f;
  private int scrollActualItemIdx = 0;
  /// <summary>
  /// Normalized distance between neighbouring items, 1/(scrollTotItems-1); for example, 5 items
  /// give 0.25.
  /// </summary>
  private float scrollNormalizedItemsStep = 0f;
  private RectTransform scrollerContentRectTransform;
  private ScrollRect scrollRect;
  private GameObject[] items = new GameObject[0];
  /// <summary>
  /// Every object Init has found under the content, in first-seen order; GetItemFromPool takes
  /// indices into this list.
  /// </summary>
  private List<GameObject> itemsPool = new List<GameObject>();
  /// <summary>
  /// checkVel stays false for the first frame after a release so the ScrollRect can report its
  /// inertia speed. maxVel keeps the peak release speed: positive when moving toward lower indices,
  /// negative toward higher ones.
  /// </summary>
  private bool checkVel = false;
  private float maxVel = 0f;
  private bool withDragLimit = false;
  private float dragMinIdx = 0f, dragMaxIdx = 1f;
  /// <summary>
  /// Content position range along the scroll axis that matches dragMinIdx and dragMaxIdx;
  /// SetupMinMaxDragIdx sets it.
  /// </summary>
  private float minPos, maxPos;

  public GameObject[] Items() {
    return items;
  }
  
  public void PrepareToFill() {}

  /// <summary>
  /// Only children currently under scrollerContent are counted. Items that deactivation or
  /// DeattachChild moved to this object's parent are left out until they are brought back.
  /// </summary>
  public void Init(int preSize = -1, int scrollId = 0) {
    var totalItems = 0;
    for (int i = 0, j = scrollerContent.transform.childCount; i < j; ++i) {
      var obj = scrollerContent.transform.GetChild(i).gameObject;
      if (obj.activeSelf) totalItems++;
      // Inactive children join the pool too, and a child already in it is not added twice.
      if (itemsPool != null && !itemsPool.Contains(obj)) itemsPool.Add(obj);
    }
    
    scrollTotItems = preSize < 0 ? totalItems : preSize;
    items = new GameObject[totalItems];
    this.dragging = false;
    this.lerping = false;
    this.haveToSnap = false;
    this.scrollerContentRectTransform = scrollerContent.GetComponent<RectTransform>();
    this.scrollRect = GetComponent<ScrollRect>();
    this.scrollActualItemIdx = scrollId;
    this.scrollNormalizedItemsStep = 1.0f;
    if (this.scrollTotItems > 1) {
      this.scrollNormalizedItemsStep = 1.0f / ((float) (this.scrollTotItems - 1));
    }

    // Content length = 2*margin + n*size + (n-1)*space; with margin 10, size 100, space 20 and 3
    // items, that is 360.
    if (this.horizontal) {
      this.scrollerContentRectTransform.sizeDelta = new Vector2(
        this.itemsMargin * 2f + this.itemSize * scrollTotItems + this.itemsSpace * (scrollTotItems - 1),
        this.scrollerContentRectTransform.sizeDelta.y
      );
    } else {
      this.scrollerContentRectTransform.sizeDelta = new Vector2(
        this.scrollerContentRectTransform.sizeDelta.x,
        this.itemsMargin * 2f + this.itemSize * scrollTotItems + this.itemsSpace * (scrollTotItems - 1)
      );
    }
    int sub_i = 0;
    float bigSize = this.horizontal ? 
      this.scrollerContentRectTransform.sizeDelta.x : 
      this.scrollerContentRectTransform.sizeDelta.y;
    for (int i = 0; i < scrollerContent.transform.childCount; i++) {
      GameObject child = scrollerContent.transform.GetChild(i).gameObject;

      if (child.activeSelf) {
        RectTransform rt = child.GetComponent<RectTransform>();
        
        // Item centres are placed relative to the content's middle: with the numbers above, the
        // three items land at -120, 0 and 120. Vertical layout flips the sign so index 0 is at the
        // top.
        if (this.horizontal) {
          rt.localPosition = new Vector2(
            this.itemsMargin + sub_i * (itemSize + itemsSpace) + itemSize * 0.5f - bigSize * 0.5f,
            0.5f
          );
        } else {
          rt.localPosition = new Vector2(
            0.5f,
            -(this.itemsMargin + sub_i * (itemSize + itemsSpace) + itemSize * 0.5f - bigSize * 0.5f)
          );
        }

        this.items[sub_i] = child;
        sub_i++;
      }
    }
    
    // Jumps straight to scrollId without easing and fires the change signal.
    SetScrollActualItemIdx(this.scrollActualItemIdx);
  }

  /// <summary>
  /// Steps from the item nearest the live position, not from scrollActualItemIdx, and starts an
  /// eased move rather than a jump; at the first item nothing happens.
  /// </summary>
  public void GoToPrevious() {
    int nearestIdx = this.GetNearestIdx(this.GetNormalizedScrollPos());
    if (nearestIdx > 0) {
      nearestIdx--;
      this.lerping = true;
      this.snapValueTo = this.GetNormalizedSnap(nearestIdx);
      this.scrollActualItemIdx = nearestIdx;
      CallOnActualItemIdxChangedSignals();
      if (this.changeLastSiblingEnabled) this.items[this.scrollActualItemIdx].transform.SetAsLastSibling(); 
    }
  }

  /// <summary>
  /// Mirror of GoToPrevious; nothing happens at the last index.
  /// </summary>
  public void GoToNext() {
    int nearestIdx = this.GetNearestIdx(this.GetNormalizedScrollPos());
    if (nearestIdx < this.scrollTotItems - 1) {
      nearestIdx++;
      this.lerping = true;
      this.snapValueTo = GetNormalizedSnap(nearestIdx);
      this.scrollActualItemIdx = nearestIdx;
      CallOnActualItemIdxChangedSignals();
      if (this.changeLastSiblingEnabled) this.items[this.scrollActualItemIdx].transform.SetAsLastSibling(); 
    }
  }
  
  /// <summary>
  /// Limits are item indices and may be fractional; they become content positions here. Min and max
  /// are taken because in horizontal mode the content position falls as the index rises. Update
  /// then clamps the content into this range every frame and clamps snap targets to the limits.
  /// </summary>
  public void SetupMinMaxDragIdx(float _minDragIdx, float _maxDragIdx) {
    this.withDragLimit = true;
    this.dragMinIdx = _minDragIdx;
    this.dragMaxIdx = _maxDragIdx;
    var minIdxPos = IdxToPosition(this.dragMinIdx);
    var maxIdxPos = IdxToPosition(this.dragMaxIdx);
    if (horizontal) {
      this.minPos = Mathf.Min(minIdxPos.x, maxIdxPos.x);
      this.maxPos = Mathf.Max(minIdxPos.x, maxIdxPos.x);
    } else {
      this.minPos = Mathf.Min(minIdxPos.y, maxIdxPos.y);
      this.maxPos = Mathf.Max(minIdxPos.y, maxIdxPos.y);
    }
  }

  /// <summary>
  /// Moves the content instantly and zeroes the ScrollRect velocity. It also sets haveToSnap, so
  /// Update's snap pass still runs and settles on the nearest slot once the speed is below the
  /// threshold.
  /// </summary>
  public void SetScrollActualItemIdx(int value) {
    this.scrollActualItemIdx = value;
    if (this.scrollTotItems > 1) {
      SetNormalizedScrollPos((float) this.scrollActualItemIdx / ((float)(this.scrollTotItems - 1)));
    } else {
      SetNormalizedScrollPos(0f);
    }
    CallOnActualItemIdxChangedSignals();
    if (this.changeLastSiblingEnabled) this.items[this.scrollActualItemIdx].transform.SetAsLastSibling(); 

    if (this.itemsScaleOut != 1f) UpdateItemsScaleOut();

    this.scrollRect.velocity = Vector2.zero;
    this.haveToSnap = true;
    this.checkVel = false;
    this.maxVel = 0f;
  }

  public void OnBeginDrag(PointerEventData eventData) {
    this.lerping = false;
    this.dragging = true;
  }

  public void OnDrag(PointerEventData eventData) {
    this.lerping = false;
  }

  /// <summary>
  /// Resetting checkVel and maxVel makes Update skip one frame and then measure this release's
  /// speed from scratch.
  /// </summary>
  public void OnEndDrag(PointerEventData eventData) {
    this.dragging = false;
    this.haveToSnap = true;
    this.checkVel = false;
    this.maxVel = 0f;
  }

  public void SetNormalizedScrollPos(float value) {
    this.scrollerContentRectTransform.localPosition = NormalizedToPosition(value);
  }

  public int GetActualItemIdx() {
    return this.scrollActualItemIdx;
  }
  
  /// <summary>
  /// Moves a content child out to this object's parent and deactivates it; an index at or past the
  /// child count is ignored.
  /// </summary>
  public void DeattachChild(int idx) {
    if (idx >= this.scrollerContent.transform.childCount) return;
    var child = this.scrollerContent.transform.GetChild(idx);
    child.SetParent(this.transform.parent, false);
    child.gameObject.SetActive(false);
  }
  
  /// <summary>
  /// Brings pooled object idx back under the content if it has left, activating it unless told not
  /// to, and puts it at sibling position idx. Returns null when idx is past the end of the pool.
  /// </summary>
  public GameObject GetItemFromPool(int idx, bool activating = true) {
    if (this.itemsPool != null && idx < this.itemsPool.Count) {
      var child = this.itemsPool[idx].transform;
      if (child.parent != this.scrollerContent.transform) {
        child.SetParent(this.scrollerContent.transform, false);
        if (activating) child.gameObject.SetActive(true);
      }
      child.SetSiblingIndex(idx);
      return child.gameObject;
    }
    return null;
  }
  
  public int ItemsPoolSize() {
    return this.itemsPool == null ? 0 : this.itemsPool.Count;   
  }
  
  public List<GameObject> ItemsPool() {
    return this.itemsPool;
  }
  
  private void RestoreChilds() {
    if (this.itemsPool != null) {
      for (int i = this.itemsPool.Count, j = 0; j < i; ++j) {
        if (this.itemsPool[j] != null) {
          var child = this.itemsPool[j].transform;
            child.SetParent(this.scrollerContent.transform, false);
            child.gameObject.SetActive(true);
        }
      }
    }
  }

  /// <summary>
  /// start and end are the centres of the first and last item, measured from the content's leading
  /// edge; 0..1 interpolates between them. With the Init numbers (width 360, start 60, end 300),
  /// 0.5 gives pos 180 and content x = offset, so the middle item rests at the offset; 0 gives x =
  /// offset + 120, which brings item 0 there. The cross-axis coordinate is kept from the current
  /// position.
  /// </summary>
  private Vector2 NormalizedToPosition(float normalizedPos) {
    float start = this.itemsMargin + this.itemSize * 0.5f;
    float end = this.itemsMargin + 
      (this.itemSize + this.itemsSpace) * (this.scrollTotItems - 1) + 
      this.itemSize * 0.5f;
    float pos = start + (end - start) * normalizedPos;
    if (this.horizontal) {
      return new Vector2(
        this.offset + this.scrollerContentRectTransform.sizeDelta.x * 0.5f - pos, 
        this.scrollerContentRectTransform.localPosition.y
      );
    } else {
      return new Vector2(
        this.scrollerContentRectTransform.localPosition.x, 
        this.offset + (-this.scrollerContentRectTransform.sizeDelta.y * 0.5f + pos)
      );
    }
  }

  /// <summary>
  /// Same mapping as NormalizedToPosition, but from an item index, which may be fractional or
  /// outside the item range.
  /// </summary>
  public Vector2 IdxToPosition(float idx) {
    float pos = this.itemsMargin + this.itemSize * 0.5f + idx * (this.itemSize + this.itemsSpace);
    if (this.horizontal) {
      return new Vector2(
        this.offset + this.scrollerContentRectTransform.sizeDelta.x * 0.5f - pos, 
        this.scrollerContentRectTransform.localPosition.y
      );
    } else {
      return new Vector2(
        this.scrollerContentRectTransform.localPosition.x, 
        this.offset + (-this.scrollerContentRectTransform.sizeDelta.y * 0.5f + pos)
      );
    }
  }

  /// <summary>
  /// Where item idx sits inside the content, matching the layout Init applies; the other coordinate
  /// is copied from the content's own local position.
  /// </summary>
  public Vector2 IdxToLocalPosition(float idx) {
    float pos = this.itemsMargin + this.itemSize * 0.5f + idx * (this.itemSize + this.itemsSpace);
    if (this.horizontal) {
      return new Vector2(
        pos - this.scrollerContentRectTransform.sizeDelta.x * 0.5f, 
        this.scrollerContentRectTransform.localPosition.y
      );
    } else {
      return new Vector2(
        this.scrollerContentRectTransform.localPosition.x, 
        this.scrollerContentRectTransform.sizeDelta.y * 0.5f - pos
      );
    }
  }

  private void CallOnActualItemIdxChangedSignals() {
    this.onActualItemIdxChanged.Invoke(this.scrollActualItemIdx);
  }

  /// <summary>
  /// Inverse of NormalizedToPosition: recovers the distance from the content's leading edge to the
  /// point now at the offset, then maps it so 0 and 1 are the first and last item centres. The
  /// result is not clamped, so overscroll gives values below 0 or above 1. When end equals start,
  /// as with one item, it returns 1.
  /// </summary>
  public float GetNormalizedScrollPos() {
    float childPos = 0;
    if (horizontal) {
      childPos = -(
        this.scrollerContentRectTransform.localPosition.x - 
        this.offset - 
        this.scrollerContentRectTransform.sizeDelta.x * 0.5f
      );
    } else {
      childPos = 
        this.scrollerContentRectTransform.localPosition.y - 
        this.offset + 
        this.scrollerContentRectTransform.sizeDelta.y * 0.5f;
    }
    float start = this.itemsMargin + this.itemSize * 0.5f;
    float end = this.itemsMargin + 
      (this.itemSize + this.itemsSpace) * (this.scrollTotItems - 1) + 
      this.itemSize * 0.5f;
    return end == start ? 
      1f :
      (childPos - start) / (end - start);
  }

  private float GetNearestSnap() {
    if (this.horizontal) {
      return this.scrollerContentRectTransform.sizeDelta.x * 0.5f - (
        this.itemsMargin + this.itemSize * 0.5f + 
        this.GetNearestIdx(this.GetNormalizedScrollPos() * (this.itemSize + this.itemsSpace))
      );
    } else {
      return this.scrollerContentRectTransform.sizeDelta.y * 0.5f - (
        this.itemsMargin + this.itemSize * 0.5f + 
        this.GetNearestIdx(this.GetNormalizedScrollPos() * (this.itemSize + this.itemsSpace))
      );
    }
  }

  /// <summary>
  /// Linear search, after clamping to 0..1, for the index whose slot is closest; on a tie the lower
  /// index wins because the comparison is strict. With 3 items (step 0.5), 0.3 gives distances 0.3,
  /// 0.2 and 0.7, so index 1; 0.25 ties between 0 and 1 and returns 0.
  /// </summary>
  private int GetNearestIdx(float normalizedPos) {
    normalizedPos = Mathf.Clamp(normalizedPos, 0f, 1f);

    int retIdx = 0;
    float smallestDist = normalizedPos;
    float nearestDistance = float.PositiveInfinity;
    float dist = 0f;
    for (int i = 0; i < this.scrollTotItems; ++i) {
      dist = Mathf.Abs(smallestDist - this.scrollNormalizedItemsStep * i);
      if (dist < nearestDistance) {
        nearestDistance = dist;
        retIdx = i;
      }
    }
    return Mathf.Clamp(retIdx, 0, this.scrollTotItems - 1);
  }

  private float GetNormalizedSnap(float idx) {
    return this.scrollNormalizedItemsStep * idx;
  }

  /// <summary>
  /// Scales and shifts each item by its distance from the ScrollRect's centre. It starts from the
  /// item's layout position, not its current one, so repeated calls do not accumulate shifts.
  /// </summary>
  private void UpdateItemsScaleOut() {
    float bigSize = this.horizontal ? 
      this.scrollerContentRectTransform.sizeDelta.x : 
      this.scrollerContentRectTransform.sizeDelta.y;
    RectTransform scrollRT = this.scrollRect.GetComponent<RectTransform>();
    for (int i = 0; i < this.scrollTotItems; ++i) {
      if (i >= this.items.Length) break;
      Transform itemTransform = this.items[i].transform;
      Vector3 inTransfLocalPos;
      if (horizontal) {
        inTransfLocalPos = new Vector2(
          this.itemsMargin + i * (itemSize + itemsSpace) + itemSize * 0.5f - bigSize * 0.5f,
          0.5f
        );
      } else {
        inTransfLocalPos = new Vector2(
          0.5f,
          -(this.itemsMargin + i * (itemSize + itemsSpace) + itemSize * 0.5f - bigSize * 0.5f)
        );
      }
      Vector3 itemLocalPos = scrollRT.InverseTransformPoint(this.scrollerContentRectTransform.TransformPoint(inTransfLocalPos));
      
      float itemPosPercentageIn = 1f;
      if (horizontal) {
        // Distance from the centre in item sizes, clamped to 0..1; the scale blends from 1 at the
        // centre to itemsScaleOut at one item size. For example, with itemsScaleOut 0.5 and size
        // 100, an item 50 units off gives 0.5 and a scale of 0.75.
        itemPosPercentageIn = Mathf.Abs(itemLocalPos.x) / this.itemSize;
      } else {
        itemPosPercentageIn = Mathf.Abs(itemLocalPos.y) / this.itemSize;
      }
      itemPosPercentageIn = Mathf.Clamp01(itemPosPercentageIn);
      float scaleOut = (1f - this.itemsScaleOut) * (1f - itemPosPercentageIn) + this.itemsScaleOut;
      
      // The item moves toward the centre by half the length it lost, closing the gap its shrinking
      // opens; at scale 0.75 and size 100, that is 12.5 units.
      float signal = Mathf.Sign(horizontal ? -itemLocalPos.x : -itemLocalPos.y);
      if (horizontal) {
        itemTransform.localPosition = inTransfLocalPos + new Vector3((1-scaleOut) * this.itemSize * signal * .5f, 0, 0);  
      } else {
        itemTransform.localPosition = inTransfLocalPos + new Vector3(0, (1-scaleOut) * this.itemSize * signal * .5f, 0);  
      }
      itemTransform.localScale = Vector3.one * scaleOut;
    }
  }

  /// <summary>
  /// Scales layout sizes to the screen against a 640-wide or 960-high base; for example, a screen
  /// 1280 pixels wide doubles them. Awake runs before Start, so Init lays out with the scaled
  /// values.
  /// </summary>
  void Awake() {
    if (this.autoResizeOnAwake) {
      float globalMultiplier = horizontal ? 
        Screen.width / 640f : 
        Screen.height / 960f;
      this.itemsMargin *= globalMultiplier;
      this.itemsSpace *= globalMultiplier;
      this.itemSize *= globalMultiplier;
    }
  }

  /// <summary>
  /// With initOnStart off, a caller must run Init before Update reaches the code that uses
  /// scrollRect.
  /// </summary>
  void Start () {
    this.dragging = false;
    this.lerping = false;
    this.haveToSnap = false;
    this.scrollerContentRectTransform = scrollerContent.GetComponent<RectTransform>();

    if (this.initOnStart) this.Init();
  }

  void Update () {
    // With snapping off, Update also skips easing, drag limits, index tracking and item
    // deactivation.
    if (!this.snappingOn) return;
    
    // If we have been released, find where to snap
    bool haveToUpdateItemsScale = this.haveToSnap || dragging || lerping;
    if (!this.dragging && this.haveToSnap) {
      // The first frame after a release only sets checkVel; from the next frame on, the peak speed
      // is recorded with its direction.
      if (this.checkVel) {
        float vel = this.scrollRect.velocity.magnitude;

        // In horizontal mode, a rightward velocity lowers the normalized position; in vertical
        // mode, a downward one does. So a positive maxVel means the content was heading toward
        // lower indices in both modes.
        if (this.horizontal) {
          if (this.scrollRect.velocity.x > 0f) {
            this.maxVel = Mathf.Max(vel, this.maxVel);
          } else {
            this.maxVel = Mathf.Min(-vel, this.maxVel);
          }
        } else {
          if (this.scrollRect.velocity.y < 0f) {
            this.maxVel = Mathf.Max(vel, this.maxVel);
          } else {
            this.maxVel = Mathf.Min(-vel, this.maxVel);
          }
        }

        if (vel < this.slideVelThreshold) {
          this.lerping = true;
          float normalizedScrollPos = this.GetNormalizedScrollPos();
          int nearestItemIdx = this.GetNearestIdx(normalizedScrollPos);
          if (this.withDragLimit) {
            // Clamped as floats, then truncated to int, so fractional limits round toward zero.
            nearestItemIdx = (int) Mathf.Clamp(nearestItemIdx, this.dragMinIdx, this.dragMaxIdx);
          }

          this.snapValueTo = this.GetNormalizedSnap(nearestItemIdx);
          // A release faster than 10 units that has already passed the nearest slot in its
          // direction of travel goes one item further, within the limits. Example with 5 items
          // (step 0.25): at position 0.30 the nearest is index 1 at 0.25, and a maxVel of -600
          // moves the target to index 2 at 0.5.
          if (Mathf.Abs(this.maxVel) > 10f) {
            if (
              normalizedScrollPos > this.snapValueTo && 
              this.maxVel < 0f && 
              nearestItemIdx < this.scrollTotItems - 1
            ) {
              if (
                !this.withDragLimit || 
                (this.withDragLimit && nearestItemIdx + 1f <= this.dragMaxIdx)
              ) {
                nearestItemIdx++;
                this.snapValueTo = this.GetNormalizedSnap(nearestItemIdx);
              }
            } else if (
              normalizedScrollPos < this.snapValueTo && 
              this.maxVel > 0f && 
              nearestItemIdx > 0
            ) {
              if (
                !this.withDragLimit || 
                (this.withDragLimit && nearestItemIdx - 1f >= this.dragMinIdx)
              ) {
                nearestItemIdx--;
                this.snapValueTo = this.GetNormalizedSnap(nearestItemIdx);
              }
            }
          }

          // Cleared only once a target is chosen; until then the check repeats each frame while
          // the inertia decays.
          this.haveToSnap = false;
        }
      }
      this.checkVel = true;
    }

    // Make the lerp to snap
    if (this.lerping) {
      float normalizedScrollPos = this.GetNormalizedScrollPos();
      // Exponential ease: each frame covers deltaTime*lerpCoeff of the remaining gap (0.016*7.5
      // covers 12%), and Mathf.Lerp caps that factor at 1.
      float newScrollPos = Mathf.Lerp(
        normalizedScrollPos,
        this.snapValueTo,
        TimeManager.Instance.MasterSource.DeltaTime * this.lerpCoeff
      );
      // Within 0.0003 the position lands exactly on the target, and the ScrollRect velocity is
      // zeroed so leftover inertia cannot push it off the slot.
      if (Mathf.Abs(newScrollPos - this.snapValueTo) < 0.0003f) {
        this.lerping = false;
        newScrollPos = this.snapValueTo;
        this.scrollRect.velocity = Vector2.zero;
      }
      SetNormalizedScrollPos(newScrollPos);
    }

    // Force moves when have added drag limits
    if (this.withDragLimit && this.scrollTotItems > 0) {
      // Writes the content position straight back into minPos..maxPos and zeroes velocity at the
      // edge, so neither a drag nor inertia carries it past the limits.
      if (horizontal) {
        if (this.scrollerContent.transform.localPosition.x < this.minPos) {
          this.scrollerContent.transform.localPosition = new Vector3(
            this.minPos,
            this.scrollerContent.transform.localPosition.y,
            this.scrollerContent.transform.localPosition.z
          );
          this.scrollRect.velocity = Vector2.zero;
        } else if (this.scrollerContent.transform.localPosition.x > this.maxPos) {
          this.scrollerContent.transform.localPosition = new Vector3(
            this.maxPos,
            this.scrollerContent.transform.localPosition.y,
            this.scrollerContent.transform.localPosition.z
          );
          this.scrollRect.velocity = Vector2.zero;
        }
      } else {
        if (this.scrollerContent.transform.localPosition.y < this.minPos) {
          this.scrollerContent.transform.localPosition = new Vector3(
            this.scrollerContent.transform.localPosition.x,
            this.minPos,
            this.scrollerContent.transform.localPosition.z
          );
          this.scrollRect.velocity = Vector2.zero;
        } else if (this.scrollerContent.transform.localPosition.y > this.maxPos) {
          this.scrollerContent.transform.localPosition = new Vector3(
            this.scrollerContent.transform.localPosition.x,
            this.maxPos,
            this.scrollerContent.transform.localPosition.z
          );
          this.scrollRect.velocity = Vector2.zero;
        }
      }
    }

    // Set idx
    if (haveToUpdateItemsScale && this.itemsScaleOut != 1f) UpdateItemsScaleOut();
    if (this.scrollTotItems > 0) {
      // The current index follows whichever slot is nearest the live position, so it changes
      // mid-drag; the signal fires only on a change.
      int newScrollActualItemIdx = GetNearestIdx(GetNormalizedScrollPos());
      if (newScrollActualItemIdx != this.scrollActualItemIdx) {
        this.scrollActualItemIdx = newScrollActualItemIdx;
        CallOnActualItemIdxChangedSignals();
        if (this.changeLastSiblingEnabled) this.items[this.scrollActualItemIdx].transform.SetAsLastSibling(); 
      }
    }

    // Disactivate items that go off the scroll
    if (this.disactivateItemsOutOfScroll && this.scrollTotItems > 0) {
      // scrollSize is half the viewport length, and vertical mode adds two item sizes of slack. An
      // item stays active while either of its edges lies within that distance of the viewport
      // centre; horizontal mode uses a strict comparison, vertical allows equality.
      float scrollSize = 0f;
      float halfItemSize = this.itemSize * 0.5f;
      if (horizontal) {
        scrollSize = 
          this.scrollRect.GetComponent<RectTransform>().rect.width * 0.5f;
      } else {
        scrollSize = 
          this.scrollRect.GetComponent<RectTransform>().rect.height * 0.5f + 
          itemSize * 2f;
      }
      for (int i = 0; i < this.scrollTotItems; ++i) {
        if (i >= this.items.Length) break;
        Transform child = this.items[i].transform;
        bool shouldBeActive = true;
        
        if (horizontal) {
          // The item's localPosition is read as content-local even after the item has moved to
          // another parent. SetParent with false keeps that value, so this test and the later
          // return into the content stay in agreement.
          Vector3 childLocalPos = this.scrollRect.transform.InverseTransformPoint(this.scrollerContent.transform.TransformPoint(child.localPosition));
          shouldBeActive = Mathf.Abs(childLocalPos.x - halfItemSize) < scrollSize || 
            Mathf.Abs(childLocalPos.x + halfItemSize) < scrollSize;
        } else {
          Vector3 childLocalPos = this.scrollRect.transform.InverseTransformPoint(this.scrollerContent.transform.TransformPoint(child.localPosition));
          shouldBeActive = Mathf.Abs(childLocalPos.y - halfItemSize) <= scrollSize || 
            Mathf.Abs(childLocalPos.y + halfItemSize) <= scrollSize;
        }
        
        
        // Hidden items leave the content for this object's parent and come back when visible; a
        // returning item keeps its local position but is placed last among the content's children.
        if (shouldBeActive != child.gameObject.activeSelf) {
          child.gameObject.SetActive(shouldBeActive);
          if (shouldBeActive) {
            child.SetParent(this.scrollerContent.transform, false);
          } else {
            child.SetParent(this.transform.parent, false);
          }
        }
      }
    }
  }

}
