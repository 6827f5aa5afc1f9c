/*
 * Extends the package listener record with the event's id and an optional event data asset, both
 * set at construction.
 */
using UnityEngine;

public class SpecialEventRAMData : RAMData {

	public int eventId;
	public SpecialEventDataSO scriptableObject;

	public SpecialEventRAMData(string packageName, int eventId, ISpecialEventStateListener initialListener = null, SpecialEventDataSO scriptableObject = null) : base(packageName, initialListener) { 
		this.eventId = eventId;
		this.scriptableObject = scriptableObject;
	}
}
