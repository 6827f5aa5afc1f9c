/*
 * Moves named objects under named joints found below this object's parent, optionally posing the
 * animator first, and then spawns attachable meshes onto those moved objects. AutoConfigure does
 * its work once, guarded by configured. It runs from Awake when autoStart is set, or lazily from
 * the instantiate methods. It fills allParentedGameObjectReferences, the candidate parent list
 * passed to AttachableMesh.Attach. Moved objects and successfully attached meshes are recursively
 * put on this object's layer.
 */
using System.Collections.Generic;
using UnityEngine;

public class JointParentSetter : MonoBehaviour
{
	[System.Serializable]
	public class GameObjectToParentJoint
	{
		public string GOName;
		public string JointName;
		/// <summary>
		/// When false, the object is snapped to manualLocalPosition and manualLocalRotation (Euler
		/// degrees) relative to the joint right after reparenting.
		/// </summary>
		public bool worldPositionStays;
		public Vector3 manualLocalPosition;
		public Vector3 manualLocalRotation;
	}

	public bool configured = false;
	public List<GameObjectToParentJoint> allGameObjectToParentJoints;
	public List<Transform> allParentedGameObjectReferences;
	public bool autoStart;
	public Animator animatorToBeTPosed;
	public string tPoseAnimationName;
	public string normalAnimationName;

	public void Awake()
	{
		if (autoStart)
		{
			AutoConfigure();
		}
	}

	public void AutoConfigure()
	{
		if (configured)
		{
			return;
		}
		allParentedGameObjectReferences = new List<Transform>();

		if (animatorToBeTPosed != null && animatorToBeTPosed.runtimeAnimatorController != null)
		{
			//Needs to be called in order to reset possible jitters
			animatorToBeTPosed.Play(tPoseAnimationName, 0, 0f);
			// 0.016 s is roughly one 60 fps frame, enough for the tPoseAnimationName state to
			// reach the bones before anything is reparented against them.
			animatorToBeTPosed.Update(0.016f);
		}

		foreach (GameObjectToParentJoint gTOJ in allGameObjectToParentJoints)
		{
			// Both searches start at transform.parent, so they cover this object's siblings as
			// well. A pair whose object or joint is not found is skipped and not listed.
			Transform goToBeParented = GameUtils.FindChildRecursive(transform.parent, gTOJ.GOName);
			Transform parentJoint = GameUtils.FindChildRecursive(transform.parent, gTOJ.JointName);
			if (goToBeParented != null && parentJoint != null)
			{
				goToBeParented.SetParent(parentJoint, true);
				if (!gTOJ.worldPositionStays)
				{
					goToBeParented.localPosition = gTOJ.manualLocalPosition;
					goToBeParented.localEulerAngles = gTOJ.manualLocalRotation;
				}
				allParentedGameObjectReferences.Add(goToBeParented);
			}
		}
		//wardrobe objects are usually parented after awake; last chance to put them in 
		//the same layer
		LayerParentedGameObjects();
		// Set last, so later calls return at the top without rebuilding the list.
		configured = true;
	}

	/// <summary>
	/// Returns whether Attach found a parent among the configured objects. The instance is kept and
	/// layered even when attaching fails.
	/// </summary>
	public bool InstantiateAndAttachChild(AttachableMesh attachableMeshPrefab)
	{
		if (!configured)
		{
			AutoConfigure();
		}
		bool wasSuccesful = false;
		AttachableMesh newMesh = Instantiate<AttachableMesh>(attachableMeshPrefab);
		if(newMesh != null)
		{
			wasSuccesful = newMesh.Attach(allParentedGameObjectReferences);
		}
		ChangeLayerRecursiveStep(newMesh.transform, gameObject.layer);

		return wasSuccesful;
	}

	/// <summary>
	/// Null prefabs are skipped. Only successful attachments are renamed to the prefab's name,
	/// layered, deactivated and counted. Failed instances stay active and unparented.
	/// </summary>
	public int InstantiateAndAttachChildren(List<AttachableMesh> attachableMeshPrefabs)
	{
		if (!configured)
		{
			AutoConfigure();
		}
		int successfulAttachments = 0;

		for (int i = 0; i < attachableMeshPrefabs.Count; i++)
		{
			if (attachableMeshPrefabs[i] != null)
			{
				AttachableMesh newMesh = Instantiate<AttachableMesh>(attachableMeshPrefabs[i]);
				if (newMesh != null && newMesh.Attach(allParentedGameObjectReferences))
				{
					newMesh.name = attachableMeshPrefabs[i].name;

					ChangeLayerRecursiveStep(newMesh.transform, gameObject.layer);
					newMesh.gameObject.SetActive(false);
					successfulAttachments++;
				}
			}
		}

		// Re-layers every configured object along with everything the new meshes added beneath
		// them.
		LayerParentedGameObjects();

		return successfulAttachments;
	}

	private void LayerParentedGameObjects()
	{
		int layer = gameObject.layer;
		for (int i = 0; i < allParentedGameObjectReferences.Count; i++)
		{
			ChangeLayerRecursiveStep(allParentedGameObjectReferences[i], layer);
		}
	}

	private void ChangeLayerRecursiveStep(Transform baseTrans, int layer)
	{
		baseTrans.gameObject.layer = layer;
		for (int i = 0; i < baseTrans.childCount; i++)
		{
			ChangeLayerRecursiveStep(baseTrans.GetChild(i), layer);
		}
	}

}
