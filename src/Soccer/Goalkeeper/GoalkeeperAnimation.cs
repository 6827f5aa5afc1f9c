using System;
using System.Collections;
using UnityEngine;

namespace Soccer.Goalkeeper
{
	[Serializable]
	public class GoalkeeperAnimation
	{
		public string clipName;
		public Hitbox[] hitboxes;
		public float minSpeed = 0.8f;
		public float maxSpeed = 1.4f;
		public Vector2 maxMovement = new Vector2(1f, 0.5f);
		public float minYMovment = -0.3f;
		public Vector3 extraForce;
		public UseBounceForce useBounceForce;

		public int nameHash { get; private set; }
		public int nameHashMirrored { get; private set; }
		public float duration { get; private set; }

		public void Initialize(Animator animator)
		{
			nameHash = Animator.StringToHash("Base Layer." + clipName);
			nameHashMirrored = Animator.StringToHash("Base Layer." + clipName + "_mirrored");

			if (duration <= 0f && animator != null && animator.runtimeAnimatorController != null)
			{
				var clips = animator.runtimeAnimatorController.animationClips;
				int index = Array.FindIndex(clips, (clip) => clip.name == clipName);
				if (index != -1)
					duration = clips[index].length;
			}
		}

		static Rect CellRect(HitboxCell cell, bool mirrored)
		{
			int column = mirrored ? (int)GKCellColumn.Count - 1 - (int)cell.x : (int)cell.x;
			Rect rect = new Rect(column, (int)cell.y, 1f, 1f);
			return mirrored ? cell.offsets.RemoveMirrored(rect) : cell.offsets.Remove(rect);
		}

		public bool CheckCollision(GKCellColumn column, GKCellRow row, Vector2 deltaMovementInCell, float defendTime, bool allowOutBounds,
			out Vector2 deltaMovement, out Vector2 deltaMovementStrafe, out float finalSpeed, out bool mirrored, out bool isCenter, out bool isPerfect, out int hitboxId,
			bool isDataPlayerGK, int opponentAppVersion)
		{
			deltaMovement = deltaMovementStrafe = Vector2.zero;
			finalSpeed = 1f;
			mirrored = isCenter = isPerfect = false;
			hitboxId = -1;

			Vector2 point = new Vector2((int)column + deltaMovementInCell.x, (int)row + deltaMovementInCell.y);
			float bestDistance = float.MaxValue;

			for (int h = 0; hitboxes != null && h < hitboxes.Length; h++)
			{
				Hitbox hitbox = hitboxes[h];
				for (int m = 0; m < 2; m++)
				{
					bool isMirrored = m == 1;
					for (int c = 0; hitbox.cells != null && c < hitbox.cells.Length; c++)
					{
						HitboxCell cell = hitbox.cells[c];
						int cellColumn = isMirrored ? (int)GKCellColumn.Count - 1 - (int)cell.x : (int)cell.x;
						if (cellColumn != (int)column || cell.y != row)
							continue;

						Rect rect = CellRect(cell, isMirrored);
						Vector2 move = new Vector2(-(point.x - rect.center.x) * GoalkeeperUtils.kGKCellWidth, (point.y - rect.center.y) * GoalkeeperUtils.kGKCellHeight);
						bool inBounds = Mathf.Abs(move.x) <= maxMovement.x && move.y <= maxMovement.y && move.y >= minYMovment;
						if (!inBounds && !allowOutBounds)
							continue;

						float distance = move.sqrMagnitude - (hitbox.isMain ? 1000f : 0f);
						if (distance >= bestDistance)
							continue;

						bestDistance = distance;
						hitboxId = h;
						mirrored = isMirrored;
						isCenter = rect.Contains(point);
						deltaMovementStrafe = move;
						deltaMovement = new Vector2(Mathf.Clamp(move.x, -maxMovement.x, maxMovement.x), Mathf.Clamp(move.y, minYMovment, maxMovement.y));
						float speed = defendTime > 0f ? (hitbox.frame / 60f) / defendTime : maxSpeed;
						finalSpeed = Mathf.Clamp(speed, minSpeed, maxSpeed);
						isPerfect = hitbox.isMain && inBounds && speed >= minSpeed && speed <= maxSpeed;
					}
				}
			}
			return hitboxId != -1;
		}

		public float GetDistanceFromMain(Vector3 position, Quaternion rotation, bool mirrored, Vector3 target)
		{
			float best = float.MaxValue;
			for (int h = 0; hitboxes != null && h < hitboxes.Length; h++)
			{
				if (!hitboxes[h].isMain || hitboxes[h].cells == null)
					continue;
				foreach (HitboxCell cell in hitboxes[h].cells)
				{
					Rect rect = CellRect(cell, mirrored);
					Vector3 world = GoalkeeperUtils.GridToWorld(position, rotation, (GKCellColumn)0, (GKCellRow)0, rect.center);
					best = Mathf.Min(best, (world - target).magnitude);
				}
			}
			return best == float.MaxValue ? 0f : best;
		}

		public void Play(GoalkeeperBehaviour behaviour, bool willBlock, Animator animator, float impactTime, Vector2 deltaMovement, float speed, bool mirrored, Vector3 backDisplace, bool isBot)
		{
			animator.speed = speed;
			animator.Play(mirrored ? nameHashMirrored : nameHash, 0, 0);
			animator.Update(0);

			behaviour.StartCoroutine(Move(animator, willBlock, Mathf.Max(impactTime, 0.0166f), deltaMovement, backDisplace, speed));
		}

		IEnumerator Move(Animator animator, bool willBlock, float impactTime, Vector2 deltaMovement, Vector3 backDisplace, float speed)
		{
			Transform root = animator.transform;
			Vector3 displace = root.TransformVector(deltaMovement) + backDisplace;
			Vector3 velocity = displace / impactTime;
			Vector3 added = Vector3.zero;

			float t = impactTime;
			while (t > 0)
			{
				yield return null;
				float dt = Mathf.Min(TimeManager.deltaTime, t);
				root.position += velocity * dt;
				added += velocity * dt;
				t -= dt;
			}

			if (willBlock)
			{
				animator.speed = 0;
				t = 0.03f;
				while (t > 0)
				{
					yield return null;
					t -= TimeManager.deltaTime;
				}
				animator.speed = speed;
			}

			t = Mathf.Min(0.1666f, Mathf.Max(duration - impactTime * speed, 0.0166f));
			float deceleration = t;
			velocity = new Vector3(0, -added.y, 0) / t;
			while (t > 0)
			{
				yield return null;
				animator.speed = Mathf.Lerp(1f, speed, t / deceleration);
				float dt = Mathf.Min(TimeManager.deltaTime, t);
				root.position += velocity * dt;
				t -= dt;
			}
		}
	}
}
