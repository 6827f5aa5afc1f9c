/*
 * Base for components that set up a promo's custom graphics when asked.
 */
using UnityEngine;

public abstract class McPromoCustomGfxAbstractBehaviour : MonoBehaviour
{
    public abstract void SetupCustomGfx();
}
