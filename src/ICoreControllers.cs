/*
 * Listener contracts: one for gaining or losing a connection, with a flag for whether the loss was
 * requested, and one for loaded special event and cup data.
 */
using UnityEngine;

//=====================================================================

public interface IConnectionStateListener
{
    void OnConnectionAcquired();
    void OnConnectionLost(bool requested);
}

//=====================================================================

public interface ISpecialEventStateListener
{
	// Messages defined
	void OnEventRamDataLoaded( int eventId, SpecialEventDataSO scriptableObject );
	void OnCupRamDataLoaded( SpecialEventCupSO scriptableObject );
}
