/*
 * Drives a card's visual effects: glow images, icon, two particle systems, an optional light
 * effect on the same object, and a pulse animation added on demand. Colour setters copy each glow
 * colour into the matching particle system's start colour, so glow and particles match. Awake
 * starts with the light and second particles off and the question mark hidden. DestroyElements
 * stops and removes the pulse, shuts the light effect down and turns the second glow off.
 */
using UnityEngine;
using UnityEngine.UI;

public class UICardContainerElements : MonoBehaviour
{
    [SerializeField] private Image cardGlow;
    [SerializeField] private Image cardIcon;
    [SerializeField] private ParticleSystem cardParticles;
    [SerializeField] private ParticleSystem cardParticles2;

    [SerializeField] private Text questionMarkTf;
    [SerializeField] private Image secondCardGlow;

    private Animation animation;

    /// <summary>
    /// Added by AddAnimation on first use and cleared in DestroyAnimationComponent.
    /// </summary>
    private UIPulseEffect pulseEffect;
    /// <summary>
    /// May be absent; every use checks for null.
    /// </summary>
    private UILightEffect lightEffect;

    private void Awake()
    {
        lightEffect = GetComponent<UILightEffect>();
        if (lightEffect != null)
        {
            lightEffect.SetLightActive(false);
        }
        cardParticles2.gameObject.SetActive(false);

        if (questionMarkTf.gameObject.activeInHierarchy)
        {
            questionMarkTf.gameObject.SetActive(false);
        }
    }

    public void ActivateSecondGlow(bool val = true)
    {
        // The second glow and its particles are toggled together, and only when a second glow
        // image is assigned.
        if (secondCardGlow != null)
        {
            secondCardGlow.gameObject.SetActive(val);
            cardParticles2.gameObject.SetActive(val);
        }
    }

    public Color GetCurrentCardGlowColor()
    {
        return cardGlow.color;
    }

    public void ChangeCardIconSprite(Sprite sprite)
    {
        cardIcon.sprite = sprite;
    }

    public void SetEmissionModuleEnable(bool b)
    {
        cardParticles.gameObject.SetActive(b);
    }

    public void SetEffectColor(Color c)
    {
        ChangeCardGlowColor(c);
        // Reads back the glow colour just set, so it must follow ChangeCardGlowColor.
        SetParticlesMainColorSameAsGlow();
    }
    
    public void SetTwoEffectColor(Color c1, Color c2)
    {
        SetEffectColor(c1);
        
        ChangeSecondCardGlowColor(c2);
        SetParticles2MainColorSameAsGlow2();
    }

    public ParticleSystem GetFirstParticleSystem()
    {
        return cardParticles;
    }

    public ParticleSystem GetSecondParticleSystem()
    {
        return cardParticles2;
    }

    public void DestroyElements()
    {
        DestroyAnimationComponent();
    }

    public void AddAnimation()
    {
        // A repeat call restarts the existing pulse with the same values instead of adding another
        // component.
        if (pulseEffect == null)
        {
            pulseEffect = this.gameObject.AddComponent<UIPulseEffect>();
            pulseEffect.SetValues(new Vector3(0.2f, 0.2f, 0f), 1, 0.5f, 0.5f, 0f, PulseEffectEasingTypes.Linear);
            pulseEffect.StartAnimation();
        }
        else
        {
            pulseEffect.StopAnimation();
            pulseEffect.SetValues(new Vector3(0.2f, 0.2f, 0f), 1, 0.5f, 0.5f, 0f, PulseEffectEasingTypes.Linear);
            pulseEffect.StartAnimation();
        }
    }
    public void SetLightColor(Color c)
    {
        if (lightEffect != null)
        {
            lightEffect.ChangeLightColor(c);
        }
    }

    public void StartLightAnimation()
    {
        if (lightEffect != null)
        {
            lightEffect.SetLightActive(true);
            lightEffect.PlayOneShotLightAnimation();
        }
    }
    
    public void StopLightAnimation()
    {
        if (lightEffect != null)
        {
            // Calls the light effect's OnDestroy method directly; the component stays on the
            // object.
            lightEffect.OnDestroy();
        }
    }

    public void StartAutoLightAnimation()
    {
        if (lightEffect != null)
        {
            lightEffect.SetLightActive(true);
            lightEffect.SetAutoRepeating(true);
            lightEffect.StartAutoAnimation();
        }
    }

    private void DestroyAnimationComponent()
    {
        // Stops only coroutines started on this component.
        StopAllCoroutines();

        if (pulseEffect != null)
        {
            pulseEffect.StopAnimation();
            // Destroy takes effect at frame end, so the field is cleared now to let AddAnimation
            // create a fresh pulse.
            Destroy(pulseEffect);
            pulseEffect = null;   
        }

        if (lightEffect != null)
        {
            lightEffect.OnDestroy();
        }

        ActivateSecondGlow(false);
    }

    private void ChangeCardGlowColor(Color c)
    {
        cardGlow.color = c;
    }

    private void ChangeSecondCardGlowColor(Color c)
    {
        secondCardGlow.color = c;
    }

    private void SetParticlesMainColorSameAsGlow()
    {
        // main is a module handle; setting startColor through this copy updates the particle
        // system.
        var main = cardParticles.main;
        main.startColor = cardGlow.color;
    }
    
    
    private void SetParticles2MainColorSameAsGlow2()
    {
        var main = cardParticles2.main;
        main.startColor = secondCardGlow.color;
    }
}
