// Signal: a list of targets (GameObject, method name) that Invoke calls through SendMessage, with the signal's value.
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class Signal
{
	private class Target
	{
		public GameObject gameObject;
		public string method;
	}

	private List<Target> targets = new List<Target>();

	public static Signal Create<T>()
	{
		return new Signal();
	}

	public void AddTarget(GameObject gameObject, string method)
	{
		targets.Add(new Target { gameObject = gameObject, method = method });
	}

	public void Invoke()
	{
		foreach (Target target in targets.ToArray())
		{
			if (target.gameObject != null)
				target.gameObject.SendMessage(target.method, SendMessageOptions.DontRequireReceiver);
		}
	}

	public void Invoke(object value)
	{
		foreach (Target target in targets.ToArray())
		{
			if (target.gameObject != null)
				target.gameObject.SendMessage(target.method, value, SendMessageOptions.DontRequireReceiver);
		}
	}
}
