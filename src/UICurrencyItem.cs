/*
 * Shows one currency prize with a soft or hard icon and glow color, then counts its number down
 * while the icon's Animation plays. Setup stores the prize and caches the Animation, so it has to
 * run before Update can work. TogglePrizeRecivingAnim either restarts that animation, which drives
 * the countdown, or jumps straight to the finished look.
 */
using UnityEngine;
using UnityEngine.UI;

public class UICurrencyItem : MonoBehaviour
{
	public Image icon;
	public Text quantity;
	public Image glow;
	public Image spark;
	public GameObject shine;
	public Color glowColorSoft;
	public Color glowColorHard;
	public Color finishedAnimTextColor;
	public Sprite hardCurrency;
	public Sprite softCurrency;

	[HideInInspector]
	public PlayerData.CurrencyPrize currency;

	private int currentQuantity;
	private Animation anim;
	
	private float timePassed;

	public void Setup (PlayerData.CurrencyPrize prize)
	{
		currency = prize;
		if (currency.isHardCurrency)
		{
			icon.sprite = hardCurrency;
			glow.color = glowColorHard;
			spark.color = glowColorHard;
		}
		else
		{
			icon.sprite = softCurrency;
			glow.color = glowColorSoft;
			spark.color = glowColorSoft;
		}

		currentQuantity = currency.quantity;
		quantity.text = currentQuantity.ToString ();

		anim = icon.GetComponent<Animation> ();

		timePassed  = 0;
	}

	void Update()
	{
		if (anim.isPlaying)
		{
			if(!currency.isHardCurrency)
				currentQuantity = (int)Mathf.Lerp(currentQuantity,0,Time.deltaTime*3); 
			else
			{
				timePassed+=Time.deltaTime;
				
				float timeStep = 0.05f;
				// Hard currency drops by one every 0.05 s, or every 0.15 s when the prize is 5 or
				// less.
				if(currency.quantity <= 5)
					timeStep = 0.15f;
				
				if(timePassed >= timeStep)
				{
					timePassed = 0;
					currentQuantity--;
				}
			}
				
			if(currentQuantity > 0)
				quantity.text = currentQuantity.ToString();
			
			// The color check makes this run only once. When the count runs out, the label shows
			// the full prize amount again.
			if(currentQuantity <= 0 && quantity.color != finishedAnimTextColor)
			{
				quantity.text = currency.quantity.ToString();
				quantity.color = finishedAnimTextColor;
				quantity.GetComponent<Outline>().enabled = false;
			}
			
		}

	}

	public void TogglePrizeRecivingAnim(bool value)
	{
		Animation anim = icon.GetComponent<Animation> ();
		anim.Stop ();
		GameUtils.Reset(anim);
		if (value)
			anim.Play ();
		else 
		{
			quantity.color = finishedAnimTextColor;
			quantity.GetComponent<Outline>().enabled = false;
			glow.gameObject.SetActive(false);
			shine.gameObject.SetActive(false);
			quantity.text = currency.quantity + "";
				}
	}
}
