using DALTETEC.Pool;
using UnityEngine;

namespace Soccer.Targets
{
	public abstract class TargetBase : PooledObject<TargetBase>, ITarget
	{
		const byte kAllColumns = (1 << (int)TargetsSpawnLogic.Column.Count) - 1;
		const byte kAllRows = (1 << (int)TargetsSpawnLogic.Row.Count) - 1;

		static readonly TargetTypeData[] typeDatas = new TargetTypeData[]
		{
			new TargetTypeData { classType = TargetClass.Movable, shouldSphereCast = true, spawnData = new TargetsSpawnData { validColumns = kAllColumns, validRows = kAllRows, cellsWidth = 1, cellsHeight = 1 } },
			new TargetTypeData { classType = TargetClass.Placeable, spawnData = new TargetsSpawnData { validColumns = kAllColumns, validRows = 1 << (int)TargetsSpawnLogic.Row.High, cellsWidth = 1, cellsHeight = 1 } },
			new TargetTypeData { classType = TargetClass.Placeable, spawnData = new TargetsSpawnData { validColumns = kAllColumns, validRows = 1 << (int)TargetsSpawnLogic.Row.Low, cellsWidth = 1, cellsHeight = 1 } },
			new TargetTypeData { classType = TargetClass.Static, spawnData = new TargetsSpawnData { validColumns = 1 << (int)TargetsSpawnLogic.Column._1, validRows = 1 << (int)TargetsSpawnLogic.Row.High, cellsWidth = 1, cellsHeight = 1 } },
			new TargetTypeData { classType = TargetClass.Static, spawnData = new TargetsSpawnData { validColumns = 1 << (int)TargetsSpawnLogic.Column._5, validRows = 1 << (int)TargetsSpawnLogic.Row.High, cellsWidth = 1, cellsHeight = 1 } },
			new TargetTypeData { classType = TargetClass.Animated, spawnData = new TargetsSpawnData { validColumns = kAllColumns, validRows = kAllRows, cellsWidth = 1, cellsHeight = 1 } },
			new TargetTypeData { classType = TargetClass.Movable, shouldSphereCast = true, spawnData = new TargetsSpawnData { validColumns = kAllColumns, validRows = kAllRows, cellsWidth = 1, cellsHeight = 1 } },
		};

		public static TargetTypeData GetTypeData(TargetType type)
		{
			return typeDatas[(int)type];
		}

		[SerializeField]
		TargetType type;

		[System.NonSerialized]
		public int uniqueId;
		[System.NonSerialized]
		public float spawnTime;
		[System.NonSerialized]
		public bool hasBeenHitted;
		[System.NonSerialized]
		public bool markedForDeletion;
		[System.NonSerialized]
		public TargetsSpawnLogic.Column cellColumn;
		[System.NonSerialized]
		public TargetsSpawnLogic.Row cellRow;
		[System.NonSerialized]
		public int moveDistance;
		[System.NonSerialized]
		public int moveYDistance;

		int takenBy;

		public bool IsUsed { get { return poolActiveList != null; } }

		public TargetType targetType { get { return type; } }

		public TargetTypeData targetTypeData { get { return GetTypeData(type); } }

		public float speed { get; set; }

		protected void Spawn(int id, float time)
		{
			uniqueId = id;
			spawnTime = time;
			hasBeenHitted = false;
			markedForDeletion = false;
			takenBy = 0;
			speed = 0f;
			moveDistance = 0;
			moveYDistance = 0;
			Renderer r = GetComponentInChildren<Renderer>();
			if (r != null)
			{
				r.enabled = true;
			}
		}

		protected Vector3 GoalToWorld(Vector2 goalPosition)
		{
			Transform goalCenter = Manager<TargetsManager>.Get().goalCenter;
			Vector3 local = new Vector3(goalPosition.x * 7.32f, goalPosition.y * 2.44f, 0f);
			return goalCenter != null ? goalCenter.TransformPoint(local) : local;
		}

		public bool IsTakenBy(int playerId)
		{
			return (takenBy & (1 << playerId)) != 0;
		}

		public void TookBy(int playerId, out bool wasTaken)
		{
			wasTaken = takenBy == 0;
			takenBy |= 1 << playerId;
		}

		public virtual bool OnHit()
		{
			return true;
		}

		public virtual void OnUpdate(GameplayManager.StateData data)
		{
		}

		public bool SphereCast(Vector3 prevPos, Vector3 currPos, Vector3 velocity)
		{
			BoxCollider box = GetComponent<BoxCollider>();
			float radius = box != null ? box.size.y * transform.localScale.y * 0.5f : 0.5f;
			Vector3 center = transform.position;
			Vector3 segment = currPos - prevPos;
			float lengthSqr = segment.sqrMagnitude;
			float t = lengthSqr > 0f ? Mathf.Clamp01(Vector3.Dot(center - prevPos, segment) / lengthSqr) : 0f;
			return (prevPos + segment * t - center).magnitude <= radius;
		}
	}
}
