/*
 * Manages the targets shown on the goal: it pools target and broken-target prefabs, creates
 * targets from data records, detects ball hits, and plays a delayed break sequence before
 * returning a hit target to its pool. OnStartGame picks a spawning mode from the game settings; in
 * ClientSideMaster mode the spawnLogic helper is initialized and told about each destroyed target
 * so it can place new ones. UpdateClientState and UpdateState reconcile the active targets against
 * a list of records in three passes: mark every active target, unmark or create the listed ones,
 * then free whatever is still marked. The hit checks claim a target for a player and start the
 * _freeTarget coroutine. Ids of destroyed targets are remembered until a game starts, quits or is
 * cleaned, so stale records don't bring them back. Awake must run before any of this, since it
 * initializes both pools.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DALTETEC.Pool;
using UnityEngine;
using DALTETEC.Core;
using UnityEngine.Serialization;

namespace Soccer.Targets
{
	[AddComponentMenu("Soccer/Targets/TargetsManager")]
	public class TargetsManager : Manager<TargetsManager>
	{
		/// <summary>
		/// Chosen in OnStartGame. Client has the same value as ClientSideMaster, so a comparison
		/// against either name matches the same mode.
		/// </summary>
		public enum SpawningLogic
		{
			Disabled = -1,
			ServerSide = 0,
			ClientSideMaster = 1,
			ClientSideSlave = 2,
			Client = ClientSideMaster,
		}

		/// <summary>
		/// Holds one active list per registered prefab. GetActiveList(prefab) returns a linked list
		/// of live instances that is walked through next and previous.
		/// </summary>
		private PoolCollection<TargetBase> targetsPool;
		private PoolCollection<BrokenTarget> brokenTargetsPool;
		private SpawningLogic spawningLogic;
		/// <summary>
		/// Holds the unique ids of targets that were hit or freed by id, with destroyedTargetsCount
		/// as the used length. The array starts with 8 slots and doubles when it is full (8, 16,
		/// 32…). UpdateClientState checks it so that a record for a target already destroyed here
		/// is skipped.
		/// </summary>
		private int[] destroyedTargets = new int[8];
		private int destroyedTargetsCount;

		/// <summary>
		/// Indexed by (int)TargetType in every showTarget overload and in both update methods, so
		/// the order of this array must follow the enum.
		/// </summary>
		public TargetBase[] allTargets;
		/// <summary>
		/// Also indexed by (int)TargetType, in showBrokenTarget.
		/// </summary>
		public BrokenTarget[] allBrokenTargets;
	
		public GameObject TargetLinePref;
		[System.NonSerialized]
		public Transform goalCenter;
		public TargetsSpawnLogic spawnLogic = new TargetsSpawnLogic();
		/// <summary>
		/// Total length in seconds of the break sequence in _freeTarget. The target is hidden after
		/// a first delay t, and the rest of this window is waited out before the object is freed.
		/// With the default 0.1 and t = 0.07, the second wait is 0.03 s.
		/// </summary>
		public float currentTargetWindowTime = 0.1f;
		/// <summary>
		/// Set when an animated bullseye's OnHit returns true. OnPlayerPositionChanged consumes it.
		/// </summary>
		bool hasToSpawn = false;
		/// <summary>
		/// Lets the first client-state update skip the NeedToMove increment. OnStartGame resets it
		/// to true.
		/// </summary>
		bool isFirstSpawn = true;

        /// <summary>
        /// Kept for checkDesyncTarget, which passes it to RespawnLastTarget.
        /// </summary>
        public TargetHit lastTargetHitData;
        private int lastShotRecivedId = -1;
        public int lastTargetHit = -1;

		/// <summary>
		/// Takes an instance of the prefab for data.targetType from the pool and hands the data to
		/// the matching setup interface. If the prefab does not implement that interface, the cast
		/// throws InvalidCastException.
		/// </summary>
		internal TargetBase showTarget( FixedTargetData data )
		{
			TargetBase target = targetsPool.Instantiate(allTargets[(int)data.targetType]);
			((IFixedTarget)target).Setup(data);
			return target;
		}
		internal TargetBase showTarget( PlaceableTargetData data )
		{
			TargetBase target = targetsPool.Instantiate(allTargets[(int)data.targetType]);
			((IPlaceableTarget)target).Setup(data);
			return target;
		}
				
		/// <summary>
		/// Unlike the fixed and placeable overloads, this one skips setup when the pool returns
		/// null and passes that null on to the caller.
		/// </summary>
		internal TargetBase showTarget( MovableTargetData data )
		{
			TargetBase target = targetsPool.Instantiate(allTargets[(int)data.targetType]);
			if(target != null)
			{
				((IMovableTarget)target).Setup(data);
			}
			return target;
		}

		internal TargetBase showTarget( AnimatedTargetData data )
		{
			TargetBase target = targetsPool.Instantiate(allTargets[(int)data.targetType]);
			if(target != null)
			{
				((IAnimatedTarget)target).Setup(data);
			}
			return target;
		}
		
		/// <summary>
		/// The broken version is animated with the hit data first and then moved to the position of
		/// the intact target.
		/// </summary>
		private void showBrokenTarget(TargetType type, Vector3 position, TargetHit hitData, bool isMoving, bool isPlayer)
		{
			BrokenTarget target = brokenTargetsPool.Instantiate(allBrokenTargets[(int)type]);
			target.Animate(hitData, isMoving, isPlayer);
			target.transform.position = position;
		}
		/// <summary>
		/// Walks the active list of every broken-target prefab and frees each instance.
		/// </summary>
		public void freeAllBrokenTargets()
		{
		     for (int i = 0; i < allBrokenTargets.Length; i++)
		     {
		          IntrusiveList<BrokenTarget > targetList = brokenTargetsPool.GetActiveList(allBrokenTargets[i]);
		          foreach ( BrokenTarget target in targetList)
		          {	
		               target.Free();
		          }
		     }
		}


		/// <summary>
		/// Coroutine behind freeTarget. On the first hit of a target it marks the target as hit and
		/// records its id, waits a delay t, shows the broken version and hides the target and its
		/// rail, then waits out the rest of currentTargetWindowTime. If the target was already hit,
		/// the coroutine goes straight to the freeing step.
		/// </summary>
		IEnumerator _freeTarget(TargetBase target, TargetHit hitData, bool isPlayer)
		{
			if (!target.hasBeenHitted)
			{
				target.hasBeenHitted = true;

				// Doubles the capacity when the array is full, so the append below stays in range.
				if (destroyedTargets.Length == destroyedTargetsCount)
				{
					Array.Resize(ref destroyedTargets, destroyedTargetsCount << 1);
				}

				destroyedTargets[destroyedTargetsCount++] = target.uniqueId;


				// Default delay before the break is shown. The blocks below change it when the
				// shot is still in flight and ends within 0.9 of this target, so the break appears
				// near the moment the ball arrives.
				float t = 0.1f;
				float prevT = 0.1f;
				Vector3 centerOfTarget = target.transform.position;
				
				// Angle targets are measured from a point shifted 0.3 toward the corner and 0.3
				// down. GetAutoAimOffset applies the same shift.
				if (target.targetType == TargetType.TopLeftAngle)
				{
					centerOfTarget += new Vector3(-0.3f, -0.3f, 0.0f);
				}
				if (target.targetType == TargetType.TopRightAngle)
				{
					centerOfTarget += new Vector3(0.3f, -0.3f, 0.0f);
				}
									
				GameplayManager.StateData stateData = Manager<GameplayManager>.Get().GetStateData();
				// When isPlayer is false, timing comes from ballPhysics and playerShots; when it
				// is true, timing comes from otherBallPhysics and otherPlayerShots.
				if (!isPlayer)
				{					
					float currentShotEndTime = stateData.ballPhysics.endShotTime;
					if (currentShotEndTime > TimeManager.time)
					{					
						Vector3 shotFinalPos = stateData.playerShots.lastShot.finalTarget;
						float diff = (centerOfTarget - shotFinalPos).magnitude;
						bool isNearShotPos = diff < 0.9f;
						// Example with a window of 0.1: if the shot ends 0.05 s from now, the
						// clamp gives t = 0.1. If it ends 0.25 s from now, the first test fails
						// and the else-branch sets t = 0.07. Once the remaining time exceeds
						// window + 0.3, t stays at 0.1.
						if (currentShotEndTime <= TimeManager.time + currentTargetWindowTime && isNearShotPos)
						{
							t = Mathf.Clamp(currentShotEndTime - TimeManager.time, 0.1f, 0.17f);
						}else if (currentShotEndTime < TimeManager.time + currentTargetWindowTime + 0.3f && isNearShotPos)
						{
							t = 0.07f;
						}
					}
				}
				else
				{
					float currentShotEndTime = stateData.otherBallPhysics.endShotTime;
					// In this branch the shot must end within the window, and t is clamped to the
					// range 0.1–0.145.
					if (currentShotEndTime > TimeManager.time && currentShotEndTime <= TimeManager.time + currentTargetWindowTime)
					{					
						Vector3 shotFinalPos = stateData.otherPlayerShots.lastShot.finalTarget;
						float diff = (centerOfTarget - shotFinalPos).magnitude;
						bool isNearShotPos = diff < 0.9f;
						if (isNearShotPos)
						{
							t = Mathf.Clamp(currentShotEndTime - TimeManager.time, 0.1f, 0.145f);
						}
					}
				}

				// Keeps the first delay so that the second wait covers only the rest of the
				// window. If t is greater than the window, the second loop does not run.
				prevT = t;
				// Counts down one frame per yield using TimeManager.deltaTime, so the real wait
				// ends on the first frame at or past t.
				while (t > 0)
				{
					yield return null;
					t -= TimeManager.deltaTime;
				}
				// A target with a moveDistance above zero is treated as moving for the break
				// animation.
				showBrokenTarget(target.targetType, target.transform.position, hitData, target.moveDistance > 0, isPlayer);
				// The target is only hidden here, so it stays in the active list and is still
				// counted by GetActiveTargets and the reconcile passes until it is freed below.
				target.GetComponentInChildren<Renderer>().enabled = false;
				if (target is MovableTargetBase && ((MovableTargetBase)target).MovementRail)
				{
					((MovableTargetBase)target).MovementRail.gameObject.SetActive(false);
				}
				t = currentTargetWindowTime - prevT;
				while (t > 0)
				{
					yield return null;
					t -= TimeManager.deltaTime;
				}
			}

			// The target may have been freed elsewhere during the waits, for example by
			// FreeTargetById. In that case nothing more is done.
			if (target.IsUsed)
			{
				// Re-enables the rail that was hidden during the break before the object goes back
				// to the pool.
				if (target is MovableTargetBase && ((MovableTargetBase)target).MovementRail)
				{
					((MovableTargetBase)target).MovementRail.gameObject.SetActive(true);
				}
				target.Free();
				if (spawningLogic == SpawningLogic.ClientSideMaster)
				{
					spawnLogic.OnTargetDrestroyed(this, target, true);
				}
			}
		}

		/// <summary>
		/// Runs on this component, so the StopAllCoroutines calls in OnQuitGame and cleanAllTarget
		/// cancel any break sequences still pending.
		/// </summary>
		void freeTarget(TargetBase target, TargetHit hitData, bool isPlayer)
		{
			StartCoroutine(_freeTarget(target, hitData, isPlayer));
		}
		/// <summary>
		/// Forwards the block in every mode, whereas removeWallBlock acts only in ClientSideMaster
		/// mode.
		/// </summary>
		public void addWallBlock(WallManager.WallPosition pos)
		{
			spawnLogic.addBarrierBlock(pos);
		}
		public void removeWallBlock(WallManager.WallPosition pos)
		{
			if (spawningLogic != SpawningLogic.ClientSideMaster)
				return;
			spawnLogic.removeBarrierBlock(pos);
		}

		/// <summary>
		/// Applies records received in ClientSideSlave mode, or in any mode when force is set.
		/// Targets that are missing from the list are removed through the full break sequence with
		/// a made-up inner hit moving at (0, 0, -10), treated as not coming from the player.
		/// </summary>
		public void UpdateClientState(List< soccer.target > targets, bool force = false, bool needToMove = false)
		{
		        if(spawningLogic != SpawningLogic.ClientSideSlave && !force)  
			{
				return;
			}

			// Every unforced update after the first one adds one to NeedToMove.
			if(!isFirstSpawn && !force)
			{
				Manager<GameplayManager>.Get().GetStateData().playerShots.NeedToMove ++;
			}
			isFirstSpawn = false;

			foreach (TargetBase tr in allTargets) {
				var tarList = targetsPool.GetActiveList(tr);
				for (var current = tarList.Head; current != null; current = current.next)
				{
					current.markedForDeletion = true;
				}
			}
			for (int i = 0, count = targets.Count; i < count; ++i)
			{
				var t = targets[i];
				// Only the active list of the record's converted type is searched, so an id that
				// is active under a different type is not matched and a new target is created.
				var currentTargetType = Soccer.ConvertTargetType(t.type);
				TargetBase param = allTargets [(int)currentTargetType];
				bool found = false;
				var tarList = targetsPool.GetActiveList(param);
				for (var current = tarList.Head; current != null; current = current.next)
				{
					if (current.uniqueId == t.id)
					{
						current.markedForDeletion = false;
						found = true;
					}
				}

				if (!found)
				{
					bool alreadyDestroyed = false;
					// Linear search through the recorded ids of destroyed targets.
					for (int id = 0; id < destroyedTargetsCount; id++)
					{
						if(destroyedTargets[id] == t.id)
						{
							alreadyDestroyed = true;
							break;
						}
					}
					if(alreadyDestroyed)
					{
						Debug.LogError("Skipping target because already destroyed");
						continue;
					}
					// The record's pos and end_pos are read as grid column and row and turned into
					// anchor positions. The end anchor is computed only when speed is above 0 and
					// is zero otherwise. With bots enabled, the raw positions are used instead.
					var anchor = spawnLogic.getCellAnchorPosition((TargetsSpawnLogic.Column)(int)t.pos.x, (TargetsSpawnLogic.Row)(int)t.pos.y, currentTargetType);
					Vector2 ancorEndPos = t.speed > 0.0d ? spawnLogic.getCellAnchorPosition((TargetsSpawnLogic.Column)(int)t.end_pos.x, (TargetsSpawnLogic.Row)(int)t.end_pos.y, currentTargetType) : Vector2.zero;
					if(GameManager.BotEnabled)
					{
						anchor = t.pos.ToVector2();
						ancorEndPos = t.speed > 0.0d ? t.end_pos.ToVector2() : Vector2.zero;
					}
					// The flag on each new instance is cleared so that the sweep below cannot free
					// it. Categories not listed here, including animated ones, create nothing.
					switch (t.category)
					{
						case soccer.target.class_enum.Fixed:
							showTarget(new FixedTargetData { id = t.id, spawnTime = (float)(t.spawn_time * 0.001f), targetType = currentTargetType }).markedForDeletion = false;
							break;
						case soccer.target.class_enum.Placeable:
							showTarget(new PlaceableTargetData { id = t.id, spawnTime =(float)(t.spawn_time * 0.001f), targetType = currentTargetType, goalPosition = anchor }).markedForDeletion = false;
							break;
						case soccer.target.class_enum.Movable:
							showTarget(new MovableTargetData { id = t.id, spawnTime = (float)(t.spawn_time * 0.001f), targetType = currentTargetType, goalStartPosition = anchor, goalEndPosition = ancorEndPos, speed = (float)t.speed }).markedForDeletion = false;
							break;

						default:
							break;
					}
				}
			}
			foreach (TargetBase tr1 in allTargets)
			{
				var tarList = targetsPool.GetActiveList(tr1);
				TargetBase current;
				TargetBase next;
				// next is read first because freeTarget runs the coroutine up to its first yield.
				// For a target that was already hit, this frees current at once, which can change
				// its links.
				for (current = tarList.Head; current != null; current = next)
				{
					next = current.next;
					if (current.markedForDeletion)
					{
						var param = new TargetHit { point = Vector3.zero, velocity = new Vector3(0.0f, 0.0f, -10.0f), id = current.uniqueId, target = current, part = TargetPart.Inner };
						freeTarget(current, param, false);
					}
				}
			}
		}

		/// <summary>
		/// Runs the same three passes as UpdateClientState, but without a mode check or the
		/// destroyed-id check. It uses record positions directly and frees unlisted targets at
		/// once, with no break animation.
		/// </summary>
		public void UpdateState(List< soccer.target > targets)
		{
			foreach (TargetBase tr in allTargets) {
				var tarList = targetsPool.GetActiveList(tr);
				for (var current = tarList.Head; current != null; current = current.next)
				{
					current.markedForDeletion = true;
				}
			}
			for (int i = 0, count = targets.Count; i < count; ++i)
			{
				var t = targets[i];
				var currentTargetType = Soccer.ConvertTargetType(t.type);
				TargetBase param = allTargets [(int)currentTargetType];
				bool found = false;
				var tarList = targetsPool.GetActiveList(param);
				for (var current = tarList.Head; current != null; current = current.next)
				{
					if (current.uniqueId == t.id)
					{
						current.markedForDeletion = false;
						found = true;
					}
				}

				if (!found)
				{
					switch (t.category)
					{
				case soccer.target.class_enum.Fixed:
					showTarget(new FixedTargetData { id = t.id, spawnTime = (float)(t.spawn_time * 0.001f), targetType = currentTargetType });
					break;
				case soccer.target.class_enum.Placeable:
					showTarget(new PlaceableTargetData { id = t.id, spawnTime = (float)(t.spawn_time * 0.001f), targetType = currentTargetType, goalPosition = t.pos.ToVector2() });
					break;
				case soccer.target.class_enum.Movable:
					showTarget(new MovableTargetData { id = t.id, spawnTime = (float)( t.spawn_time* 0.001f), targetType = currentTargetType, goalStartPosition = t.pos.ToVector2(), goalEndPosition = t.end_pos.ToVector2(), speed = (float)t.speed });
					break;

				default:
					break;
					}
				}
			}
			foreach (TargetBase tr1 in allTargets)
			{
				var tarList = targetsPool.GetActiveList(tr1);
				TargetBase current;
				TargetBase next;
				for (current = tarList.Head; current != null; current = next)
				{
					next = current.next;
					if (current.markedForDeletion)
					{
						current.Free ();
					}
				}
			}
		}

		/// <summary>
		/// Tests a hit against the component of the given type on the collider. Half bullseyes
		/// reject the half they lack. The radius is half the box collider's height times the local
		/// y scale. Example: with size.y 1 and scale 1, the radius is 0.5; a hit at 0.55 counts as
		/// Outer (limit 0.563) and a hit at 0.25 counts as Inner (limit 0.28843).
		/// </summary>
		public bool OnTargetTrigger(int playerId, Collider other, Vector3 point, Vector3 velocity, ref TargetHit targetHitData, Type type)
		{
		
			TargetBase target = (TargetBase)other.GetComponent(type);	
			if (target.targetType == TargetType.HalfBullseyeTop)
			{
				if (point.y > other.transform.position.y)
				{
					return false;
				}
			}
			if (target.targetType == TargetType.HalfBullseyeBottom)
			{
				if (point.y < other.transform.position.y)
				{
					return false;
				}
			}
			float bullseyeRadius = other.GetComponent<BoxCollider> ().size.y * other.transform.localScale.y * 0.5f;
			float bullseyeRadiusInner = bullseyeRadius * 0.5f;

			float distance = Vector3.Distance (point, other.transform.position);

			if (distance <= bullseyeRadius + 0.063f)
			{
				TargetPart part = TargetPart.Outer;
				if (distance <= bullseyeRadiusInner + 0.03843f)
				{
					part = TargetPart.Inner;
				}
				// targetHitData is filled whenever the point is in range, including the case where
				// the method then returns false because this player already took the target.
				targetHitData = new TargetHit() { point = point, velocity = velocity, id = target.uniqueId, target = target, part = part,
				movingTarget = target.speed != 0};

				// Animated bullseyes are not claimed or freed here. Every in-range hit returns
				// true, and OnHit decides whether a respawn is requested.
				if(target is AnimatedBullseye)
				{					
					if(target.OnHit())
					{
						hasToSpawn = true;
					}
					return true;
				}
				// TookBy reports through wasTaken whether the claim succeeded, and the break
				// sequence starts only in that case. A target already taken by this player returns
				// false.
				if (!target.IsTakenBy(playerId))
				{
					bool wasTaken;
					target.TookBy (playerId, out wasTaken);
					if (wasTaken)
					{
						// True when the hitting player is the local shooter from playerShots.
						bool isPlayer = Manager<GameplayManager>.Get().GetStateData().playerShots.playerId == playerId;
						freeTarget (target, targetHitData, isPlayer);
					}
					return true;
				}
				
			}
			return false;
		}

		/// <summary>
		/// In mini games with animated targets, a hit that requested a respawn is acted on here.
		/// cleanAllTarget also stops coroutines and sets the mode to Disabled before the new spawn
		/// coroutine starts.
		/// </summary>
		public void OnPlayerPositionChanged()
		{
			var data = Manager<GameplayManager>.Get().GetStateData();
			
			if (hasToSpawn && data.gameType == GameplayManager.GameType.MiniGame && data.miniGameData.useAnimatedTargets)
			{
				cleanAllTarget();
				StartCoroutine(spawnLogic.spawnTargetCoroutine(this, false, false));
				hasToSpawn = false;
			}
		}
		
		/// <summary>
		/// The GoalAngle is looked up on the collider's parents. Hits on it are recorded as inner
		/// and not moving, and are claimed the same way as in OnTargetTrigger.
		/// </summary>
		public bool OnAngleTargetTrigger(int playerId, Collider other, Vector3 point, Vector3 velocity, ref TargetHit targetHitData)
		{
			var target = other.GetComponentInParent<GoalAngle>();
			targetHitData = new TargetHit() { point = point, velocity = velocity, id = target.uniqueId, target = target, part = TargetPart.Inner, movingTarget = false};

			if (!target.IsTakenBy(playerId))
			{
				bool wasTaken;
				target.TookBy (playerId, out wasTaken);
				if (wasTaken)
				{
					bool isPlayer = Manager<GameplayManager>.Get().GetStateData().playerShots.playerId == playerId;
					freeTarget (target, targetHitData, isPlayer);
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Sweeps only targets whose type data enables sphere casting. It returns at the first
		/// swept target this player can claim; a hit on a target this player already took does not
		/// stop the search.
		/// </summary>
		public bool SphereCast(int playerId, Vector3 prevPos, Vector3 currPos, Vector3 velocity, ref TargetHit targetHitData)
		{
			foreach(TargetBase tr in allTargets)
			{
				for (var current = targetsPool.GetActiveList(tr).Head;current != null;current = current.next)
				{
					if (current.targetTypeData.shouldSphereCast && 
					    current.SphereCast(prevPos, currPos, velocity))
					{
						targetHitData = new TargetHit() { point = currPos, velocity = velocity, id = current.uniqueId, target = current, part = TargetPart.Inner };
						if (!current.IsTakenBy(playerId))
						{
							bool wasTaken;
							current.TookBy (playerId, out wasTaken);
							if (wasTaken)
							{
								bool isPlayer = Manager<GameplayManager>.Get().GetStateData().playerShots.playerId == playerId;
								freeTarget (current, targetHitData, isPlayer);
							}
							return true;
						}
					}
				}
			}
			return false;
		}

		public void UpdateTargets(GameplayManager.StateData data)
		{
			foreach (TargetBase tr in allTargets)
			{
				for(var current = targetsPool.GetActiveList(tr).Head;current != null;current = current.next)
				{
					current.OnUpdate(data);
				}
			}
		}
		
		/// <summary>
		/// Fills the buffer up to its length and returns how many entries were written. Example: a
		/// buffer of 8 with 10 active targets returns 8. A null buffer only counts the active
		/// targets, and a null allTargets returns 0.
		/// </summary>
		public int GetActiveTargets(TargetBase[] targets)
		{
			if(allTargets == null)
				return 0;
			
			int count = 0;
			int maxCount = (targets == null)? -1 : targets.Length;
			foreach(TargetBase tr in allTargets)
			{
				for (var current = targetsPool.GetActiveList(tr).Head;current != null;current = current.next)
				{
					if (targets != null)
					{
						targets[count++] = current;
						if(maxCount == count)
							break;
					}
					else
					{
						count++;
					}
				}
				
				if(maxCount == count)
					break;
			}
			return count;
		}

		/// <summary>
		/// Builds a new list of every active target on each call.
		/// </summary>
		public List<TargetBase> GetActiveTargets()
		{
			List<TargetBase> ActiveTargetList = new List<TargetBase>();
			
			foreach(TargetBase tr in allTargets)
			{
				var activeList = targetsPool.GetActiveList(tr);
				foreach(TargetBase targetObj in activeList)
                {
					ActiveTargetList.Add(targetObj);
				}
			}
			return ActiveTargetList;

		}

		public void DisableSpawnLogic()
		{
			spawningLogic = SpawningLogic.Disabled;
		}


		/// <summary>
		/// Resets the per-game state and picks the spawning mode. Online games without bots,
		/// practice, AI or single player are ServerSide. Practice, AI or single player are
		/// ClientSideMaster. The remaining case, bot games, makes player 0 the master and the other
		/// player the slave.
		/// </summary>
		public void OnStartGame(GameplayManager.StateData data)
		{
			// The second if is the body of the first, so both conditions must hold before targets
			// are cleared. This clearing uses the mode left over from the previous game.
			if(GameManager.isInCareerMode)
			if(data.gameType == GameplayManager.GameType.MiniGame)
			{
				freeAllTarget(true);
			}

			destroyedTargetsCount = 0;
			hasToSpawn = false;
			isFirstSpawn = true;
			if(!GameManager.BotEnabled && !data.isPractice && !data.aiEnabled && !data.isSinglePlayer)
			{
				spawningLogic = SpawningLogic.ServerSide;
			}
			else if(data.isPractice || data.aiEnabled || data.isSinglePlayer)
			{
				spawningLogic = SpawningLogic.ClientSideMaster;
			}
			else
			{
				spawningLogic = (data.playerShots.playerId == 0)? SpawningLogic.ClientSideMaster : SpawningLogic.ClientSideSlave;
			}
			if(spawningLogic == SpawningLogic.ClientSideMaster)
			{
				spawnLogic.useAnimatedTargets = data.gameType == GameplayManager.GameType.MiniGame && data.miniGameData.useAnimatedTargets;
				if (data.gameType == GameplayManager.GameType.MiniGame)
				{
					if(data.miniGameData.animatedTargetsPattern != null)
					{
						// Pattern and speeds are shuffled with the same seed.
						if(data.miniGameData.randomAnimatedTargets)
						{
							int seed = UnityEngine.Random.Range(0, 10000);
							data.miniGameData.animatedTargetsPattern.Shuffle(seed);
							data.miniGameData.animatedTargetsSpeeds.Shuffle(seed);
						}
						spawnLogic.animatedTargetsPattern = data.miniGameData.animatedTargetsPattern;
						spawnLogic.animatedTargetsSpeeds = data.miniGameData.animatedTargetsSpeeds;
					}

					spawnLogic.animatedTargetLifes = data.miniGameData.animatedTargetsLifes;
				}
				// The spawn helper is seeded with the game's randomSeed and only in master mode;
				// the other modes never initialize it here.
				spawnLogic.Initialize(this, data.randomSeed, spawningLogic);
			}
		}

		/// <summary>
		/// Stops pending break sequences first, then frees every active target from tail to head,
		/// caching previous before each Free. It then resets the spawn helper and broken targets
		/// and disables spawning.
		/// </summary>
		public void OnQuitGame() {
			StopAllCoroutines();
			destroyedTargetsCount = 0;
			foreach (TargetBase tr in allTargets)
			{
				TargetBase current;
				TargetBase next;
				next = targetsPool.GetActiveList(tr).Tail;
				while (next != null)
				{
					current = next;
					next = next.previous;
					current.Free();
				}
			}
			spawnLogic.OnQuitGame();
			freeAllBrokenTargets();
			spawningLogic = SpawningLogic.Disabled;
		}

		/// <summary>
		/// Picks the closest active bullseye, using its predicted position at endTime, or the
		/// closest angle target, and returns an offset that moves finalTarget toward it. Moving
		/// bullseyes and angles are compared at 0.9 of their squared distance, but the unweighted
		/// value is stored. Other target types are ignored, and nothing beyond a squared distance
		/// of 1000 can be chosen.
		/// </summary>
		public Vector3 GetAutoAimOffset(Vector3 finalTarget, int accuracy, float endTime) {
			float minDiff = 1000.0f;
			TargetBase finalTar = null;
			Vector3 minPos = Vector3.zero;
			foreach(TargetBase tr in allTargets)
			{
				for(var current = targetsPool.GetActiveList(tr).Head; current !=  null; current = current.next)
				{
					switch(current.targetType)
					{
						case TargetType.AnimatedBullseye:
							Vector3 position = ((AnimatedBullseye)current).GetFutureWorldPosition(endTime);
							Vector3 diff = position - finalTarget;
							float sqrDist = diff.sqrMagnitude;
							float koef = 1.0f;
							if(((AnimatedBullseye)current).speed != 0.0f)
							{
								koef = 0.9f;
							}
							if(sqrDist * koef < minDiff)
							{
								finalTar = current;
								minPos = position;
								minDiff = sqrDist;
							}
							break;
						case TargetType.Bullseye:
							position = ((Bullseye)current).GetFutureWorldPosition(endTime);
							diff = position - finalTarget;
							sqrDist = diff.sqrMagnitude;
							koef = 1.0f;
							if(((Bullseye)current).speed != 0.0f)
							{
								koef = 0.9f;
							}
							if(sqrDist * koef < minDiff)
							{
								finalTar = current;
								minPos = position;
								minDiff = sqrDist;
							}
							break;
						case TargetType.TopLeftAngle:
						case TargetType.TopRightAngle:
							position = current.transform.position;
							diff = position - finalTarget;
							sqrDist = diff.sqrMagnitude;
							if(sqrDist * 0.9f < minDiff)
							{
								finalTar = current;
								minPos = position;
								minDiff = sqrDist;
							}
							break;
					}
				}
			}
			
			#region AccuracyData
			const float BULLSEYE_DISTANCE = 0.5f;
			float MAX_ACCURACY_BULLSEYE_DIST = 1.0f;
			const float RADIUS_WITH_ACCURACY_OFFSET = 0.48f;

			float ANGLE_DIST_MULTIPLIER = 0.5f;
			const float ANGLE_MAX_DIST_MULTIPLIER = 0.88f;
			
			float MAX_ACCURACY = 0.46f;
			// Accuracy levels 1 to 10 override the defaults (1.0, 0.46 and 0.5); any other level
			// keeps them. Level 1 disables both bullseye ranges.
			switch(accuracy){
				case 1:
					MAX_ACCURACY_BULLSEYE_DIST = 0.0f;
					MAX_ACCURACY = 0.0f;
					ANGLE_DIST_MULTIPLIER = 0.41f;
					break;
				case 2:
					MAX_ACCURACY_BULLSEYE_DIST = 0.78f;
					MAX_ACCURACY = 0.34f;
					ANGLE_DIST_MULTIPLIER = 0.48f;
					break;
				case 3:
					MAX_ACCURACY_BULLSEYE_DIST = 0.83f;
					MAX_ACCURACY = 0.37f;
					ANGLE_DIST_MULTIPLIER = 0.52f;
					break;
				case 4:
					MAX_ACCURACY_BULLSEYE_DIST = 0.88f;
					MAX_ACCURACY = 0.38f;
					ANGLE_DIST_MULTIPLIER = 0.55f;
					break;
				case 5:
					MAX_ACCURACY_BULLSEYE_DIST = 0.93f;
					MAX_ACCURACY = 0.39f;
					ANGLE_DIST_MULTIPLIER = 0.58f;
					break;
				case 6:
					MAX_ACCURACY_BULLSEYE_DIST = 0.99f;
					MAX_ACCURACY = 0.4f;
					ANGLE_DIST_MULTIPLIER = 0.61f;
					break;
				case 7:
					MAX_ACCURACY_BULLSEYE_DIST = 1.05f;
					MAX_ACCURACY = 0.42f;
					ANGLE_DIST_MULTIPLIER = 0.64f;
					break;
				case 8:
					MAX_ACCURACY_BULLSEYE_DIST = 1.10f;
					MAX_ACCURACY = 0.48f;
					ANGLE_DIST_MULTIPLIER = 0.66f;
					break;
				case 9:
					MAX_ACCURACY_BULLSEYE_DIST = 1.15f;
					MAX_ACCURACY = 0.55f;
					ANGLE_DIST_MULTIPLIER = 0.69f;
					break;
				case 10:
					MAX_ACCURACY_BULLSEYE_DIST = 1.22f;
					MAX_ACCURACY = 0.61f;
					ANGLE_DIST_MULTIPLIER = 0.74f;
					break;
			}
			#endregion

			if(finalTar != null)
			{
				#region TargetPositionByCollider
				Vector3 pos = minPos;
				if(finalTar.targetType == TargetType.TopLeftAngle)
				{
					pos += new Vector3(-0.3f, -0.3f, 0.0f);
				}
				if(finalTar.targetType == TargetType.TopRightAngle)
				{
					pos += new Vector3(0.3f, -0.3f, 0.0f);
				}
				#endregion

				Vector3 diff = pos - finalTarget;
				float dist = diff.magnitude;
				switch(finalTar.targetType)
				{
					case TargetType.Bullseye:
					case TargetType.AnimatedBullseye:
						// For moving bullseyes the snap range grows by 0.13 and is at least 0.8.
						if(finalTar.targetType == TargetType.AnimatedBullseye || ((Bullseye)finalTar).speed != 0.0f)
						{
							MAX_ACCURACY_BULLSEYE_DIST += 0.13f;
							MAX_ACCURACY_BULLSEYE_DIST = Mathf.Max(MAX_ACCURACY_BULLSEYE_DIST, 0.8f);
						}
						// Example at accuracy 5 (limit 0.39) with dist 0.3: the returned offset is
						// diff × 0.805, so the shot moves 80.5% of the way to the center. A dist
						// of 0.2 or less, or one between this limit and 0.5, gets no offset from
						// this test.
						if(dist > 0.2f && dist < MAX_ACCURACY)
						{
							Vector3 newTarget = pos - diff * 0.195f;
							return newTarget - finalTarget;
						}
						// Example at accuracy 5 on a static bullseye (range 0.93) with dist 0.7:
						// the offset has length 0.22, so the shot lands 0.48 from the center.
						if(dist < MAX_ACCURACY_BULLSEYE_DIST && dist > BULLSEYE_DISTANCE)
						{
							return diff - diff.normalized * RADIUS_WITH_ACCURACY_OFFSET;
						}
					break;
					case TargetType.TopLeftAngle:
					case TargetType.TopRightAngle:
						// Here diff is measured to the corner-shifted point. Within the level's
						// distance, the shot moves 88% of the way to that point.
						if(dist < ANGLE_DIST_MULTIPLIER) 
						{
							return diff * ANGLE_MAX_DIST_MULTIPLIER;
						}
						break;
				}
			}

			return Vector3.zero;
		}

		/// <summary>
		/// A non-negative target id in the outcome frees that target at once. With no id, a slave
		/// that recorded a local hit (lastTargetHit not -1) brings that target back. Both ids are
		/// reset on every path.
		/// </summary>
		public void checkDesyncTarget(soccer.shot_outcome ShotOutcome) 
		{
			lastShotRecivedId = ShotOutcome.target_id;
			if(lastShotRecivedId != -1)
			{
				FreeTargetById(lastShotRecivedId);
				lastShotRecivedId = -1;
				lastTargetHit = -1;

				return;
			}
			
			if(lastTargetHit != lastShotRecivedId && lastShotRecivedId == -1 && spawningLogic == SpawningLogic.ClientSideSlave)
			{
				Manager<TargetsManager>.Get().RespawnLastTarget(lastTargetHitData);
			}

			lastShotRecivedId = -1;
			lastTargetHit = -1;
		}
  
        /// <summary>
        /// Hands the hit target itself to the pool's Instantiate and, for movable targets, rebuilds
        /// the movement rail.
        /// </summary>
        public void RespawnLastTarget(TargetHit tagetHit)
        {
            targetsPool.Instantiate(tagetHit.target);
            
            if (tagetHit.target is MovableTargetBase)
            {
                ((MovableTargetBase)tagetHit.target).setupMovementRail();
            }
        }

		/// <summary>
		/// Searches only the first 8 active targets gathered into the buffer. A match is freed at
		/// once without a break animation, and its id is recorded as destroyed; an error is logged
		/// if it had not been hit.
		/// </summary>
		public void FreeTargetById(int id)
		{
			TargetBase target = null;
			bool validator = false;
			TargetBase[] activeTargets = new TargetBase[8];
			int all = GetActiveTargets(activeTargets);
			for (int i = 0; i < all; i++)
			{
				if(activeTargets[i].uniqueId == id)	
				{
					target = activeTargets[i];
					validator = true;
					break;
				}				
			}

			if(validator)
			{
				if (target.IsUsed)
				{
					if (!target.hasBeenHitted)
					{
						Debug.LogError(" showBrokenTarget 3");
					}
					target.Free();
					if (spawningLogic == SpawningLogic.ClientSideMaster)
					{
						spawnLogic.OnTargetDrestroyed(this, target, true);
					}

					if (destroyedTargets.Length == destroyedTargetsCount)
					{
						Array.Resize(ref destroyedTargets, destroyedTargetsCount << 1);
					}

					destroyedTargets[destroyedTargetsCount++] = target.uniqueId;
				}	
			}
		}

		/// <summary>
		/// Initializes both pools and registers each prefab with a count of 2. One broken target is
		/// then taken, activated, preloaded on the GPU and freed again. allBrokenTargets must hold
		/// at least one prefab.
		/// </summary>
		void Awake()
		{
			base.Awake ();
			targetsPool.Initialize();
			brokenTargetsPool.Initialize();
			
			foreach (var target in allTargets)
			{
				targetsPool.RegisterPrefab(target, 2);
			}
			
			foreach (var target in allBrokenTargets)
			{
				brokenTargetsPool.RegisterPrefab(target, 2);
			}
			
			var trg = brokenTargetsPool.Instantiate(allBrokenTargets[0]);
			trg.gameObject.SetActive(true);
			AssetsGPUPreloader.PreloadObject(trg.gameObject);
			trg.Free();
			
			spawningLogic = SpawningLogic.Disabled;
		}
  
         /// <summary>
         /// Frees targets from tail to head. target keeps a freed instance other than the last one
         /// in its list, so if no list held two or more targets it stays null and no respawn is
         /// requested.
         /// </summary>
         public void freeAllTarget(bool spawnAfter = true)
        {
            TargetBase target = null;
            foreach (TargetBase tr in allTargets)
            {
                TargetBase current;
                TargetBase next;
                next = targetsPool.GetActiveList(tr).Tail;
                while (next != null)
                {
                    current = next;
                    next = next.previous;
                    current.Free();
                    
                    if(next != null)
                        target = next;
                }
            }
        
            if (target != null && spawnAfter && spawningLogic == SpawningLogic.ClientSideMaster)
            {
                spawnLogic.OnQuitGame();
                spawnLogic.OnTargetDrestroyed(this, target, true);
            }
        }
        
        /// <summary>
        /// Picks one active target uniformly at random and frees it immediately. In master mode the
        /// spawn helper is told, with spawn deciding whether a replacement is requested.
        /// </summary>
        public void freeRandomTarget(bool spawn)
        {
            var active = GetActiveTargets();
            var toDelete = active[UnityEngine.Random.Range(0, active.Count)];
            toDelete.Free();
            
            if (spawningLogic == SpawningLogic.ClientSideMaster)
            {
                spawnLogic.OnTargetDrestroyed(this, toDelete, spawn);
            }
        }
		
		/// <summary>
		/// Works like OnQuitGame, but resets the spawn helper only in the two client modes and
		/// leaves broken targets in place.
		/// </summary>
		public void cleanAllTarget()
		{
			StopAllCoroutines();
			destroyedTargetsCount = 0;
			foreach (TargetBase tr in allTargets)
			{
				TargetBase current;
				TargetBase next;
				next = targetsPool.GetActiveList(tr).Tail;
				while (next != null)
				{
					current = next;
					next = next.previous;
					current.Free();
				}
			}
			if(spawningLogic == SpawningLogic.ClientSideMaster || spawningLogic == SpawningLogic.ClientSideSlave)
				spawnLogic.OnQuitGame();
				
			spawningLogic = SpawningLogic.Disabled;
		}
	}
}
