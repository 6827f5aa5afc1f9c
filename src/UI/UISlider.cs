// A horizontal slider of cup elements (logo, badge colour, gold): populated from contents, dragged sideways, telling listeners of moves, clicks and elements leaving or entering view.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UISliderElementContent
{
	public Sprite logo;
	public int eventId;
	public Color badgeColor;
	public bool isGold;

	public UISliderElementContent(Sprite logo, int eventId, Color badgeColor, bool isGold)
	{
		this.logo = logo;
		this.eventId = eventId;
		this.badgeColor = badgeColor;
		this.isGold = isGold;
	}
}

public class UISliderElement : MonoBehaviour
{
	public Image logoImage;
	public Image badgeImage;
	public GameObject goldEffect;
	public Button button;

	internal UISliderComponent slider;
	internal int index;
	internal bool inView;

	public UISliderElementContent Content { get; private set; }

	void Awake()
	{
		if (button != null)
			button.onClick.AddListener(OnClick);
	}

	private void OnClick()
	{
		if (slider != null)
			slider.OnElementClicked(this);
	}

	public void SetNewContent(UISliderElementContent content, int index = 0)
	{
		Content = content;
		this.index = index;
		if (logoImage != null)
			logoImage.sprite = content.logo;
		if (badgeImage != null)
			badgeImage.color = content.badgeColor;
		if (goldEffect != null)
			goldEffect.SetActive(content.isGold);
	}
}

public class UISliderComponent : MonoBehaviour, IDragHandler
{
	public UISliderElement elementPrefab;
	public RectTransform content;
	public float elementSpacing = 100f;
	public int maxVisibleElements = 4;
	public GameObject lightAnimation;
	public bool canBeUpdated = true;

	public event Action<Vector2> SliderMovedListeners;
	public event Action<UISliderElementContent> ElementClickedListeners;
	public event Action<UISliderElement> ElementIsOutListeners;
	public event Action<UISliderElement> ElementIsInListeners;

	private readonly List<UISliderElement> elements = new List<UISliderElement>();
	private bool horizontalScroll;

	public int GetMaxVisibleElements()
	{
		return maxVisibleElements;
	}

	public bool GetHorizontalScroll()
	{
		return horizontalScroll;
	}

	public void SetHorizontalScroll(bool enabled)
	{
		horizontalScroll = enabled;
	}

	public Vector2 GetMaxPosition()
	{
		return new Vector2(-Mathf.Max(0, elements.Count - maxVisibleElements) * elementSpacing, 0f);
	}

	public void Populate(List<UISliderElementContent> contents, int totalCount)
	{
		DestroyElements();
		AddElements(contents);
	}

	public void AddElements(List<UISliderElementContent> contents)
	{
		foreach (UISliderElementContent elementContent in contents)
		{
			UISliderElement element = Instantiate(elementPrefab, content);
			element.slider = this;
			element.SetNewContent(elementContent, elements.Count);
			element.GetComponent<RectTransform>().anchoredPosition = new Vector2(element.index * elementSpacing, 0f);
			element.inView = false;
			elements.Add(element);
		}
		UpdateView();
	}

	public void DestroyElements()
	{
		foreach (UISliderElement element in elements)
		{
			if (element != null)
				Destroy(element.gameObject);
		}
		elements.Clear();
		content.anchoredPosition = Vector2.zero;
	}

	public void SetLogoForElement(int eventId, Sprite logo)
	{
		foreach (UISliderElement element in elements)
		{
			if (element.Content.eventId == eventId)
			{
				element.Content.logo = logo;
				element.SetNewContent(element.Content, element.index);
			}
		}
	}

	public void StartLightAnimation()
	{
		if (lightAnimation != null)
			lightAnimation.SetActive(true);
	}

	public void StopLightAnimation()
	{
		if (lightAnimation != null)
			lightAnimation.SetActive(false);
	}

	internal void OnElementClicked(UISliderElement element)
	{
		if (ElementClickedListeners != null)
			ElementClickedListeners(element.Content);
	}

	public void OnDrag(PointerEventData eventData)
	{
		if (!horizontalScroll || !canBeUpdated)
			return;
		float x = Mathf.Clamp(content.anchoredPosition.x + eventData.delta.x, GetMaxPosition().x, 0f);
		content.anchoredPosition = new Vector2(x, content.anchoredPosition.y);
		if (SliderMovedListeners != null)
			SliderMovedListeners(content.anchoredPosition);
		UpdateView();
	}

	private void UpdateView()
	{
		foreach (UISliderElement element in elements)
		{
			float x = element.index * elementSpacing + content.anchoredPosition.x;
			bool inView = x > -elementSpacing && x < maxVisibleElements * elementSpacing;
			if (inView == element.inView)
				continue;
			element.inView = inView;
			if (inView && ElementIsInListeners != null)
				ElementIsInListeners(element);
			else if (!inView && ElementIsOutListeners != null)
				ElementIsOutListeners(element);
		}
	}
}
