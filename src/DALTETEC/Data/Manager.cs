// DALTETEC singleton base: one live component of each manager type, reached with Get().
using UnityEngine;

namespace DALTETEC.Data
{
	public class Manager<T> : MonoBehaviour where T : MonoBehaviour
	{
		private static T instance;

		public static T Get()
		{
			return instance;
		}

		protected virtual void Awake()
		{
			instance = this as T;
		}
	}
}
