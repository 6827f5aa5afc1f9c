/*
 * Selects a reveal effect style: Premium, Vip or Random.
 */
using UnityEngine;

[System.Serializable]
public enum RevealEffectsTypes
{
	Premium,
	Vip,
	Random
}
