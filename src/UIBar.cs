/*
 * Drives a bar by scaling the Bar object along one axis to value / max. The Value setter computes
 * the target scale, and Update moves the actual localScale toward it, either at once or gradually,
 * depending on UpdateType.
 */
using UnityEngine;

public class UIBar : MonoBehaviour 
{
	public enum BarTypes
	{
		HORIZONTAL = 0,
		VERTICAL = 1
	}
	
	public enum UpdateTypes 
	{
		/// <summary>
		/// In SMOOTH, UpdateSpeed is in scale units per second. LERP and SLERP use deltaTime *
		/// UpdateSpeed as the fraction to close each frame.
		/// </summary>
		DEFAULT = 0, //Without Interpolation - each time you Set the value, the bar updates
		SMOOTH, //In Update it will move towords the set value by UpdateSpeed
		LERP, //Will Lerp the value of the bar towords the set value by UpdateSpeed
		SLERP, //Will Slerp the value of the bar towords the set value by UpdateSpeed
	}

	public GameObject Bar;
	public UpdateTypes UpdateType = UpdateTypes.DEFAULT;
	public BarTypes BarType = BarTypes.HORIZONTAL;
	public float UpdateSpeed;

	private float m_fCurrentValue = 0f;
	private float m_fNewValue = -1f;
	private float m_fMaxValue = -1f;
	private float m_fScaleValue = -1f;
	private Vector3 m_kNextScale = Vector3.zero;
	private bool m_bInitialized = false;


	public void Init(float fValue, float fMax)
	{
		// The flag is set first because SetValue would otherwise call Init again.
		m_bInitialized = true;
		
		UpdateTypes kTempType = UpdateType;
		// DEFAULT is forced for one Update so that the first value snaps straight to the target
		// instead of animating from the current scale.
		UpdateType = UpdateTypes.DEFAULT;
		
		SetValue(fValue, fMax);
		Update();
		
		UpdateType = kTempType;
	}
	
	public void SetValue(int iValue, int iMax)
	{
		SetValue((float)iValue, (float)iMax);
	}

	public void SetValue(float fValue, float fMax)
	{
		
		// SetValue before any Init runs Init, which calls back into SetValue once the flag is set.
		if(m_bInitialized == false)
		{
			Init(fValue, fMax);
			return;
		}
		
		m_fMaxValue = fMax;
		Value = Mathf.Max(fValue, 0f);
	}
	
	public float GetValue()
	{
		return Value;
	}
	
	public int GetValuePercent()
	{
		// The result is truncated. For example, a value of 37.5 with a max of 50 returns 75.
		float fPercent = (m_fCurrentValue * 100) / m_fMaxValue;
		return (int) fPercent;
	}
	
	void Start() 
	{
		Value = m_fCurrentValue;
		m_fMaxValue = 0;
	}

	private float Value
	{
		get
		{
			return m_fCurrentValue;
		}
		set
		{
			m_fNewValue = m_fCurrentValue;
			m_fCurrentValue = value;
			// When max is zero, a nonzero value divides to infinity. The stored value still
			// changes, but the target scale stays as it was.
			if(float.IsInfinity(m_fCurrentValue / m_fMaxValue) == true)
				return;
			
			if(m_fCurrentValue > 0f)
				m_fCurrentValue = Mathf.Clamp(m_fCurrentValue, m_fCurrentValue, m_fMaxValue);

			float fValue = m_fCurrentValue / m_fMaxValue;
			
			if(BarType == BarTypes.HORIZONTAL)
			{
				m_kNextScale = new Vector3(fValue , Bar.transform.localScale.y, Bar.transform.localScale.z);
				m_fScaleValue = Mathf.Clamp01(m_kNextScale.x);
			}
			else
			{
				m_kNextScale = new Vector3(Bar.transform.localScale.x, fValue, Bar.transform.localScale.z);
				m_fScaleValue = Mathf.Clamp01(m_kNextScale.y);
			}
		}
	}
	
	void Update()
	{
		// Once the scale equals the target, the bar stops changing.
		if(Bar.transform.localScale != m_kNextScale)
		{
			if(UpdateType == UpdateTypes.DEFAULT)
			{
				Bar.transform.localScale = m_kNextScale;
			}
			else if(UpdateType == UpdateTypes.SMOOTH)
			{
				Bar.transform.localScale = Vector3.MoveTowards(Bar.transform.localScale, m_kNextScale, Time.deltaTime * UpdateSpeed);
			}
			else if(UpdateType == UpdateTypes.LERP)
			{
				Bar.transform.localScale = Vector3.Lerp(Bar.transform.localScale, m_kNextScale, Time.deltaTime * UpdateSpeed);
			}
			else if(UpdateType == UpdateTypes.SLERP)
			{
				Bar.transform.localScale = Vector3.Slerp(Bar.transform.localScale, m_kNextScale, Time.deltaTime * UpdateSpeed);
			}
		}
	}
}
