/*
 * Keeps a list of GameObjects, each with a free flag. GetFreeObject hands out the first free
 * entry, marks it taken, and returns null when none is free. SetFreeObject marks the first entry
 * holding the same object free again. The pool never creates, activates or deactivates objects; it
 * only tracks the flags.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


using GameSparkVO = GameDTO.GameSparkEvent.ProdCheatCheck;

public class Pool
{
    public class PoolObject
    {
        public PoolObject(GameObject go)
        {
            gameObject = go;
            isFree = true;
        }

        GameObject gameObject;
        public bool isFree;
        public GameObject Object { get { return gameObject; } }
    }
    public List<PoolObject> pool = null;

    public Pool(int poolDim)
    {
        // poolDim only sets the list's starting capacity; the pool stays empty until AddObject is
        // called.
        pool = new List<PoolObject>(poolDim);
    }

    public void AddObject(GameObject go)
    {
        pool.Add(new PoolObject(go));
    }

    public GameObject GetFreeObject()
    {
        for(int i=0; i<pool.Count; i++)
        {
            if(pool[i].isFree == true)
            {
                pool[i].isFree = false;
                return pool[i].Object;                
            }
        }
        return null;
    }

    public void SetFreeObject(GameObject freedObject )
    {
        for(int i=0; i<pool.Count; i++)
        {
            // An object that is not in the pool is ignored.
            if(pool[i].Object == freedObject)
            {
                pool[i].isFree = true;
                break;
            }
        }
    }
}
