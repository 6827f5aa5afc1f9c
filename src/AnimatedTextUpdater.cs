/*
 * Animates a numeric label one unit at a time toward a requested value. Each unit is a pulse: the
 * text's scale grows from its captured base to base times the factor, the counter changes at the
 * peak, then the scale shrinks back. Update runs this pulse while isAnimatingDown, currentCounter,
 * requestedValue and animationTime together hold its progress. SetIntegerCounter and SetText jump
 * straight to a value and cancel any pulse. AnimateIntegerCounter only sets a target and a start
 * delay, and lazily creates the increment particle effect.
 */
using UnityEngine;
using UnityEngine.UI;

public class AnimatedTextUpdater : MonoBehaviour
{
	public float AnimationDuration = 1f;
	public float XScaleFactor = 1.3f;
	public float YScaleFactor = 1.3f;
	public Text TextBox;
    public ParticleSystem IncrementParticlePrefab;
    public Transform ParticleSystemParent;
    public string IncrementSoundName;

    /// <summary>
    /// Value currently shown; it moves toward requestedValue by exactly one per completed grow
    /// phase.
    /// </summary>
    private int currentCounter;
	private int requestedValue;
	/// <summary>
	/// TimeManager.time before which no pulse may start; AnimateIntegerCounter sets it from its
	/// delay.
	/// </summary>
	private float animationTime;
	private float baseScaleX;
	private float bigScaleX;
	private float baseScaleY;
	private float bigScaleY;
    private bool isAnimatingDown;
    private ParticleSystem incrementParticleInstance;

	void Awake()
	{
		Initialize();
	}

	// Use this for initialization
	void Start ()
	{

	}

	/// <summary>
	/// Captures the TextBox's current local scale as the resting size, so it must run while the
	/// text is at its normal scale. With a base of 1 and XScaleFactor 1.3, the peak x scale is 1.3.
	/// </summary>
	public void Initialize()
	{
		this.currentCounter = this.requestedValue = 0;
		this.baseScaleX = this.TextBox.transform.localScale.x;
		this.bigScaleX = baseScaleX * XScaleFactor;
		this.baseScaleY = this.TextBox.transform.localScale.y;
		this.bigScaleY = baseScaleY * YScaleFactor;
		this.isAnimatingDown = false;
	}

    private void OnDisable()
    {
        // Stops and removes the effect instance. Unity treats the destroyed object as null, so the
        // next AnimateIntegerCounter call builds a new one.
        if(incrementParticleInstance != null)
        {
            incrementParticleInstance.Stop();
            GameUtils.DestroyChildrenRecursive(incrementParticleInstance.transform, true);
            Destroy(incrementParticleInstance.gameObject);
        }
    }

    // Update is called once per frame
    void Update ()
	{
		if(this.isAnimatingDown)
		{
			// Scale moves at (big - base) / AnimationDuration per second, so each half of a pulse
			// takes about AnimationDuration. With duration 1 and scales 1 to 1.3, the rate is 0.3
			// per second, and counting from 0 to 3 takes about 6 seconds.
			float newScaleX = this.TextBox.transform.localScale.x - (1f / this.AnimationDuration) * (this.bigScaleX - this.baseScaleX) * Time.deltaTime;
			float newScaleY = this.TextBox.transform.localScale.y - (1f / this.AnimationDuration) * (this.bigScaleY - this.baseScaleY) * Time.deltaTime;
			// Whichever axis reaches its limit first ends the phase, and both axes snap to their
			// exact targets.
			if(newScaleX <= baseScaleX || newScaleY <= baseScaleY)
			{
				newScaleX = this.baseScaleX;
				newScaleY = this.baseScaleY;
				this.isAnimatingDown = false;
			}
			this.TextBox.transform.localScale = new Vector3(newScaleX, newScaleY, this.TextBox.transform.localScale.z);
		}
		else
		{
			// Grow phase for counting up; it also waits until the delay set by
			// AnimateIntegerCounter has passed.
			if(this.currentCounter < this.requestedValue && TimeManager.time > this.animationTime)
			{
				float newScaleX = this.TextBox.transform.localScale.x + (1f / this.AnimationDuration) * (this.bigScaleX - this.baseScaleX) * Time.deltaTime;
				float newScaleY = this.TextBox.transform.localScale.y + (1f / this.AnimationDuration) * (this.bigScaleY - this.baseScaleY) * Time.deltaTime;
				if(newScaleX >= bigScaleX || newScaleY >= bigScaleY)
				{
					newScaleX = this.bigScaleX;
					newScaleY = this.bigScaleY;
					this.isAnimatingDown = true;
                    // The sound plays only when an effect instance exists, i.e. when both the
                    // prefab and the parent were assigned.
                    if (incrementParticleInstance != null)
                    {
                        incrementParticleInstance.Play();
                        if (!string.IsNullOrEmpty(this.IncrementSoundName))
                        {
                            GameAudioManager.Instance.PlaySound(this.IncrementSoundName, false);
                        }
                    }
                    // The counter changes at the peak of the pulse, so the new number is shown
                    // while the text is largest.
                    this.TextBox.text = (++this.currentCounter).ToString();
				}
				this.TextBox.transform.localScale = new Vector3(newScaleX, newScaleY, this.TextBox.transform.localScale.z);
			}

			// Counting down uses the same pulse but plays no particle effect or sound.
			if(this.currentCounter > this.requestedValue && TimeManager.time > this.animationTime)
			{
				float newScaleX = this.TextBox.transform.localScale.x + (1f / this.AnimationDuration) * (this.bigScaleX - this.baseScaleX) * Time.deltaTime;
				float newScaleY = this.TextBox.transform.localScale.y + (1f / this.AnimationDuration) * (this.bigScaleY - this.baseScaleY) * Time.deltaTime;
				if(newScaleX >= bigScaleX || newScaleY >= bigScaleY)
				{
					newScaleX = this.bigScaleX;
					newScaleY = this.bigScaleY;
					this.isAnimatingDown = true;
                    this.TextBox.text = (--this.currentCounter).ToString();
				}
				this.TextBox.transform.localScale = new Vector3(newScaleX, newScaleY, this.TextBox.transform.localScale.z);
			}
		}
	}

    public void SetText(string value)
	{
		this.TextBox.text = value;

        // Resets the counter to 0, so a later AnimateIntegerCounter counts up from 0 rather than
        // from any number shown in value.
        this.currentCounter = 0;
        this.requestedValue = 0;
        this.isAnimatingDown = false;
        this.TextBox.transform.localScale = new Vector3(this.baseScaleX, this.baseScaleY, this.TextBox.transform.localScale.z);
    }

	/// <summary>
	/// Shows the value immediately and makes it the target, which stops any counting in progress.
	/// </summary>
	public void SetIntegerCounter(int value)
	{
		this.currentCounter = value;
		this.requestedValue = value;
		this.isAnimatingDown = false;
		this.TextBox.text = this.currentCounter.ToString();
		this.TextBox.transform.localScale = new Vector3(this.baseScaleX, this.baseScaleY, this.TextBox.transform.localScale.z);
	}

	public void AnimateIntegerCounter(int value, float delay = 0f)
	{
		this.animationTime = delay + TimeManager.time;
		this.requestedValue = value;

        // Only one effect instance is kept, parented under ParticleSystemParent and stopped until
        // the first increment peak.
        if(this.IncrementParticlePrefab != null && this.ParticleSystemParent != null && this.incrementParticleInstance == null)
        {
            this.incrementParticleInstance = Instantiate<ParticleSystem>(this.IncrementParticlePrefab, this.ParticleSystemParent);
            this.incrementParticleInstance.Stop();
        }
	}
}
