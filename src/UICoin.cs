/*
 * A coin or cash icon that flies to its currency bar slot. Setup takes its speed settings from
 * UICoinsFeedback.Instance and its target from UICurrencyBar, and Update eases it there while its
 * scale settles toward 1, then reports arrival back to UICoinsFeedback.
 */
using UnityEngine;


public class UICoin : MonoBehaviour
{
#region Classes
    public enum CoinTypes
    {
        Coin,
        Cash,
    }
#endregion

#region Public and Serialized Fields

#endregion

#region Private and Protected Fields

    CoinTypes m_Type;
    RectTransform m_Trans;
    float m_Speed;
    float m_SpeedCurrent;
    float m_SpeedMutliplier;
    Vector3 m_Destination;

	#endregion

	#region Init. Start and Update

    public void Setup( CoinTypes eType )
    {
        m_Type = eType;
        m_Trans = GetComponent<RectTransform>();

        m_Speed = Random.Range( UICoinsFeedback.Instance.CoinSpeedMin, UICoinsFeedback.Instance.CoinSpeedMax );
        // Starts at or below zero, and Vector3.Lerp clamps t, so the coin waits in place until the
        // speed climbs past zero; for example, -0.4 with a multiplier of 4 waits 0.1 s.
        m_SpeedCurrent = Random.Range( -0.8f, 0.0f );
        m_SpeedMutliplier = UICoinsFeedback.Instance.CoinSpeedMultiplier;

        m_Destination = eType == CoinTypes.Cash ? UICurrencyBar.CASH_POS : UICurrencyBar.COINS_POS;
        transform.localScale = eType == CoinTypes.Cash ? new Vector3( 2, 2, 2 ) : new Vector3( 1.5f, 1.5f, 1.5f );
    }

    public bool IsCash()
    {
        return m_Type == CoinTypes.Cash;
    }

    void Update()
    {
        // Scale up
        transform.localScale = Vector3.Slerp( transform.localScale, Vector3.one, Time.deltaTime * 2 );

        // Speed
        m_SpeedCurrent = Mathf.MoveTowards( m_SpeedCurrent, m_Speed, Time.deltaTime * m_SpeedMutliplier );

        // Lerp to destination
        m_Destination = new Vector3( m_Destination.x, m_Destination.y, m_Trans.parent.position.z );
        // Each frame covers a dt * speed fraction of the remaining gap, so motion slows near the
        // target; z follows the parent, so the 0.1 distance check compares only x and y.
        var newPos = Vector3.Lerp( m_Trans.position, m_Destination, Time.deltaTime * m_SpeedCurrent );
        m_Trans.position = new Vector3( newPos.x, newPos.y, m_Trans.parent.position.z );

        // When arrived to destination
        if( Vector3.Distance( m_Trans.position, m_Destination ) < 0.1f )
        {
            // Signal the item arrived
            UICoinsFeedback.Instance.CoinArrived( this );
        }

        // Rotate
        if( m_Type == CoinTypes.Cash )
        {
            return;
        }
        // Both bounds are 5, so a coin turns 5 degrees on each axis every frame, while cash
        // returns above without spinning.
        float fRotStart = 5;
        float fRotEnd = 5;
        var newRot = new Vector3( Random.Range( fRotStart, fRotEnd ), Random.Range( fRotStart, fRotEnd ), Random.Range( fRotStart, fRotEnd ) );
        transform.Rotate( newRot );
    }

	#endregion
}
