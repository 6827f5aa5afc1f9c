/*
 * Keeps a package name together with a list of state listeners for that package, letting callers
 * add listeners without duplicates, remove them, check for a sole listener and read the list.
 */
using System;
using System.Collections.Generic;
using System.Text;

public class RAMData {

	public string packageName;
	protected List<ISpecialEventStateListener> listeners;

	public RAMData(string packageName, ISpecialEventStateListener initialListener = null) {
		this.packageName = packageName;
		this.listeners = new List<ISpecialEventStateListener>();
		if (initialListener != null) {
			listeners.Add(initialListener);
		}
	}

	public void AddListenerIfNotPresent(ISpecialEventStateListener newListener) {
		// Contains uses the listener's equality, so adding the same listener twice still leaves
		// one entry.
		if (!listeners.Contains(newListener)) {
			listeners.Add(newListener);
		}
	}

	public bool HasThisOnlyListener(ISpecialEventStateListener listener) {
		// True only when exactly one listener is registered and it is this very reference; an
		// empty list gives false.
		return listeners.Count == 1 && listeners[0] == listener;
	}

	public void RemoveListener(ISpecialEventStateListener listener) {
		listeners.Remove(listener);
	}

	public List<ISpecialEventStateListener> GetAllListeners() {
		// Returns the live list rather than a copy, so changes the caller makes alter this
		// object's listeners.
		return listeners;
	}

	public override string ToString() {
		var result = new StringBuilder();
		result.Append("RAM DATA for package ");
		result.Append(packageName);
		result.Append(", listeners = ");
	
		foreach (var listener in listeners) {
			result.Append(listener.GetType() + ", ");
		}
		return result.ToString();
	}
}
