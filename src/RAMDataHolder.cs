/*
 * Groups RAMData-derived entries in a dictionary keyed by T, along with a loaded flag; ToString
 * prints "loaded! " when the flag is set, followed by the logged dictionary entries.
 */
using System.Collections.Generic;
using System.Text;

using DictionaryExtensionsUnity = global::DictionaryExtensions;

public class RAMDataHolder<T, E> where E : RAMData {

	public bool isLoaded;
	public Dictionary<T, E> ramDataValues;

	public RAMDataHolder(bool isLoaded) {
		this.isLoaded = false;
		this.ramDataValues = new Dictionary<T, E>();
	}

	public override string ToString() {
		StringBuilder result = new StringBuilder();
		result.Append(isLoaded ? "loaded! " : string.Empty);
		result.Append(DictionaryExtensionsUnity.Log(ramDataValues, ": ", "; ", "[]"));
		return result.ToString();
	}
}
