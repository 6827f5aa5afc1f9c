/*
 * Serializable settings for one effect prefab: caching, lifetime and preload flags.
 */
using System;
using UnityEngine;

[Serializable]
public class Effect 
{
    public GameObject EffectPrefab;

    public bool IsCached;
    public float Lifetime;

    public bool Preload;
}
