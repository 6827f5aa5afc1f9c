// DALTETEC singleton base: one live component of each manager type, reached with Get() (GetOrCreate() makes it when there is none).
using UnityEngine;

namespace DALTETEC.Data
{
	public class Manager<T> : MonoBehaviour where T : MonoBehaviour
	{
		private static T instance;

		// The registered instance, or the live component of the type when its own Awake does not register it.
		public static T Get()
		{
			if (instance == null)
				instance = FindObjectOfType<T>();
			return instance;
		}

		public static T GetOrCreate()
		{
			if (instance == null)
				instance = FindObjectOfType<T>();
			if (instance == null)
				instance = new GameObject(typeof(T).Name).AddComponent<T>();
			return instance;
		}

		protected virtual void Awake()
		{
			instance = this as T;
		}
	}
}
