using UnityEngine;

namespace Soccer.Targets
{
	public class AnimatedBullseye : TargetBase, IAnimatedTarget
	{
		int lifes;
		string animName;
		float startOffset;
		Animation anim;

		public Vector3 currentWorldPosition { get { return transform.position; } }

		public Vector3 GetFutureWorldPosition(float time)
		{
			return transform.position;
		}

		public void Setup(AnimatedTargetData data)
		{
			Spawn(data.id, data.spawnTime);
			lifes = data.lifes;
			speed = data.speed;
			startOffset = data.startOffset;
			animName = data.animName;
			Play();
		}

		public void Play()
		{
			anim = GetComponent<Animation>();
			if (anim == null || string.IsNullOrEmpty(animName) || anim[animName] == null)
			{
				return;
			}
			anim[animName].speed = speed;
			anim[animName].normalizedTime = startOffset;
			anim.Play(animName);
		}

		public void Pause()
		{
			if (anim != null && !string.IsNullOrEmpty(animName) && anim[animName] != null)
			{
				anim[animName].speed = 0f;
			}
		}

		public void Resume()
		{
			if (anim != null && !string.IsNullOrEmpty(animName) && anim[animName] != null)
			{
				anim[animName].speed = speed;
			}
		}

		public override bool OnHit()
		{
			lifes--;
			return lifes <= 0;
		}
	}
}
