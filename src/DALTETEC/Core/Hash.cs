// DALTETEC hash multimap: values in insertion order, reachable by index or by key (several values per key, walked with an Iterator).
using System.Collections.Generic;

namespace DALTETEC.Core
{
	public class Hash<T>
	{
		public struct Iterator
		{
			internal Hash<T> hash;
			internal int index;

			public T GetValue()
			{
				return hash.values[index];
			}

			public void SetValue(T value)
			{
				hash.values[index] = value;
			}
		}

		private readonly List<T> values = new List<T>();
		private readonly List<int> nextWithSameKey = new List<int>();
		private readonly Dictionary<ulong, int> firstWithKey = new Dictionary<ulong, int>();
		private readonly Dictionary<ulong, int> lastWithKey = new Dictionary<ulong, int>();

		public int Count
		{
			get { return values.Count; }
		}

		public T this[int index]
		{
			get { return values[index]; }
		}

		public void Add(ulong key, T value)
		{
			int index = values.Count;
			values.Add(value);
			nextWithSameKey.Add(-1);
			int last;
			if (lastWithKey.TryGetValue(key, out last))
				nextWithSameKey[last] = index;
			else
				firstWithKey[key] = index;
			lastWithKey[key] = index;
		}

		public bool GetFirst(ulong key, ref Iterator iterator)
		{
			int first;
			if (!firstWithKey.TryGetValue(key, out first))
				return false;
			iterator.hash = this;
			iterator.index = first;
			return true;
		}

		public bool GetNext(ref Iterator iterator)
		{
			int next = nextWithSameKey[iterator.index];
			if (next < 0)
				return false;
			iterator.index = next;
			return true;
		}
	}
}
