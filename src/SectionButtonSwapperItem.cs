/*
 * SectionBarItem variant that forwards state changes to a ButtonStateSwapper on the same object.
 * The swapper is fetched in Setup, so Setup must run before the setters.
 */
using UnityEngine;

[RequireComponent(typeof(ButtonStateSwapper))]
public class SectionButtonSwapperItem : SectionBarItem {

  private ButtonStateSwapper buttonState;

  public override void Setup(int index) {
    base.Setup(index);
    this.buttonState = GetComponent<ButtonStateSwapper>();
  }
  
  public override void SetEnabled(bool enabled) {
    // Compared before the base call changes the state, so the swapper hears only real changes; the
    // base SetSelected may call this override to re-enable a disabled item.
    bool dirty = this.isEnabled ^ enabled;
    base.SetEnabled(enabled);
    if (!dirty) return;
    if (enabled) {
      this.buttonState.SetEnabled();
    }
    else {
      this.buttonState.SetDisabled();
    }
  }

  public override void SetSelected(bool selected) {
    bool dirty = this.isSelected ^ selected;
    base.SetSelected(selected);
    if (!dirty) return;
    this.buttonState.SetSelected(selected);
  }
}
