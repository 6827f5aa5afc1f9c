/*
 * Writes a looping time value into the "_LoopTime" float of registered materials every frame. The
 * value is realtimeSinceStartup times a multiplier, wrapped by maxValue; at 10.5 seconds with
 * multiplier 2 and maximum 4, that is 21 mod 4, which is 1. Real time is used, so Time.timeScale
 * has no effect. Entries come from the serialized list and from RegisterMaterial, which skips
 * materials already listed.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


using GameSparkVO = GameDTO.GameSparkEvent.ProdCheatCheck;

public class ShaderLoopTimeManager : MonoBehaviour 
{
    [Serializable]
    public struct ShaderLoopTime
    {
        public Material matInstance;
        public float multiplier;
        public float maxValue;
    }

    public static ShaderLoopTimeManager Instance;

    [SerializeField] 
    private List<ShaderLoopTime> shaderLoopers = null;

    void Awake()
    {
        // The first instance to wake keeps Instance, and later ones do not replace it; each
        // instance still updates its own list.
        if (Instance == null)
        {
            Instance = this;
        }
    }
    
    // Update is called once per frame
    void Update () 
    {
        for (int i = 0; i < shaderLoopers.Count; i++)
        {
            // loopTime is a copy of the struct, but its material reference still points at the
            // shared material, so SetFloat takes effect.
            ShaderLoopTime loopTime = shaderLoopers[i];
            loopTime.matInstance.SetFloat("_LoopTime", Time.realtimeSinceStartup * loopTime.multiplier % loopTime.maxValue);
        }
    }

    private bool AlreadyRegistered(Material mat)
    {
        for (int i = 0; i < this.shaderLoopers.Count; i++)
        {
            if (mat == this.shaderLoopers[i].matInstance)
            {
                return true;
            }
        }

        return false;
    }

    public void RegisterMaterial(Material mat, float multiplier, float maxValue)
    {
        // A material is listed once; registering it again keeps its first multiplier and maximum.
        if (AlreadyRegistered(mat)) return;

        ShaderLoopTime tmp = new ShaderLoopTime();
        tmp.maxValue = maxValue;
        tmp.multiplier = multiplier;
        tmp.matInstance = mat;
        shaderLoopers.Add(tmp);
    }

    public void UnRegisterMaterial(Material mat)
    {
        for (int i = 0; i < this.shaderLoopers.Count; i++)
        {
            if (mat == this.shaderLoopers[i].matInstance)
            {
                // Only the first matching entry is removed.
                shaderLoopers.RemoveAt(i);
                break;
            }
        }
    }
}
