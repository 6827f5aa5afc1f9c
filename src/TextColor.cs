/*
 * Copies the public textColor onto the Text component on the same GameObject every frame, so any
 * change to textColor shows on the next Update.
 */
using UnityEngine;
using UnityEngine.UI;

////////////////////////////////////////////////////////////////////

public class TextColor : MonoBehaviour
{
//-------------------------------------------------------------------------
	public   Color textColor         = Color.white;

	private Text   m_pText;
	private Color  m_kOldColor;

//-------------------------------------------------------------------------

	void Start ()
	{
		m_pText = GetComponent<Text>();
	}

	void Update ()
	{
		// Start must have found a Text component here, or this assignment throws each frame.
		m_pText.color = textColor;
	}
//-------------------------------------------------------------------------
}//class end
////////////////////////////////////////////////////////////////////
