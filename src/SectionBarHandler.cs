/*
 * Collects the SectionBarItem components under this object and drives selection and enabled state
 * across them, by list position or by GameObject name. Initialize must run first: it fixes the
 * order and gives each item its index through Setup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SectionBarHandler : MonoBehaviour {
  
  private List<SectionBarItem> sectionList;
  private Dictionary<string, SectionBarItem> sectionDict;
        
  public SectionBarItem currentSelectedItem { get; private set; }
  
  public int itemsCount {
    get {
      return this.sectionList == null ? 0 : this.sectionList.Count;
    }
  }

  public void Initialize() {
    // GetComponentsInChildren skips inactive objects by default, so sections hidden at this moment
    // are not registered; Dictionary.Add throws if two sections share a GameObject name.
    this.sectionList = new List<SectionBarItem>(this.GetComponentsInChildren<SectionBarItem>());
    this.sectionDict = new Dictionary<string, SectionBarItem>();
    for (int i=0; i < sectionList.Count; i++) {
      var section = sectionList[i];
      this.sectionDict.Add(section.name, section);
      section.Setup(i);
    }
  }

  // returns a section item based on the provided name
  public SectionBarItem GetSectionItemByName(string name) {
    SectionBarItem retVal;
    // Leaves retVal null when no section has that name.
    this.sectionDict.TryGetValue(name, out retVal);
    return retVal;
  }

  // returns a section item based on the index that it is placed in the scroll
  public SectionBarItem GetSectionItemByIndex(int index) {
    return (index < this.sectionList.Count) ? this.sectionList[index] : null;
  }

    
  public void SetSelectedByName(string name) {
    this.currentSelectedItem = null;
    // Every item with a matching name is selected, and the last one becomes currentSelectedItem;
    // if none matches, all are deselected and currentSelectedItem stays null.
    foreach (var item in this.sectionList) {
      if (item.name == name) {
        item.SetSelected(true);
        this.currentSelectedItem = item;
      }
      else if (item.isSelected) {
        item.SetSelected(false);
      }
    }
  }

  public void SetSelectedByIndex(int index) {
    this.currentSelectedItem = null;
    for (int i=0; i < this.sectionList.Count; ++i) {
      var item = this.sectionList[i];
      // An index outside the list deselects every item and leaves currentSelectedItem null.
      if (i == index) {
        item.SetSelected(true);
        this.currentSelectedItem = item;
      }
      else if (item.isSelected) {
        item.SetSelected(false);
      }
    }
  }
  
  public void SetEnabledByName(string name, bool enabled) {
    SectionBarItem section;
    if (this.sectionDict.TryGetValue(name, out section)) {
      section.SetEnabled(enabled);
    }
  }

  public void SetEnabledByIndex(int index, bool enabled) {
    if (index < this.sectionList.Count) {
      this.sectionList[index].SetEnabled(enabled);
    }
  }
}
