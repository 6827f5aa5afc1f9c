// Stand-in for the JalneLio in-app purchase library: its log, written to the Unity log.
namespace JalneLio
{
	public static class Logger
	{
		public static void Log(string message)
		{
			UnityEngine.Debug.Log(message);
		}

		public static void Debug(string message)
		{
			UnityEngine.Debug.Log(message);
		}

		public static void Error(string message)
		{
			UnityEngine.Debug.LogError(message);
		}
	}
}
