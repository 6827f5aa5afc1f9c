/*
 * Contract for a shop promo badge: it takes prices by product id, localized text, a countdown, a
 * click action and graphics, and it plays enter and exit animations while exposing whether it is
 * idle and how long its exit lasts.
 */
using System;
using UnityEngine;

public interface McPromoBadgeShopInterface
{
    #region Properties

    bool IsInIdleState { get; }

    float ExitAnimationDuration { get; }

    #endregion

    #region Public Methods

    void SetupPrices(string productId);
    void SetupIdleEnterAnimationEvent(Action action);
    void ForceIdleState();
    void SetButtonUnlockedState(bool value);
    void SetupLanguageContents();
    void SetupTimer(double remainingTime);
    void SetupButtonAction(Action action);
    void SetPromoGfx(UIPromoGfx promoGfx);
    void SetupCustomGfx();

    void TriggerEnterAnimation(bool advanceForward);
    void TriggerExitAnimation(bool advanceForward);

    #endregion
}
