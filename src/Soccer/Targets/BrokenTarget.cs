using DALTETEC.Pool;
using UnityEngine;

namespace Soccer.Targets
{
	public class BrokenTarget : PooledObject<BrokenTarget>
	{
		public Transform container;
		public Material[] materials;
		public BrokenTargetData data;

		public void Animate(TargetHit hitData, bool isMoving, bool isPlayer)
		{
			data.matIndex = Mathf.Min(isPlayer ? 0 : 1, materials.Length - 1);
			TargetsUtils.ResetContainer(transform, container, materials, data);
			StartCoroutine(TargetsUtils.DisableContainer(transform, container, materials, data, hitData, isPlayer));
		}

		public void PreloadParticles()
		{
			foreach (ParticleSystem particles in GetComponentsInChildren<ParticleSystem>(true))
			{
				particles.Play();
			}
		}
	}
}
