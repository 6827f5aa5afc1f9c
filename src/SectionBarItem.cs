/*
 * A section bar entry with three states (normal, selected, disabled), kept in step with its
 * button's interactable flag; subclasses override the virtual setters to add visuals.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class SectionBarItem : MonoBehaviour {
  
  public enum SectionBarItemState {
    Normal,
    Selected,
    Disabled
  }

  [SerializeField] private Button btListener;
  
  public SectionBarItemState currentState { get; private set; }
  
  public int sectionIndex { get; private set; }
  
  public bool isSelected { get { return this.currentState == SectionBarItemState.Selected; } }
  public bool isEnabled { get { return this.currentState != SectionBarItemState.Disabled; } }

  public virtual void Setup(int index) {
    this.sectionIndex = index;
  }
  
  public virtual void AddButtonCallback(Action callback) {
    btListener.onClick.AddListener(delegate { callback(); });
  }

  public virtual void SetSelected(bool selected) {
    // Selecting or deselecting a disabled item enables it first, so either call leaves it Normal
    // or Selected.
    if (!this.isEnabled) {
      SetEnabled(true);
    }

    if (selected) {
      this.currentState = SectionBarItemState.Selected;
    }
    else {
      this.currentState = SectionBarItemState.Normal;
    }
  }

  public virtual void SetEnabled(bool enabled) {
    this.btListener.interactable = enabled;
    // Enabling a disabled item returns it to Normal, and enabling an enabled one keeps Normal or
    // Selected; disabling always ends in Disabled and drops any selection.
    if (!this.isEnabled) {
      this.currentState = SectionBarItemState.Normal;
    }
    if (!enabled) {
      this.currentState = SectionBarItemState.Disabled;
    }
  }

  public void Signal_OnClick() {
    
  }
}
