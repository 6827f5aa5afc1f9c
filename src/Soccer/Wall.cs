/*
 * Drives a wall that slides back and forth along its own right axis. Its position is worked out
 * from a time value alone, so any moment can be reproduced or predicted. Setup stores the spawn
 * data, anchors the centre of travel and places the wall for the current match time, and OnUpdate
 * then calls Move every frame while the wall is moving. Move sets the transform from
 * GetFutureWallWorldPosition and shifts the child renderers by an easing offset, which
 * SmothOffsetToTime starts and ResetOffset clears. Two limiter objects, created the first time
 * they are needed, mark both ends of the travel and follow the component's enable state.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Soccer{
	public class Wall : MonoBehaviour {
		/// <summary>
		/// Spawn parameters handed to Setup; displacement is the full length of one leg of travel,
		/// and speed is the distance covered per unit of time.
		/// </summary>
		public struct WallData{
			public List<int> configuration;
			public WallManager.WallPosition position;
			public float spawnTime;
			public Vector2 goalStartPosition;
			public Vector2 goalEndPosition;
			public float speed;
			public float displacement;
			public bool isMoving;
			public bool allowDelimiters;
		}
		public WallData movableWallData;
		/// <summary>
		/// Centre of the oscillation, captured from the transform in Setup; the two ends lie half
		/// of moveDisplace to either side along transform.right.
		/// </summary>
		public Vector3 anchorPos;
		/// <summary>
		/// Offset added on top of the wall position to every child renderer, eased from
		/// ghInitDisplace down to zero while a smoothing offset is active.
		/// </summary>
		public Vector3 ghDisplace;
		public Vector3 ghInitDisplace;

		public float moveDisplace;

		public float spawnTime { get; protected set; }
		public float speed { get; set; }
		public bool isMoving { get; protected set; }

		public GameObject limiterPrefab;
		private GameObject[] limiters;

		private float offsetStartTime;
		private float offsetDuration;
		private bool useOffset;

		public void Setup(WallData data)
		{
			movableWallData = data;
			spawnTime = data.spawnTime;
			speed = data.speed;

			// Only a positive speed anchors the wall and marks it moving; otherwise isMoving keeps
			// its earlier value, which starts false, and the wall stays where it is.
			if(speed > 0) {
				moveDisplace = data.displacement;
				anchorPos = transform.position;
				isMoving = data.isMoving = true;
			}

			//reinitialize so that we don't have the delimiters showing in a different position	
			SetupLimiters(isMoving && data.allowDelimiters);
			// SetupLimiters can leave the wall at the far end of its travel, so this Move puts it
			// back where the match clock says it should be.
			Move(Manager<GameplayManager>.Get().GetMatchTime());
		}

		private void Awake() {
		}

		private void OnEnable() {
			SetupLimiters(isMoving && movableWallData.allowDelimiters);
		}

		private void OnDisable()  {
			SetupLimiters(false);
		}

		public void InstantiateLimiters() {
			limiters = new GameObject[2];
			// Limiters are parented to the wall's parent rather than the wall, so they stay fixed
			// while the wall moves.
			limiters[0] = Instantiate(limiterPrefab, transform.parent) as GameObject;
			limiters[1] = Instantiate(limiterPrefab, transform.parent) as GameObject;

			limiters[0].transform.localScale = new Vector3(.6f, 1, .6f);
			limiters[1].transform.localScale = new Vector3(.6f, 1, .6f);
		}

		public void SetupLimiters(bool enabled) {
			if(limiters == null || limiters.Length == 0) {
				if(enabled) {
					InstantiateLimiters();
				} else {
					return;
				}
			}

			// Both limiters always share one active state, so checking the first is enough, and
			// SetActive is called only on a change.
			if(enabled != limiters[0].activeInHierarchy) {
				limiters[0].SetActive(enabled);
				limiters[1].SetActive(enabled);
			}

			if(!enabled) {
				return;
			}

			// Time 0 puts the wall at anchorPos plus half of moveDisplace along transform.right,
			// and the first active child, pushed a quarter unit further right, marks that end.
			Move(0);
			limiters[0].transform.position = transform.position;

			for(int i = 0; i < transform.childCount; ++i) {
				Transform child = transform.GetChild(i);
				if(child.gameObject.activeSelf) {
					limiters[0].transform.position = child.position + transform.rotation * -Vector3.left * 0.25f;

					break;
				}
			}

			// moveDisplace / speed is the time for one full leg, which lands the wall on the
			// opposite end; the last active child, pushed a quarter unit left, marks it.
			Move(moveDisplace / speed );
			limiters[1].transform.position = transform.position;

			for(int i = transform.childCount - 1; i >= 0; --i) {
				Transform child = transform.GetChild(i);
				if(child.gameObject.activeSelf) {
					limiters[1].transform.position = child.position + transform.rotation * Vector3.left * 0.25f;

					break;
				}
			}
		}

		public void OnUpdate(GameplayManager.StateData data) {
			if(isMoving) {
				// Mini games run on TimeManager time and matches on the match clock.
				float t = (data.gameType == GameplayManager.GameType.MiniGame) ? TimeManager.time : Manager<GameplayManager>.Get().GetMatchTime();
				Move(t);
			}
		}


		public void Move(float time){
			transform.position = GetFutureWallWorldPosition(time);
			// While the offset window is open, the renderers ease from the captured gap back to
			// zero; after it closes, or with no offset, they sit on the wall itself.
			if (useOffset) {
				if (TimeManager.time - offsetStartTime < offsetDuration) {
					ghDisplace = Vector3.Lerp(ghInitDisplace, Vector3.zero, (TimeManager.time - offsetStartTime) / offsetDuration);
				} else {
					ghDisplace = Vector3.zero;
				}
			}else{
				ghDisplace = Vector3.zero;
			}
			foreach (MeshRenderer mr in GetComponentsInChildren<MeshRenderer>()){
				// Clearing local x and z first stops ghDisplace from piling up across repeated
				// calls.
				mr.transform.localPosition = new Vector3(0, mr.transform.localPosition.y, 0);
				mr.transform.position += ghDisplace;
			}
		}

		/// <summary>
		/// Captures how far the wall now is from where currentTime would put it, so the following
		/// Move calls slide the visible meshes over normalizeTime instead of jumping.
		/// </summary>
		public void SmothOffsetToTime(float currentTime, float normalizeTime){
			offsetStartTime = TimeManager.time;
			offsetDuration = normalizeTime;
			ghDisplace = ghInitDisplace = transform.position - GetFutureWallWorldPosition(currentTime);
			useOffset = true;
		}

		public void ResetOffset() {
			useOffset = false;
			ghDisplace = Vector3.zero;
			ghInitDisplace = Vector3.zero;
		}

		public Vector3 GetFutureWallWorldPosition(float time){
			if(speed == 0) {
				return transform.position;
			}
		
			Vector3 position = transform.position;
		
			float displace = time * speed;
			// Each leg is moveDisplace long. With speed 2, moveDisplace 4 and time 3, displace is
			// 6 and the index is 1 (odd), so the wall runs from the negative end toward the
			// positive end and sits 2 along it, at anchorPos. Even legs run the other way, so time
			// 0 is the positive end.
			int sequenceIndex = (int) Mathf.Floor(displace / moveDisplace);
			int direction = (sequenceIndex % 2 == 1) ? 1 : -1;
			Vector3 posDir1 = anchorPos + transform.right * moveDisplace * 0.5f;
			Vector3 posDir2 = anchorPos - transform.right * moveDisplace * 0.5f;

			Vector3 start = (direction == 1) ? posDir1 : posDir2;
			Vector3 end = (start == posDir1) ? posDir2 : posDir1;

			position = Vector3.MoveTowards(end, start, displace - sequenceIndex * moveDisplace);

			return position;
		}
	}
}
