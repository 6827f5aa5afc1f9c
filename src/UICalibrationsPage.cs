/*
 * Backs a calibration page in which Unity UI toggles and sliders call handler methods. Those
 * handlers push each change into static tuning values, a backboard physics material, the power bar
 * object, the server host or a debug flag. OnEnter copies the current state into the controls and
 * formats their labels. Each slider handler writes its value and refreshes its two-decimal label.
 * The reset handler writes defaults back into both the statics and the controls.
 */
using UnityEngine;
using UnityEngine.UI;

public class UICalibrationsPage : MonoBehaviour
{
	/// <summary>
	/// Restitution applied to the backboard whenever the turn logic is not None and after a reset;
	/// it is also the first remembered slider value.
	/// </summary>
	public static float backboardDefaultValue = 0.3f; // DEFAULT

	private static readonly float DEFAULT_DPI_MULTIPLIER = 1f;
	private static readonly float DEFAULT_BLOCK_WINDOW_MIN = 0.170f;
	private static readonly float DEFAULT_BLOCK_WINDOW_MAX = 0.626f;

	/// <summary>
	/// Static and public, so every instance and any other class share one value that outlives this
	/// component; the sliders only mirror it, and the reset handler writes back the readonly
	/// defaults above.
	/// </summary>
	public static float DpiMultiplier = DEFAULT_DPI_MULTIPLIER;
	public static float BlockWindowMin = DEFAULT_BLOCK_WINDOW_MIN;
	public static float BlockWindowMax = DEFAULT_BLOCK_WINDOW_MAX;

	public Toggle trailCheck;
	public Toggle gaussianCheck;
	public Toggle powerBarCheck;
	public Toggle remoteServerCheck;
	public Toggle debugRTTCheck;

	public Slider dpiSlider;
	public Slider blockSlider;
	public Slider blockSlider2;
	public Slider attackerAnimSpeedSlider;
	public Slider defenderAnimSpeedSlider;
	public Slider powerAccuracySlider;
	public Slider lateralDirectionSlider;
	public Slider directionAccuracySlider;
	public Slider backboardRestitutionSlider;
	public Slider gaussianStrengthSlider;

	public Text tfDpiValue;
	public Text tfBlockValue;
	public Text tfBlockValue2;
	public Text tfAttackerAnimSpeedValue;
	public Text tfDefenderAnimSpeedValue;
	public Text tfPowerAccuracyValue;
	public Text tfDirectionAccuracyValue;
	public Text tfLateralDirectionValue;
	public Text tfBackboardValue;
	public Text tfGaussianStrengthValue;

	public Toggle alternatePalyers;

	protected float startPowerAccuracyValue;
	protected float startLateralDirectionValue;
	protected float startDirectionAccuracy;
	protected float startGaussianStrength;
	protected bool startGaussianCheck;
	protected bool startTrailCheck;
	/// <summary>
	/// Captured once in Awake, before any change made through this page, so reset restores the turn
	/// logic found at startup rather than the one shown when the page was entered.
	/// </summary>
	protected bool startTurnAlternate;

	/// <summary>
	/// Last restitution chosen through the slider; OnEnter reapplies it only when the turn logic is
	/// None.
	/// </summary>
	protected float lastBackboardBouncinessValue = backboardDefaultValue;
	protected PhysicMaterial backboardMaterial;
	public GameObject powerBar;

	void Awake(){
		FindReferences();

		startTurnAlternate = TurnManager.Instance.SwapLogic == TurnManager.TurnSwapLogic.Alternate;
		lastBackboardBouncinessValue = backboardDefaultValue;
		// The alternate-players toggle is hidden from the start, so the TurnCheck label in OnEnter
		// is normally skipped, while the toggle's isOn state is still kept in sync.
		alternatePalyers.gameObject.SetActive (false);
	}

	public TurnManager.TurnSwapLogic GetTurnLogicCalibration()
	{
		// Only Alternate or Unalternate can come out of this; None is never returned.
		return alternatePalyers.isOn == true ? TurnManager.TurnSwapLogic.Alternate : TurnManager.TurnSwapLogic.Unalternate;
	}

	private void FindReferences()
	{
		// Looked up once and cached, so the repeated calls from Awake and OnEnter stay cheap; if
		// no object named backboard_collider exists, Find returns null and the GetComponent call
		// throws.
		if (null == backboardMaterial)
		{
			backboardMaterial = GameObject.Find ("backboard_collider").GetComponent<Collider> ().material;
		}
	}

	private void OnEnter (UIPage page)
	{
		FindReferences();

		transform.Find ("Sliders/PowerSlider/tfDescription").GetComponentInChildren<Text>().text = "POWER ACCURACY";
		transform.Find ("Sliders/DirectionSlider/tfDescription").GetComponentInChildren<Text>().text = "DIRECTION ACCURACY";
		transform.Find ("Sliders/LateralDirectionSlider/tfDescription").GetComponentInChildren<Text>().text = "LATERAL DIRECTION STRENGTH";
		transform.Find ("Sliders/BackoardRestitutionSlider/tfDescription").GetComponentInChildren<Text>().text = "BACKBOARD RESTITUTION (PRACTICE MODE)";
		transform.Find ("Sliders/GaussianStrengthSlider/tfDescription").GetComponentInChildren<Text>().text = "GAUSSIAN STRENGTH";

		transform.Find ("TrailCheck").GetComponentInChildren<Text>().text = "TRAIL ACTIVE";
		transform.Find ("GaussianCheck").GetComponentInChildren<Text>().text = "USE GAUSSIAN";
		transform.Find ("PowerBarCheck").GetComponentInChildren<Text>().text = "SHOW POWER BAR";
		transform.Find ("ServerCheck").GetComponentInChildren<Text>().text = "USE REMOTE SERVER";

		if (alternatePalyers.isActiveAndEnabled)
		{
			transform.Find ("TurnCheck").GetComponentInChildren<Text> ().text = "Alternate Players";
		}

		// Custom restitution holds only while SwapLogic is None; any other logic forces the
		// default. Example: after sliding to 0.8, entering with None applies 0.8 and entering with
		// Alternate applies 0.3, while lastBackboardBouncinessValue keeps 0.8 for later.
		backboardMaterial.bounciness = TurnManager.Instance.SwapLogic == TurnManager.TurnSwapLogic.None ? lastBackboardBouncinessValue : backboardDefaultValue;

		powerBarCheck.isOn = powerBar.activeSelf;
		// The toggle reads on exactly when the current host is in the Development category.
		remoteServerCheck.isOn = ServerConnection.Instance.currentServerData.category == ServerData.ServerCategory.Development;
		debugRTTCheck.isOn = UIDebugPage.UpdateRTTDebugEnabled;

		// Controls are filled from the statics rather than the reverse, so values chosen on an
		// earlier visit reappear; with two decimals the default 0.626 shows as 0.63.
		dpiSlider.value = DpiMultiplier;
		blockSlider.value = BlockWindowMin;
		blockSlider2.value = BlockWindowMax;

		tfDpiValue.text = string.Format ("{0:0.00}", dpiSlider.value);
		tfBlockValue.text = string.Format ("{0:0.00}", blockSlider.value);
		tfBlockValue2.text = string.Format ("{0:0.00}", blockSlider2.value);

		tfAttackerAnimSpeedValue.text = string.Format( "{0:0.00}", attackerAnimSpeedSlider.value );
		tfDefenderAnimSpeedValue.text = string.Format( "{0:0.00}", defenderAnimSpeedSlider.value );

		alternatePalyers.isOn = TurnManager.Instance.SwapLogic == TurnManager.TurnSwapLogic.Alternate;

		tfPowerAccuracyValue.text = string.Format( "{0:0.00}", powerAccuracySlider.value );
		tfDirectionAccuracyValue.text = string.Format( "{0:0.00}", directionAccuracySlider.value );
		tfLateralDirectionValue.text = string.Format( "{0:0.00}", lateralDirectionSlider.value );
		tfBackboardValue.text = string.Format("{0:0.00}", backboardRestitutionSlider.value);
	}

	public void Signal_BtBackRelease()
	{
		GameAudioManager.Instance.PlaySound ("click");
		Manager<UIManager>.Get().GoToPage ("StartPage");
	}

	public void Signal_TrailCheckRelease()
	{
		GameAudioManager.Instance.PlaySound ("click");
	}

	public void Signal_GaussianCheckRelease()
	{
		GameAudioManager.Instance.PlaySound ("click");
	}

	public void Signal_PowerBarCheckRelease()
	{
		GameAudioManager.Instance.PlaySound ("click");
		this.powerBar.SetActive(powerBarCheck.isOn);
	}

	public void Signal_AlternatePlayersRelease()
	{
		GameAudioManager.Instance.PlaySound ("click");
	}

	public void Signal_UseRemoteServerRelease()
	{
		GameAudioManager.Instance.PlaySound ("click");

		// Switches between Production and Development: any category other than Production switches
		// to Production. The toggle's own isOn is not read.
		ServerData.ServerCategory serverCategoryToChange = ((ServerConnection.Instance.currentServerData.category == ServerData.ServerCategory.Production) ? ServerData.ServerCategory.Development : ServerData.ServerCategory.Production);
		ServerConnection.Instance.ChangeHost(serverCategoryToChange);
		// Raised so GameManager can see that the host changed; nothing here clears it.
		GameManager.changedHost = true;
	}

	public void Signal_UseDebugRTTRelease()
	{
		GameAudioManager.Instance.PlaySound("click");
		// Flips the static flag instead of reading debugRTTCheck.isOn; only OnEnter copies the
		// flag into the toggle.
		UIDebugPage.UpdateRTTDebugEnabled = !UIDebugPage.UpdateRTTDebugEnabled;
	}

	public void DpiMultiplierChange()
	{
		DpiMultiplier = dpiSlider.value;

		tfDpiValue.text = string.Format( "{0:0.00}", dpiSlider.value );
	}

	public void Signal_OnBlockSliderChange()
	{
		BlockWindowMin = blockSlider.value;

		tfBlockValue.text = string.Format( "{0:0.00}", blockSlider.value );
	}

	public void Signal_OnBlockSlider2Change()
	{
		BlockWindowMax = blockSlider2.value;

		tfBlockValue2.text = string.Format( "{0:0.00}", blockSlider2.value );
	}

	public void Signal_OnAtkAnimSpeedSliderChange()
	{
		tfAttackerAnimSpeedValue.text = string.Format( "{0:0.00}", attackerAnimSpeedSlider.value );
	}

	public void Signal_OnDefAnimSpeedSliderChange()
	{
		tfDefenderAnimSpeedValue.text = string.Format( "{0:0.00}", defenderAnimSpeedSlider.value );
	}

	public void Signal_OnPowerAccuracyChange()
	{
		tfPowerAccuracyValue.text = string.Format("{0:0.00}", powerAccuracySlider.value);
	}

	public void Signal_OnDirectionAccuracyChange()
	{
		tfDirectionAccuracyValue.text = string.Format("{0:0.00}", directionAccuracySlider.value);
	}

	public void Signal_OnLateralStrengthChange()
	{
		tfLateralDirectionValue.text = string.Format("{0:0.00}", lateralDirectionSlider.value);
	}

	public void Signal_OnBackboardRestitutionChange()
	{
		// The material changes immediately, and the value is remembered so that OnEnter can
		// reapply it under None turn logic.
		backboardMaterial.bounciness = backboardRestitutionSlider.value;
		tfBackboardValue.text = string.Format("{0:0.00}", backboardMaterial.bounciness);
		lastBackboardBouncinessValue = backboardMaterial.bounciness;
	}

	public void Signal_OnGaussianStrengthChange()
	{
		// Shows normalizedValue, the slider's position from 0 to 1 within its range, not the raw
		// value: with a range of 0 to 2 and a value of 1 the label reads 0.50.
		tfGaussianStrengthValue.text = string.Format("{0:0.00}", gaussianStrengthSlider.normalizedValue);
	}

	public void Signal_OnBtResetRelease(){
		GameAudioManager.Instance.PlaySound ("click");

		powerBar.SetActive (true);
		powerBarCheck.isOn = powerBar.activeSelf;
		// Turn logic returns to the state captured in Awake, mapped to Alternate or Unalternate.
		TurnManager.Instance.SwapLogic = startTurnAlternate == true ? TurnManager.TurnSwapLogic.Alternate : TurnManager.TurnSwapLogic.Unalternate;

		BlockWindowMin = DEFAULT_BLOCK_WINDOW_MIN;
		BlockWindowMax = DEFAULT_BLOCK_WINDOW_MAX;
		DpiMultiplier = DEFAULT_DPI_MULTIPLIER;

		dpiSlider.value = DpiMultiplier;
		// These labels use plain float-to-string conversion, not the two-decimal format used
		// elsewhere: DpiMultiplier shows 1 and BlockWindowMax shows 0.626 instead of 1.00 and
		// 0.63.
		tfDpiValue.text = "" + DpiMultiplier;

		blockSlider.value = BlockWindowMin;
		tfBlockValue.text = "" + BlockWindowMin;

		blockSlider2.value = BlockWindowMax;
		tfBlockValue2.text = "" + BlockWindowMax;

		tfPowerAccuracyValue.text = string.Format( "{0:0.00}", powerAccuracySlider.value );
		tfDirectionAccuracyValue.text = string.Format( "{0:0.00}", directionAccuracySlider.value );
		tfLateralDirectionValue.text = string.Format( "{0:0.00}", lateralDirectionSlider.value );

		// The material is set first and the slider copies it, then the remembered value is reset
		// as well, so a later OnEnter under None applies 0.3 rather than an older custom value.
		backboardMaterial.bounciness = backboardDefaultValue;
		backboardRestitutionSlider.value = backboardMaterial.bounciness;
		lastBackboardBouncinessValue = backboardDefaultValue;
		tfBackboardValue.text = string.Format("{0:0.00}", backboardRestitutionSlider.value);

		gaussianStrengthSlider.value = startGaussianStrength;
		tfGaussianStrengthValue.text = string.Format("{0:0.00}", gaussianStrengthSlider.normalizedValue);
	}
}
