/*
 * Swaps the renderer's material among a configured list of named materials, chosen by list index
 * or by name, and tracks the current index. Setup is lazy: every public method first builds a name
 * lookup and caches the renderer and its starting material, which Reset later restores. With
 * useShared the shared material is swapped; otherwise the per-renderer material property is used.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(Renderer))]
public class StateMaterialChanger : MonoBehaviour {
	[System.Serializable]
	public class StateMaterial{
		public string 	stateName;
		public Material stateMaterial;
	}

	[SerializeField]
	public List<StateMaterial> allStateMaterials;

	public int defaultStateMaterialId ;

	public bool useShared;


	private Dictionary<string, StateMaterial> stateMaterialByName;


	private bool initialized = false;

	private int currentState;

	private Renderer myRenderer;
	private Material myMaterial;

	private void Initialize(){
		myRenderer = GetComponent<Renderer>();
		if(useShared){
			myMaterial = myRenderer.sharedMaterial; // keeps material from being instanced
		}
		else{
			myMaterial = myRenderer.material;   //instances the material
		}
		stateMaterialByName = new Dictionary<string, StateMaterial>();
		for(int i=0 ; i < allStateMaterials.Count; i++){
			// For duplicate names only the first entry is kept, so name lookups and IndexOf
			// resolve to that first one.
			if(!stateMaterialByName.ContainsKey(allStateMaterials[i].stateName)){
				stateMaterialByName.Add(allStateMaterials[i].stateName, allStateMaterials[i]);
			}
		}
		initialized = true;
	}

	public void Reset(){
		if(!initialized){
			Initialize();
		}
		if(useShared){
			myRenderer.sharedMaterial = myMaterial;
		}
		else{
			myRenderer.material = myMaterial;
		}
		// Minus one marks that no listed state is applied.
		currentState = -1;
	}

	public bool ChangeState(int stateMaterialId){
		if(!initialized){
			Initialize();
		}
		// Out-of-range ids leave the material unchanged and return false.
		if(stateMaterialId < 0  || stateMaterialId >=  allStateMaterials.Count){
			return false;
		}
		if(useShared){
			myRenderer.sharedMaterial = allStateMaterials[stateMaterialId].stateMaterial;
		}
		else{
			myRenderer.material = allStateMaterials[stateMaterialId].stateMaterial;
		}
		currentState = stateMaterialId;
		return true;
	}

	public bool ChangeState(string stateMaterialName){
		if(!initialized){
			Initialize();
		}
		if(!stateMaterialByName.ContainsKey(stateMaterialName)){
			return false;
		}
		if(useShared){
			myRenderer.sharedMaterial = stateMaterialByName[stateMaterialName].stateMaterial;
		}
		else{
			myRenderer.material = stateMaterialByName[stateMaterialName].stateMaterial;
		}
		// Stored as a list index so GetStateId answers the same way for both overloads.
		currentState = allStateMaterials.IndexOf(stateMaterialByName[stateMaterialName]);
		return true;
	}

	public int GetStateId(){
		if(!initialized){
			Initialize();
		}
		return currentState;
	}

	public int GetIdOfStateMaterial(string stateMaterialName){
		if(!initialized){
			Initialize();
		}
		if(!stateMaterialByName.ContainsKey(stateMaterialName)){
			return -1;
		}
		return allStateMaterials.IndexOf(stateMaterialByName[stateMaterialName]);
	}

	public string GetNameOfStateMaterial(int id){
		if(!initialized){
			Initialize();
		}
		if(id < 0  || id >=  allStateMaterials.Count){
			return null;
		}
		return allStateMaterials[id].stateName;
	}

}
