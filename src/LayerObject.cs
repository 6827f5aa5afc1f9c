/*
 * Generic base that, after the base Awake runs, caches the component of type T on the same
 * GameObject in layeredObj for subclasses to act on.
 */
using System;
using GameSparkVO = GameDTO.GameSparkEvent.ProdCheatCheck;

public abstract class LayerObject<T> : LayerObject
{
    [NonSerialized] 
    public T layeredObj;
    
    protected override void Awake()
    {
        base.Awake();
        
        this.layeredObj = base.GetComponent<T>();
    }
}
