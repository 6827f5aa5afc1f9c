// DALTETEC object pools: per prefab a list of live copies and a stock of free ones.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace DALTETEC.Pool
{
	public class PooledObject<T> : MonoBehaviour where T : PooledObject<T>
	{
		[System.NonSerialized]
		public T next;
		[System.NonSerialized]
		public T previous;

		internal T poolPrefab;
		internal IntrusiveList<T> poolActiveList;
		internal Stack<T> poolFreeStack;

		public void Free()
		{
			if (poolActiveList == null)
				return;
			poolActiveList.Remove((T)this);
			poolActiveList = null;
			gameObject.SetActive(false);
			poolFreeStack.Push((T)this);
		}
	}

	public class IntrusiveList<T> : IEnumerable<T> where T : PooledObject<T>
	{
		public T Head { get; private set; }
		public T Tail { get; private set; }

		internal void Add(T item)
		{
			item.previous = Tail;
			item.next = null;
			if (Tail != null)
				Tail.next = item;
			else
				Head = item;
			Tail = item;
		}

		internal void Remove(T item)
		{
			if (item.previous != null)
				item.previous.next = item.next;
			else
				Head = item.next;
			if (item.next != null)
				item.next.previous = item.previous;
			else
				Tail = item.previous;
			item.next = null;
			item.previous = null;
		}

		public IEnumerator<T> GetEnumerator()
		{
			T current = Head;
			while (current != null)
			{
				T following = current.next;
				yield return current;
				current = following;
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	public struct PoolCollection<T> where T : PooledObject<T>
	{
		private Dictionary<T, IntrusiveList<T>> activeLists;
		private Dictionary<T, Stack<T>> freeStacks;

		public void Initialize()
		{
			activeLists = new Dictionary<T, IntrusiveList<T>>();
			freeStacks = new Dictionary<T, Stack<T>>();
		}

		public void RegisterPrefab(T prefab, int count)
		{
			Stack<T> freeStack = GetFreeStack(prefab);
			GetActiveList(prefab);
			for (int i = 0; i < count; i++)
			{
				T item = Create(prefab, freeStack);
				item.gameObject.SetActive(false);
				freeStack.Push(item);
			}
		}

		public T Instantiate(T original)
		{
			T prefab = original.poolPrefab != null ? original.poolPrefab : original;
			Stack<T> freeStack = GetFreeStack(prefab);
			IntrusiveList<T> activeList = GetActiveList(prefab);
			T item;
			if (original != prefab)
			{
				if (original.poolActiveList != null)
					return original;
				List<T> others = new List<T>(freeStack);
				others.Remove(original);
				freeStack.Clear();
				for (int i = others.Count - 1; i >= 0; i--)
					freeStack.Push(others[i]);
				item = original;
			}
			else
			{
				item = freeStack.Count > 0 ? freeStack.Pop() : Create(prefab, freeStack);
			}
			item.poolActiveList = activeList;
			activeList.Add(item);
			item.gameObject.SetActive(true);
			return item;
		}

		public IntrusiveList<T> GetActiveList(T prefab)
		{
			IntrusiveList<T> list;
			if (!activeLists.TryGetValue(prefab, out list))
			{
				list = new IntrusiveList<T>();
				activeLists[prefab] = list;
			}
			return list;
		}

		private Stack<T> GetFreeStack(T prefab)
		{
			Stack<T> stack;
			if (!freeStacks.TryGetValue(prefab, out stack))
			{
				stack = new Stack<T>();
				freeStacks[prefab] = stack;
			}
			return stack;
		}

		private static T Create(T prefab, Stack<T> freeStack)
		{
			T item = Object.Instantiate(prefab);
			item.poolPrefab = prefab;
			item.poolFreeStack = freeStack;
			return item;
		}
	}
}
