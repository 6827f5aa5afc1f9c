/*
 * Serializable trio of float lengths, one each for near, medium and far, so Unity can store it
 * inside other objects.
 */
using UnityEngine;

[System.Serializable]
public struct PerfectTouchLengths
{
    public float near, med, far;
}
