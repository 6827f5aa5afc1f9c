/*
 * A Unity debug overlay. Static entry points reach the scene instance through
 * UIRoot.Instance.DebugPage and pass text, log lines and marker positions to its private methods,
 * most of them gated by SHOW_DEBUG. Each frame, Update measures FPS. Once per UPDATE_TIMER of
 * accumulated TimeManager.deltaTime it also draws a scrolling graph of raw and smoothed round-trip
 * time from ServerConnection, made of stretched and rotated copies of one segment prefab. Start
 * records the graph origins, resets the RTT graph and hides the panels, or destroys the whole
 * object when ENABLE_DEBUG is false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIDebugPage : MonoBehaviour
{
    /// <summary>
    /// When false, Start destroys this object before any setup runs.
    /// </summary>
    public static bool ENABLE_DEBUG;
    /// <summary>
    /// Gates graph drawing and the buttons that toggle the FPS graph or rescale the RTT graph.
    /// </summary>
    public static bool DEBUG_STATS_ENABLED;

    public static bool SHOW_DEBUG = true;
    public static bool SHOW_DEBUG_FPS_TEXT = true;
    public static bool SHOW_DEBUG_RTT_TEXT = true;
    public static bool SHOW_CHEATS_BTNS = true;

	public Text DebugText;
	public Text DebugTextRed;	
    [SerializeField] private Text DebugTextGreen;
    [SerializeField] private Text DebugTextPurple;
    [SerializeField] private Text DebugTextWhite;
    [SerializeField] private Text DebugTextVersion;
    [SerializeField] private InputField DebugInputField;
	public GameObject DebugPlaceholderBlue;
	public GameObject DebugPlaceholderRed;
	public GameObject DebugPlaceholderGreen;
	public GameObject DebugPlaceholderViolet;
    public GameObject DebugPlaceholderInputs;

    /// <summary>
    /// Accumulates TimeManager.deltaTime between RTT samples and is reset to zero when it reaches
    /// UPDATE_TIMER.
    /// </summary>
    private float m_fUpdateRTT;

    public GameObject RTT_DotConnectionPrefab;
    /// <summary>
    /// Pen position shared by both RTT series: x advances one unit per sample until scrolling
    /// starts, and y is written with the raw height, then overwritten with the smoothed height.
    /// </summary>
    private Vector3 m_kPos;
    private Vector3 m_kPosFPS;
    /// <summary>
    /// Counts RTT samples since the last ResetRTTDebug; the FPS counter below is only ever
    /// incremented.
    /// </summary>
    private int m_iTimes;
    private int m_iTimesFPS;
    /// <summary>
    /// Container x recorded in Start; segments that scroll more than one unit left of it are
    /// destroyed.
    /// </summary>
    private float m_fStartPosX;
    private float m_fStartPosX_FPS;

    /// <summary>
    /// PosBottom and PosTop bound the height range that MIN_RTT..MAX_RTT maps onto; PosMiddle and
    /// PosMiddleRaw hold the smoothed and raw segments and move left to scroll.
    /// </summary>
    public Transform PosTop;
    public Transform PosMiddle;
    public Transform PosMiddleRaw;    
    public Transform PosBottom;

    public Transform PosTopFPS;
    public Transform PosMiddleFPS;    
    public Transform PosBottomFPS;

    private const float UPDATE_TIMER = 1f;
    private const float MIN_RTT = 1f;
    /// <summary>
    /// Sample count after which the pen stops moving right and the containers shift left instead,
    /// so the graph scrolls one unit per sample.
    /// </summary>
    private const float SCROLL_VALUE = 600f;
    private const float SCROLL_VALUE_FPS = 150f;
    /// <summary>
    /// Top of the RTT scale, changed in steps of 50 within 100..1200 by the increase and decrease
    /// buttons.
    /// </summary>
    private static float MAX_RTT = 350f;
    /// <summary>
    /// Once logLines reaches this, each Log trims the front of the log before appending.
    /// </summary>
    private static int MAX_LOG_LINES = 18;

    public static bool BAR_ENABLED = true;
    public static bool RawRttEnabled = true;
    public static bool LerpRttEnabled = true;

    /// <summary>
    /// End points of the previous segment in each series; each new segment is spawned at one of
    /// these and stretched toward the new point.
    /// </summary>
    private Vector3 m_kPrevRawPos;
    private Vector3 m_kPrevLerpPos;
    private Vector3 m_kPrevPosFPS;

    public GameObject CheatBtns;
    /// <summary>
    /// Counts how often the white log has been opened. Cheat buttons show only on even counts: the
    /// first open gives 1 (hidden), the second gives 2 (shown if SHOW_CHEATS_BTNS).
    /// </summary>
    private int cheatsBtnsCounter = 0;

    public GameObject FPSStuff;
    /// <summary>
    /// Static count of appended log lines, zeroed only by ClearDebugLog, so trimming does not lower
    /// it.
    /// </summary>
    private static int logLines = 0;

    public enum QualitySettingTypes
    {
        High,
        Medium,
        Low,
        VeryLow
    }

    /// <summary>
    /// Screen size captured on the first SetResolution call; -1 means not captured yet, so each
    /// downscale is taken from the original size rather than compounded.
    /// </summary>
    private float BASE_W = -1;
    private float BASE_H = -1;

    /// <summary>
    /// Returns without effect if UIManager, UIRoot or its DebugPage is missing.
    /// </summary>
    public static void ShowInputText( string strText )
    {
        if ( UIManager.Instance == null )
        {
            return;
        }
        if ( UIRoot.Instance == null )
        {
            return;
        }
        if ( UIRoot.Instance.DebugPage == null )
        {
            return;
        }
        UIRoot.Instance.DebugPage.DebugInputField.text = strText;
    }

	public void ToggleWhiteText()
	{
		DebugTextWhite.gameObject.SetActive( !DebugTextWhite.gameObject.activeSelf );
        if (DebugTextWhite.gameObject.activeSelf)
        {
            cheatsBtnsCounter++;
            CheatBtns.SetActive(SHOW_CHEATS_BTNS && cheatsBtnsCounter % 2 == 0);
        }
        else
        {
            CheatBtns.SetActive(false);
        }
	}
    public static int DebugCheatLevel = 0;
    public void OnCheatLevelClick()
    {
        DebugCheatLevel++;
        // BroadcastMessage calls OnPlayerDataReceived on UIManager's object and all its children;
        // DontRequireReceiver avoids an error when none defines it.
        UIManager.Instance.BroadcastMessage("OnPlayerDataReceived",SendMessageOptions.DontRequireReceiver);
        GameManager.Instance.CheckPromoActivation();
    }

    public Text RTTText;
    public Text DebugShootCountText;

    public static bool DebugShot = false;
    public static Vector3 debugShotPos;
    public static Vector3 debugShotVelocity;
    public void OnDebugShotClick_1()
    {
    }

    public void OnDebugShotClick_2()
    {
    }
    
    public void OnDebugShotClick_3()
    {
    }

    /// <summary>
    /// Shrinks the captured base size by a percentage. For example, a 1920x1080 base with
    /// fDownscale 18 loses 345.6 and 194.4 and becomes 1574x885 after truncation; fullscreen state
    /// is kept and the refresh rate is set to 30.
    /// </summary>
    private void SetResolution( float fDownscale )
    {
        if ( BASE_W == -1 )
        {
            BASE_W = Screen.currentResolution.width; 
            BASE_H = Screen.currentResolution.height;
        }
        float fNewW = BASE_W;
        float fNewH = BASE_H;
        float fNewDeltaW = fDownscale*0.01f*fNewW;
        float fNewDeltaH = fDownscale*0.01f*fNewH;
        fNewW -= fNewDeltaW;
        fNewH -= fNewDeltaH;
        Screen.SetResolution( (int)fNewW, (int)fNewH, Screen.fullScreen, 30 );
    }
    /// <summary>
    /// High, Medium, Low and VeryLow reduce the resolution by 0, 18, 30 and 50 percent.
    /// </summary>
    public void SetQuality( QualitySettingTypes eType )
    {
        if ( eType == QualitySettingTypes.High )
        {
            SetResolution( 0 );
        }
        else if ( eType == QualitySettingTypes.Medium )
        {
            SetResolution( 18 );
        }
        else if ( eType == QualitySettingTypes.Low )
        {
            SetResolution( 30 );
        }
        else if ( eType == QualitySettingTypes.VeryLow )
        {
            SetResolution( 50 );
        }
    }
    public void OnQualityClick( int iQuality )
    {
        // The int is cast straight to the enum: 0 High, 1 Medium, 2 Low, 3 VeryLow. Other values
        // match no branch and change nothing.
        SetQuality( (QualitySettingTypes)iQuality );
    }
    public void OnToggleBarClick()
    {
    }

    public void OnClearLogs()
    {
        ClearLog();
    }
    public void OnShowFBLikeClick()
    {
        UIRoot.Instance.ShowLikeFacebookPanel();
    }
    public void OnIncrementFBLikeClick()
    {
        UIRoot.Instance.ShowSendGiftsPanel( false );
    }

    public static void ShowRTTText ( string strText )
    {
        if ( UIManager.Instance == null )
        {
            return;
        }
        if ( UIRoot.Instance == null )
        {
            return;
        }
        if ( UIRoot.Instance.DebugPage == null )
        {
            return;
        }
        // With RTT text turned off, the previous text is left on screen.
        if ( !SHOW_DEBUG_RTT_TEXT)
        {
            return;
        }
        UIRoot.Instance.DebugPage.RTTText.text = strText;
    }

    public static void SetActiveDebugPlaceholderInputs( bool bValue )
    {
        if ( UIRoot.Instance.DebugPage == null )
        {
            return;
        }
        UIRoot.Instance.DebugPage.DebugPlaceholderInputs.SetActive( bValue );
    }

    public void ToggleUpdateFPS_Graphic()
    {
        if (!DEBUG_STATS_ENABLED)
        {
            return;
        }
        FPSStuff.SetActive(!FPSStuff.activeInHierarchy);
    }
    /// <summary>
    /// Calls to Log are compiled in only when UNITY_EDITOR or MIT_DEBUG is defined, and the
    /// argument expressions go with them. force bypasses SHOW_DEBUG.
    /// </summary>
    [System.Diagnostics.Conditional("UNITY_EDITOR"), System.Diagnostics.Conditional("MIT_DEBUG")]
    public static void Log( string strText, bool force = false )
    {
        if (UIRoot.Instance == null)
        {
            return;
        }
        if ( UIRoot.Instance.DebugPage == null )
        {
            return;
        }
        if ( !SHOW_DEBUG && !force )
        {
            return;
        }
        // Because logLines never drops below MAX_LOG_LINES once reached, every later call trims
        // the front once and appends once.
        if ( logLines >= MAX_LOG_LINES )
        {
            UIRoot.Instance.DebugPage.ClearFirstLineLog();
        }
        UIRoot.Instance.DebugPage.DebugLogInternal( strText );
    }
    public static void ClearLog()
    {
        if ( UIRoot.Instance == null || UIRoot.Instance.DebugPage == null )
        {
            return;
        }
        UIRoot.Instance.DebugPage.ClearDebugLog();
    }

    public void ClearFirstLineLog()
    {
        if ( UIRoot.Instance.DebugPage == null )
        {
            return;
        }
        // Cuts everything up to and including the first newline; with no newline, IndexOf gives -1
        // and Substring(0) keeps the whole text.
        int index = DebugTextWhite.text.IndexOf( "\n" );
        DebugTextWhite.text = DebugTextWhite.text.Substring(index + 1);
    }

    private void DebugLogInternal( string strText )
    {
        logLines++;
        // Each entry starts with a newline and the game time in seconds, e.g. "\n[12.5] : text".
        DebugTextWhite.text += "\n" + "[" + Time.time + "] : " + strText;
    }
    private void ClearDebugLog()
    {
        logLines = 0;
        DebugTextWhite.text = string.Empty;
    }

    private void UpdateFPSDebug()
    {
        if (!DEBUG_STATS_ENABLED)
        {
            return;
        }
        
        m_iTimesFPS++;
        float fValue = fps;
        if ( m_iTimesFPS < SCROLL_VALUE_FPS )
        {
            m_kPosFPS += Vector3.right*1f;
        }

        // Maps fps from MIN_RTT..120 onto the FPS graph height. For example, 60 fps gives
        // (60-1)/119 ≈ 0.50, about halfway between the anchors; the clamp pins values above 120 to
        // the top.
        float fAlpha = (fValue-MIN_RTT)/(120f-MIN_RTT);            
        float newHeight = (PosBottomFPS.position + (PosTopFPS.position - PosBottomFPS.position) * fAlpha).y;
        newHeight = Mathf.Clamp( newHeight, PosBottomFPS.position.y, PosTopFPS.position.y);
        m_kPosFPS = new Vector3( m_kPosFPS.x, newHeight, m_kPosFPS.z );

        Vector3 pos = m_kPosFPS;
        Vector3 diff = pos - m_kPrevPosFPS;
        // Vector3.Angle is unsigned, so rotating by -angle turns the segment's up axis clockwise
        // onto diff. That is correct because each new point lies one unit right of the previous
        // one.
        float angle = Vector3.Angle(diff.normalized, Vector3.up );

        GameObject pNewDot = (GameObject)Instantiate( RTT_DotConnectionPrefab, m_kPrevPosFPS, Quaternion.identity );
        pNewDot.transform.SetParent( PosMiddleFPS, false );
        pNewDot.transform.Rotate( new Vector3(0f, 0f, -angle) );
        // The segment is one unit wide, and its height is the distance between the points plus
        // 0.2.
        pNewDot.GetComponent< RectTransform >().sizeDelta = new Vector2(1f, diff.magnitude + 0.2f );
        pNewDot.GetComponent< Image >().color = Color.green;

        m_kPrevPosFPS = pos;
        // Once scrolling, the container moves left one unit and the previous point follows it, so
        // the next segment still spans one unit horizontally.
        if ( m_iTimesFPS >= SCROLL_VALUE_FPS )
        {
            PosMiddleFPS.transform.position += Vector3.left*1f;
            m_kPrevPosFPS += Vector3.left*1f;
            DestroyOldsFPS();
        }          
    }

    private void DestroyOldsFPS()
    {
        // Destroy takes effect at the end of the frame, so destroying children inside the
        // enumeration does not disturb it.
        foreach (Transform child in PosMiddleFPS.transform)
        {
            if ( child != PosMiddleFPS.transform )
            {
                if ( child.position.x < (m_fStartPosX_FPS-1f) )
                {
                    Destroy( child.gameObject );
                }
            }
        }
    }

    private void UpdateRTTDebug()
    {
        if (!DEBUG_STATS_ENABLED)
        {
            return;
        }
        float fRawRTT = ServerConnection.Instance.GetRawRTT();
        float fLerpRTT = ServerConnection.Instance.GetRTT();

        if ( m_iTimes < SCROLL_VALUE )
        {
            m_kPos += Vector3.right*1f;
        }

        // For example, with MAX_RTT 350, a raw RTT of 175 gives 174/349 ≈ 0.5, which is
        // mid-height; results outside 0..1 are clamped to the anchors.
        float fAlpha = (fRawRTT-MIN_RTT)/(MAX_RTT-MIN_RTT);       
        float fAlphaLerp = (fLerpRTT-MIN_RTT)/(MAX_RTT-MIN_RTT);            
        float newHeight = 0f;

        newHeight = (PosBottom.position + (PosTop.position - PosBottom.position) * fAlpha).y;
        newHeight = Mathf.Clamp( newHeight, PosBottom.position.y, PosTop.position.y);
        m_kPos = new Vector3( m_kPos.x, newHeight, m_kPos.z );

        //Raw
        Vector3 pos = m_kPos;
        Vector3 diff = pos - m_kPrevRawPos;
        float angle = Vector3.Angle(diff.normalized, Vector3.up );

        GameObject pNewDot = (GameObject)Instantiate( RTT_DotConnectionPrefab, m_kPrevRawPos, Quaternion.identity );
        pNewDot.transform.SetParent( PosMiddleRaw, false );
        pNewDot.transform.Rotate( new Vector3(0f, 0f, -angle) );
        pNewDot.GetComponent< RectTransform >().sizeDelta = new Vector2(1f, diff.magnitude);
        pNewDot.GetComponent< Image >().color = RawColor;

        m_kPrevRawPos = pos;

        newHeight = (PosBottom.position + (PosTop.position - PosBottom.position) * fAlphaLerp).y;
        newHeight = Mathf.Clamp( newHeight, PosBottom.position.y, PosTop.position.y);
        m_kPos = new Vector3( m_kPos.x, newHeight, m_kPos.z );
        //Lerp
        pos = m_kPos;
        diff = pos - m_kPrevLerpPos;
        angle = Vector3.Angle(diff.normalized, Vector3.up );

        GameObject pNewDot2 = (GameObject)Instantiate( RTT_DotConnectionPrefab, m_kPrevLerpPos, Quaternion.identity );
        pNewDot2.transform.SetParent( PosMiddle, false );
        pNewDot2.transform.Rotate( new Vector3(0f, 0f, -angle) );
        pNewDot2.GetComponent< RectTransform >().sizeDelta = new Vector2(1f, diff.magnitude);
        pNewDot2.GetComponent<Image>().color = LerpColor;
        m_kPrevLerpPos = pos;

        // Every 60th sample adds a faint vertical line of full graph height in the raw container,
        // so it scrolls and is culled with the raw series.
        if ( m_iTimes%60 == 0 )
        {
            //Mark for every second
            Vector3 posOn = new Vector3( m_kPos.x, PosBottom.position.y, PosBottom.position.z );
            float height = (PosTop.position - PosBottom.position).magnitude;
            GameObject pNewDot3 = (GameObject)Instantiate( RTT_DotConnectionPrefab, posOn, Quaternion.identity );
            pNewDot3.transform.SetParent( PosMiddleRaw, false );
            pNewDot3.GetComponent< RectTransform >().sizeDelta = new Vector2(1f, height);
            pNewDot3.GetComponent< Image >().color = new Color( 255, 255, 255, 0.35f );
        }
       
        // Both containers and both previous points shift together so each series stays continuous.
        if ( m_iTimes >= SCROLL_VALUE )
        {
            PosMiddle.transform.position += Vector3.left*1f;
            PosMiddleRaw.transform.position += Vector3.left*1f;
            DestroyOlds();
            m_kPrevRawPos += Vector3.left*1f;
            m_kPrevLerpPos += Vector3.left*1f;
        }   
    }

    private void DestroyOlds()
    {
        foreach (Transform child in PosMiddle.transform)
        {
            if ( child != PosMiddle.transform )
            {
                if ( child.position.x < (m_fStartPosX-1f) )
                {
                    Destroy( child.gameObject );
                }
            }
        }
        foreach (Transform child in PosMiddleRaw.transform)
        {
            if ( child != PosMiddleRaw.transform )
            {
                if ( child.position.x < (m_fStartPosX-1f) )
                {
                    Destroy( child.gameObject );
                }
            }
        }
    }

    public void IncreaseMaxRTT_Click()
    {
        if (!DEBUG_STATS_ENABLED)
        {
            return;
        }
        // The scale rises by 50, e.g. 350 to 400. The graph is reset because existing segments
        // were drawn at the old scale.
        MAX_RTT += 50f;
        MAX_RTT = Mathf.Clamp( MAX_RTT, 100f, 1200f );
        PosTop.GetComponent< Text >().text = MAX_RTT + " ms";
        ResetRTTDebug();
    }

    public void DecreaseMaxRTT_Click()
    {
        if (!DEBUG_STATS_ENABLED)
        {
            return;
        }
        MAX_RTT -= 50f;
        MAX_RTT = Mathf.Clamp( MAX_RTT, 100f, 1200f );
        PosTop.GetComponent< Text >().text = MAX_RTT + " ms";
        ResetRTTDebug();

    }

    public GameObject RTTStuff;
    public void ToggleRTTVisual_Click()
    {
        RTTStuff.SetActive(!RTTStuff.activeInHierarchy);
    }

    public static bool UpdateRTTDebugEnabled = false;
    public GameObject RTTObject;    
    private Vector3 middleStartPos;
    /// <summary>
    /// Returns both containers to their start, zeroes the sample count, puts the pen and previous
    /// points at the origin and destroys every segment. Any exception is swallowed, leaving the
    /// reset partly done.
    /// </summary>
    private void ResetRTTDebug()
    {
        try
        {
            PosMiddle.position = middleStartPos;
            PosMiddleRaw.position = middleStartPos;
            PosTop.GetComponent< Text >().text = MAX_RTT + " ms";
            m_iTimes = 0;
            m_kPos = PosMiddle.position;
            m_kPrevRawPos = PosMiddleRaw.position;
            m_kPrevLerpPos = PosMiddle.position;
            foreach (Transform child in PosMiddle.transform)
            {
                if ( child != PosMiddle.transform )
                {
                    Destroy( child.gameObject );
                }
            }     
            foreach (Transform child in PosMiddleRaw.transform)
            {
                if ( child != PosMiddleRaw.transform )
                {
                    Destroy( child.gameObject );
                }
            }       
        } catch(Exception )
        {
        }
    }

    public Text FPSText;

    private int frameCount = 0;
    private float totalTime = 0.0f;
    private int fps = 0;
    
    void Update()
    {
        UpdateFPS();

        // Comparing before SetActive avoids a call every frame; this is where the static toggles
        // take visible effect.
        if ( PosMiddleRaw.gameObject.activeInHierarchy != RawRttEnabled )
        {
            PosMiddleRaw.gameObject.SetActive( RawRttEnabled );
        }

        if ( PosMiddle.gameObject.activeInHierarchy != LerpRttEnabled )
        {
            PosMiddle.gameObject.SetActive( LerpRttEnabled );
        }

        if ( RTTObject.gameObject.activeInHierarchy != UpdateRTTDebugEnabled )
        {
            RTTObject.SetActive( UpdateRTTDebugEnabled );
        }

        m_fUpdateRTT += TimeManager.deltaTime;
        if ( m_fUpdateRTT >= UPDATE_TIMER )
        {
            // m_iTimes is incremented before drawing, so the first sample after a reset sees 1.
            m_iTimes++;
            m_fUpdateRTT = 0f;
            UpdateRTTDebug();
        }           
    }
    private void UpdateFPS()
    {
          frameCount++;
          // FPS is averaged over windows longer than 0.5 s of master-source time. For example, 31
          // frames in 0.51 s gives 60.78, which rounds to 61. Each window also adds one FPS graph
          // sample.
          totalTime += TimeManager.Instance.MasterSource.DeltaTime;
          if( totalTime > 0.5f)
          {
             fps = (int)Mathf.Round((float)frameCount/(float)totalTime);
             frameCount = 0;
             totalTime = 0.0f;
             if ( SHOW_DEBUG_FPS_TEXT )
             {
                FPSText.text = "FPS " + fps;
             }
             else
             {
                 FPSText.text = string.Empty;
             }            
             UpdateFPSDebug();
          }
    }    

    public Color RawColor = Color.green;
    public Color LerpColor = Color.magenta;
    private void Start ()
	{
        if ( !ENABLE_DEBUG )
        {
            Destroy( gameObject );
            return;
        }
        // Graph origins are captured here, before ResetRTTDebug, which moves the containers back
        // to middleStartPos.
        DebugTextVersion.text = "V. CODE: " + ServerConnection.CLIENT_VERSION;
        m_fStartPosX = PosMiddle.position.x;
        middleStartPos = PosMiddle.position;
        m_fStartPosX_FPS = PosMiddleFPS.position.x;
        m_kPosFPS = PosMiddleFPS.position;
        m_kPrevPosFPS = m_kPosFPS;
        ClearLog();
        ResetRTTDebug();
        DebugText.gameObject.SetActive(false);
	    DebugTextRed.gameObject.SetActive( false );
        DebugPlaceholderInputs.SetActive( false );
        DebugTextGreen.gameObject.SetActive( false );
        DebugTextPurple.gameObject.SetActive( false );
        DebugTextWhite.gameObject.SetActive( false );
        CheatBtns.SetActive(false);
        DebugPlaceholderBlue.GetComponent< Image >().enabled = false;
        DebugPlaceholderRed.GetComponent< Image >().enabled = false;
        DebugPlaceholderGreen.GetComponent< Image >().enabled = false;
        DebugPlaceholderViolet.GetComponent< Image >().enabled = false;
    }
    
    public static void ShowDebugPlaceholderBlue( Vector3 kPos  )
    {
        if ( UIRoot.Instance.DebugPage == null )
        {
            return;
        }
        // Each coloured marker follows the same pattern: the static method forwards to the
        // instance, which, when SHOW_DEBUG is set, activates the marker object and moves it to the
        // given world position.
        UIRoot.Instance.DebugPage.ShowDebugPlaceholderBlueInternal( kPos );
    }

    private void ShowDebugPlaceholderBlueInternal( Vector3 kPos  )
    {
        if ( !SHOW_DEBUG )
        {
            return;
        }
		DebugPlaceholderBlue.SetActive( true );
		DebugPlaceholderBlue.transform.position = kPos;		
	}

    public static void ShowDebugPlaceholderRed( Vector3 kPos )
    {
        if ( UIRoot.Instance.DebugPage == null )
        {
            return;
        }
        UIRoot.Instance.DebugPage.ShowDebugPlaceholderRedInternal( kPos );
    }

    private void ShowDebugPlaceholderRedInternal( Vector3 kPos )
    {
        if ( !SHOW_DEBUG )
        {
            return;
        }
		DebugPlaceholderRed.SetActive( true );
		DebugPlaceholderRed.transform.position = kPos;
	}
    public static void ShowDebugPlaceholderGreen( Vector3 kPos )
    {
        if ( UIRoot.Instance.DebugPage == null )
        {
            return;
        }
        UIRoot.Instance.DebugPage.ShowDebugPlaceholderGreenInternal( kPos );
    }
    private void ShowDebugPlaceholderGreenInternal( Vector3 kPos )
    {
        if ( !SHOW_DEBUG )
        {
            return;
        }
        DebugPlaceholderGreen.SetActive( true );
        DebugPlaceholderGreen.transform.position = kPos;  
    }
    public static void ShowDebugPlaceholderViolet( Vector3 kPos )
    {
        if ( UIRoot.Instance.DebugPage == null )
        {
            return;
        }
        UIRoot.Instance.DebugPage.ShowDebugPlaceholderVioletInternal( kPos );
    }
    private void ShowDebugPlaceholderVioletInternal( Vector3 kPos )
    {
        if ( !SHOW_DEBUG )
        {
            return;
        }
        DebugPlaceholderViolet.SetActive( true );
        DebugPlaceholderViolet.transform.position = kPos;  
    }

    public Toggle RawCheck;
    public Toggle LerpCheck;
    /// <summary>
    /// Flips the static flag, syncs the checkbox and plays a click; Update applies the flag to the
    /// container on its next run.
    /// </summary>
    public void Signal_UseDebugRTTRelease_RawEnabled()
	{
		GameAudioManager.Instance.PlaySound ("click", false);
        RawRttEnabled = !RawRttEnabled;
        RawCheck.isOn = RawRttEnabled;
	}
    public void Signal_UseDebugRTTRelease_LerpEnabled()
	{
		GameAudioManager.Instance.PlaySound ("click", false);
        LerpRttEnabled = !LerpRttEnabled;
        LerpCheck.isOn = LerpRttEnabled;
	}
    // GREEN
    public static void ShowDebugTextGreen( string strText  )
    {
        if ( UIRoot.Instance.DebugPage == null )
        {
            return;
        }
        // Like the purple and red variants, this shows the text indefinitely, with no timeout.
        UIRoot.Instance.DebugPage.ShowDebugTextGreenInternal( strText );
    }    
    private void ShowDebugTextGreenInternal( string strText  )
    {
        if ( !SHOW_DEBUG )
        {
            return;
        }
        DebugTextGreen.gameObject.SetActive( true );
		DebugTextGreen.text = strText;
	}

    // PURPLE
    public static void ShowDebugTextPurple( string strText  )
    {
        if ( UIRoot.Instance.DebugPage == null )
        {
            return;
        }
        UIRoot.Instance.DebugPage.ShowDebugTextPurpleInternal( strText );
    }    
    private void ShowDebugTextPurpleInternal( string strText  )
    {
        if ( !SHOW_DEBUG )
        {
            return;
        }
        DebugTextPurple.gameObject.SetActive( true );
        DebugTextPurple.text = strText;
    }

    // RED
	public static void ShowDebugTextRed( string strText  )
    {
        if ( UIRoot.Instance.DebugPage == null )
        {
            return;
        }
        UIRoot.Instance.DebugPage.ShowDebugTextRedInternal( strText );
    }    
	private void ShowDebugTextRedInternal( string strText  )
    {
        if ( !SHOW_DEBUG )
        {
            return;
        }
        DebugTextRed.gameObject.SetActive( true );
		DebugTextRed.text = strText;
	}
    
    public static void ShowDebugText( string strText, float fDuration  )
    {
        if ( UIRoot.Instance.DebugPage == null )
        {
            return;
        }
        UIRoot.Instance.DebugPage.ShowDebugTextInternal( strText, fDuration );
    }
	private void ShowDebugTextInternal( string strText, float fDuration  )
    {
        if ( !SHOW_DEBUG )
        {
            return;
        }
        // Turning the object off and on again fires its disable and enable events even if it was
        // already visible.
        DebugText.gameObject.SetActive( false );
        DebugText.gameObject.SetActive( true );        
		DebugText.text = strText;
		// Cancels a pending hide so only the newest duration counts, but it also stops every other
		// coroutine on this component.
		StopAllCoroutines();
		StartCoroutine( DisableAfter( DebugText.gameObject , fDuration ) );
	}

	private IEnumerator DisableAfter( GameObject pObj, float fTime )
	{
		// WaitForSeconds uses scaled time, so the delay stretches or stalls with Time.timeScale.
		yield return new WaitForSeconds( fTime );
		pObj.SetActive( false );
	}
}
