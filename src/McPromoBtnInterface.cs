using System;
using UnityEngine;

/// <summary>
/// Each of the ids, click callback, sound, badge type and sibling transform has a setter; only the
/// two ids have getters.
/// </summary>
public interface McPromoBtnInterface
{
    #region Public Methods

    // promo system id setter/getter
    void SetPromoSystemId(string promoSystemId);
    string GetPromoSystemId();

    // offer id setter/getter
    void SetOfferId(string offerId);
    string GetOfferId();

    // click callback setter
    void SetClickCallback(Action<string> clickCallback);

    // click sound name setter
    void SetClickSoundName(string clickSndName);

    // set the badge type
    void SetBadgeType(UIPromoBadgeController.BadgeType badgeType);

    // set the transform used for deciding the sibling index
    void SetTransformForSiblingIndex(Transform transformForSiblingIndex);

    // setup the button
    void Setup();

    // enable the button
    void SetEnabled(bool value);

    // check if the button is active
    bool IsActive();

    // unload assets
    void OnUnloadBundle();

    #endregion
}
