/*
 * Plays the coin and cash reward feedback. A public spawn call shows an effect at a position,
 * plays a sound and starts a coroutine that takes up to ten UICoin objects one by one from the
 * matching pool, scatters them around that position and activates them. Each UICoin then calls
 * CoinArrived to go back to its pool. It also tweens an Image's color to a set collected color,
 * and Instance is the shared access point UICoin reads.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;


public class UICoinsFeedback : MonoBehaviour
{
	#region Types

	#endregion

	#region Inspector

    [SerializeField]
    GameObject FeedbackEffect;

    [SerializeField]
    GameObject FeedbackEffectCash;

    [SerializeField]
    GameObject CoinPrefab;

    [SerializeField]
    GameObject CashPrefab;

    public float CoinSpeedMin = 2f;

    public float CoinSpeedMax = 4f;

    public float CoinSpeedMultiplier = 4f;

    public float CoinPosSpreadMin = 5f;

    public float CoinPosSpreadMax = 10f;

    [SerializeField]
    Color m_CollectedColor = Color.white;

	#endregion


	#region Fields
    public static UICoinsFeedback Instance = null;
    QueuePool<UICoin> m_kCoinsPool;
    QueuePool<UICoin> m_kCashPool;
	#endregion

    #region ProperField

	#endregion
	#region Init
	/// <summary>
	/// Must run before any UICoin.Setup, which reads its speeds from Instance; the prefabs are
	/// disabled before the two pools are built from them with a count of 10 each.
	/// </summary>
	void Awake()
	{
		Instance = this;
        CoinPrefab.SetActive(false);
        CashPrefab.SetActive(false);
        m_kCoinsPool = new QueuePool<UICoin>(CoinPrefab.GetComponent<UICoin>(), transform, 10);
        m_kCashPool = new QueuePool<UICoin>(CashPrefab.GetComponent<UICoin>(), transform, 10);
        FeedbackEffect.SetActive(false);
        FeedbackEffectCash.SetActive(false);
	}
	#endregion
    #region Public Methods
    Coroutine m_Tween = null;
    /// <summary>
    /// Only one tween runs at a time: a new call stops the previous one, even when it targets a
    /// different Image.
    /// </summary>
    public void CollectedColor( Image pImage )
    {
        if( m_Tween != null )
        {
            StopCoroutine( m_Tween );
        }
        m_Tween = StartCoroutine( TweenColor( pImage ) );
    }

    IEnumerator TweenColor( Image pImage )
    {
        // Waits 0.76 s, then moves the color 5.5 * dt of the way per frame until it equals
        // m_CollectedColor.
        yield return new WaitForSeconds( 0.76f );
        while( pImage.color != m_CollectedColor )
        {
            if( pImage == null )
            {
                yield break;
            }
            pImage.color = Color.LerpUnclamped( pImage.color, m_CollectedColor, Time.deltaTime * 5.5f );
            yield return new WaitForEndOfFrame();
        }
    }

    public void SpawnCash(int iAmount, Vector3 kSpawnPos, float fDelayBetween = 0.1f )
    {
        // Switching the effect off first means the SetActive(true) below re-enables it even when
        // it was already on.
        FeedbackEffectCash.SetActive(false);
        // Capped at 10, the pool size given in Awake; for example, an amount of 250 still spawns
        // 10 icons.
        if(iAmount > 10)
        {
            iAmount = 10;
        }
        FeedbackEffectCash.SetActive(true);
        FeedbackEffectCash.transform.position = kSpawnPos;
        GameAudioManager.Instance.PlaySound("menu_money_in", 1.0f);
        StartCoroutine( SpawnDelayed( iAmount, kSpawnPos, fDelayBetween, false ) );
    }

    public void SpawnCoins( int iAmount, Vector3 kSpawnPos, float fDelayBetween = 0.1f )
    {
        FeedbackEffect.SetActive( false );
        if( iAmount > 10 )
        {
            iAmount = 10;
        }
        FeedbackEffect.SetActive( true );
        FeedbackEffect.transform.position = kSpawnPos;
        GameAudioManager.Instance.PlaySound( "menu_money_out", 0.65f);
        StartCoroutine( SpawnDelayed( iAmount, kSpawnPos, fDelayBetween, true ) );
    }

	#endregion
    #region Private Methods
    IEnumerator SpawnDelayed( int iAmount, Vector3 kSpawnPos, float fDelayBetween, bool bCoin )
    {
        // One icon per fDelayBetween seconds, so 10 icons at 0.1 s take about one second.
        for( int i = 0; i < iAmount; i++ )
        {
            if( bCoin )
            {
                SpawnCoin( kSpawnPos );
            }
            else
            {
                SpawnCash( kSpawnPos );
            }
            yield return new WaitForSeconds( fDelayBetween );
        }
    }

    void SpawnCash( Vector3 kSpawnPos )
    {
        var newCoin = m_kCashPool.GetItemFromPool();
        newCoin.Setup( UICoin.CoinTypes.Cash );
        newCoin.transform.position = kSpawnPos;

        // Random vary
        float fVaryWidth = Random.Range( CoinPosSpreadMin, CoinPosSpreadMax );
        float fVaryHeight = Random.Range( CoinPosSpreadMin, CoinPosSpreadMax );
        // Each axis gets its own spread: with a minimum of 5 and a maximum of 10, a width of 7
        // places x anywhere in [-7, 7] around the spawn point.
        var newVary = new Vector3( Random.Range( -fVaryWidth, fVaryWidth ), Random.Range( -fVaryHeight, fVaryHeight ), 0 );
        newCoin.transform.position += newVary;

        // Active
        newCoin.gameObject.SetActive( true );
    }

    /// <summary>
    /// Same as the cash version, but uses the coin pool and the Coin type.
    /// </summary>
    void SpawnCoin( Vector3 kSpawnPos )
    {
        var newCoin = m_kCoinsPool.GetItemFromPool();
        newCoin.Setup(UICoin.CoinTypes.Coin);
        newCoin.transform.position = kSpawnPos;

        // Random vary
        float fVaryWidth = Random.Range(CoinPosSpreadMin, CoinPosSpreadMax);
        float fVaryHeight = Random.Range(CoinPosSpreadMin, CoinPosSpreadMax);
        var newVary = new Vector3(Random.Range(-fVaryWidth, fVaryWidth), Random.Range(-fVaryHeight, fVaryHeight),0);
        newCoin.transform.position += newVary;

        // Active
        newCoin.gameObject.SetActive(true);
    }

    /// <summary>
    /// Routes by type so that each object returns to the pool it came from.
    /// </summary>
    public void CoinArrived( UICoin pCoinOrCash )
    {
        if( pCoinOrCash.IsCash() )
        {
            m_kCashPool.ReleaseItem( pCoinOrCash );
        }
        else
        {
            m_kCoinsPool.ReleaseItem( pCoinOrCash );
        }
    }


	#region Getters&Setters

	#endregion

    #endregion


}
