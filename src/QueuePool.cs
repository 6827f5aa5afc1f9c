/*
 * Pools inactive instances of a prefab under one parent. poolList holds every instance ever
 * created, and poolQueue holds those that are free. Get takes from the queue and creates a new
 * instance when the queue is empty, so the pool grows on demand. Release and ReleaseAllItems
 * deactivate items and put them back in the queue.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


using GameSparkVO = GameDTO.GameSparkEvent.ProdCheatCheck;

public class QueuePool<T> where T : MonoBehaviour
{
	private List<T> poolList;
	private Queue<T> poolQueue;
	
	private T myPrefab;
	private Transform myParent;
	
	public QueuePool(T prefab, Transform parent, int count)
	{
		poolList = new List<T>();
		poolQueue = new Queue<T>();	
		
		myPrefab = prefab; 
		myParent = parent; 
		
		for(int i = 0; i < count; ++i)
			CreateNewItemInstance();
	}
	
	public void CreateNewItemInstance()
	{
		T item = GameObject.Instantiate(myPrefab);
		item.gameObject.SetActive(false);
		// Passing false keeps the prefab's local position, rotation and scale relative to the new
		// parent.
		item.transform.SetParent(myParent, false);
		
		poolList.Add(item);
		poolQueue.Enqueue(item);
	}
	
	public T GetItemFromPool()
	{
		if(poolQueue.Count == 0)
			this.CreateNewItemInstance();
		
		T item = poolQueue.Dequeue();
		item.gameObject.SetActive(true);
		return item;
	}
	
	public void ReleaseItem(T item)
	{
		item.gameObject.SetActive(false);
		poolQueue.Enqueue(item);
	}
	
	public void ReleaseAllItems()
	{
		// The queue is rebuilt from the full list, so items still handed out become free again
		// too.
		poolQueue.Clear();
		foreach(T item in poolList)
		{
			item.gameObject.SetActive(false);
			poolQueue.Enqueue(item);
		}
	}
	
	public void Clear()
	{
		// Only queued, free items are destroyed and dropped from poolList; items still in use stay
		// in the list.
		while(poolQueue.Count > 0)
		{
			T item = poolQueue.Dequeue();
			poolList.Remove(item);
			GameUtils.DestroyChildrenRecursive(item.transform, true);
			Object.Destroy(item.gameObject);
		}
	}
}
