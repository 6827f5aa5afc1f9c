/*
 * Loops the clip named SpriteScroller on the given Animation by restarting it from Update. At set
 * points in each cycle, every Image under ElementA and ElementB gets a random sprite from
 * RandomImages. StartAnimation and StopAnimation show or hide both elements, and with autoPlay
 * they follow this component's enable and disable.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class SpriteScrollerAnimator : MonoBehaviour
{
  public Animation scrollAnimation;
  public bool autoPlay;
  public GameObject ElementA;
  public GameObject ElementB;
  public Sprite[] RandomImages;

  private bool playing = false;
  private bool firstHalf = false;

  private Image[] imagesOfA;
  private Image[] imagesOfB;

  void Awake()
  {
    // Images are collected once here, so images added to the elements later are never randomized.
    this.imagesOfA = this.ElementA.GetComponentsInChildren<Image>();
    this.imagesOfB = this.ElementB.GetComponentsInChildren<Image>();

    this.ElementA.SetActive(false);
    this.ElementB.SetActive(false);
    this.playing = false;
  }
  
  public void StartAnimation()
  {
    this.ElementA.SetActive(true);
    this.ElementB.SetActive(true);
    this.scrollAnimation.Stop();
    this.scrollAnimation["SpriteScroller"].time = 0;
    this.scrollAnimation.Play("SpriteScroller");
    this.playing = true;
    this.firstHalf = true;
  }

  public void StopAnimation()
  {    
    this.scrollAnimation.Stop();
    this.ElementA.SetActive(false);
    this.ElementB.SetActive(false);
    this.playing = false;
    this.firstHalf = false;
  }

  void OnEnable()
  {
    if (this.autoPlay)
    {
      StartAnimation();
    }
  }

  void OnDisable()
  {
    if (this.autoPlay)
    {
      StopAnimation();
    }
  }

  void Update()
  {
    if (this.playing)
    {
      // Element A's images change when the clip passes its halfway mark, and element B's when it
      // finishes, just before the restart.
      if (this.firstHalf)
      {
        if (this.scrollAnimation["SpriteScroller"].normalizedTime >= 0.5f)
        {
          this.firstHalf = false;
          SetupRandomImages(this.imagesOfA, this.RandomImages);
        }
      }
      else
      {
        if (!this.scrollAnimation.isPlaying)
        {
          this.firstHalf = true;
          SetupRandomImages(this.imagesOfB, this.RandomImages);
          this.scrollAnimation.Stop();
          this.scrollAnimation["SpriteScroller"].time = 0;
          this.scrollAnimation.Play("SpriteScroller");
        }
      }
    }
  }

  private void SetupRandomImages(Image[] images, Sprite[] sprites)
  {
    for (int i = 0; i < images.Length; ++i)
    {
      // Random.Range with int arguments excludes the upper bound, so any index from 0 to Length-1
      // can be picked.
      images[i].sprite = sprites[UnityEngine.Random.Range(0, sprites.Length)];
    }
  }
}
