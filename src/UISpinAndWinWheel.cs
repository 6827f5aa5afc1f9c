/*
 * Spins a prize wheel of totItems equal sectors and brings it to rest on a requested sector.
 * Initialize builds or reuses the sector objects, fanned out at angleStep degrees. StartWheel
 * begins acceleration and StopOnItemType sets the stop angle. Update accelerates up to rotMaxVel.
 * Once a stop is requested and more than 4 s have passed, it picks a constant deceleration that
 * reaches zero one extra turn past the target. MoveTowardsAngle then closes any remaining gap, and
 * wheelPanel is told when that final phase starts and ends. Each frame, the sector under the
 * pointer is recomputed and onActualItemIdxChanged fires when it changes.
 */
using UnityEngine;
using DALTETEC.Core;

/// <summary>
/// Description of UISpinAndWinWheel.
/// </summary>
public class UISpinAndWinWheel : MonoBehaviour {
#region MEMBERS
	public GameObject wheelItemPrefab;
	public GameObject wheelRoot;
	public GameObject wheelItemsParent;
	public UIWheelPanel wheelPanel;
	
	private UIWheelItem[] wheelItems;
	
	private float scrollLimit;
	private float rotValue; // rotation on Z
	private float angleStep;
	
	/// <summary>
	/// Acceleration is in degrees per second squared and the velocity cap in degrees per second;
	/// SetRotAcc and SetRotMaxVel override both.
	/// </summary>
	private float rotAcc = 460.0f;
	private float rotMaxVel = 700.0f;
	
	private float rotVel; // rot z / sec;
	private float startRotTime = -1;
	
	private bool	rotating		= false;
	private bool	lerpToResultStarted = false;
	private bool 	haveToStop 		= false;
	private bool 	canDecelerate 	= false;
	private float	rotValueStop;
	
	private int totItems;
	
	private int currentIdx;
	public Signal onActualItemIdxChanged = Signal.Create<int>();
	
	private float rotDec;
#endregion

#region METHODS

	/// <summary>
	/// Reuses children named item_&lt;i&gt; that carry a UIWheelItem and instantiates the prefab
	/// for any that are missing. Item i is turned clockwise by i*angleStep, so 8 items sit 45°
	/// apart. With 0 items, wheelItems[0] below throws.
	/// </summary>
	public void Initialize(int _totItems) {
		totItems		= _totItems;
		wheelItems 		= new UIWheelItem[totItems];
		rotValue 		= 0;
		angleStep 		= 360 / (float)totItems;
		
		float angleCounter = 0;
		for (int i = 0; i < totItems; i++) {
			Transform itemTransform = wheelItemsParent.transform.Find("item_" + i);
			GameObject currentItemGO = itemTransform != null ? itemTransform.gameObject : null;
			if (currentItemGO == null || currentItemGO.GetComponent<UIWheelItem>() == null) {
				currentItemGO = GameObject.Instantiate(wheelItemPrefab) as GameObject;
				currentItemGO.transform.SetParent(wheelItemsParent.transform, false);
				currentItemGO.name = "item_" + i;
			}
			RectTransform rt = currentItemGO.GetComponent<RectTransform>();
			rt.rotation 		= Quaternion.AngleAxis(angleCounter, -Vector3.forward);
			rt.anchoredPosition = Vector3.zero;
			
			UIWheelItem item = currentItemGO.GetComponent<UIWheelItem>();
			wheelItems[i] = item;
			
			angleCounter += angleStep;
		}
		
		// Moving item 0 to the end of the sibling order draws it over its neighbours.
		wheelItems[0].transform.SetAsLastSibling();
	}
	
	public void SetupWheelItem(int itemIdx, SpinAndWinData.SpinPrize spinPrize) {
		wheelItems[itemIdx].Setup(spinPrize, itemIdx);
	}
	
	public void SetupWheelItemBgColor(int itemIdx, Color bgColor) {
		wheelItems[itemIdx].SetupBgColor(bgColor);
	}
	
	public void SetupWheelItemGlowColor(int itemIdx, Color glowColor) {
		wheelItems[itemIdx].SetupGlowColor(glowColor);
	}
	
	public void SetRotAcc(float value) {
		rotAcc = value;
	}
	
	public void SetRotMaxVel(float value) {
		rotMaxVel = value;
	}
	
	public void StartWheel() {
		rotating 		= true;
		haveToStop 		= false;
		canDecelerate 	= false;
		rotVel			= 0;
		startRotTime	= TimeManager.time;
		lerpToResultStarted = false;
	}
	
	/// <summary>
	/// Fires the change signal even when the index was already 0, so listeners resync after a
	/// reset.
	/// </summary>
	public void Reset() {
		rotating					= false;
		rotValue					= 0;
		currentIdx					= 0;
		wheelRoot.transform.rotation= Quaternion.AngleAxis(rotValue, -Vector3.forward);
		lerpToResultStarted = false;
		onActualItemIdxChanged.Invoke(currentIdx);
	}
	
	public void StopOnItemType(int idx) {
		// Gives the wheel rotation that puts sector idx under the pointer. With 8 items, idx 2
		// gives (360-90)%360 = 270 and idx 0 gives 0.
		rotValueStop 	= (360 - (idx * angleStep)) % 360;
		haveToStop 		= true;
	}
	
	public UIWheelItem[] GetWheelItems() {
		return wheelItems;
	}
	
	public int CurrentIdx { get { return currentIdx; } }
	public float WheelRotation { get { return rotValue; } }
	public bool IsRotating { get { return rotating; } }
	public float RotVel { get { return rotVel; } }
	public float RotMaxVel { get { return rotMaxVel; } }
	
	/// <summary>
	/// Gives the forward (increasing) distance from rot to targetRot in degrees, wrapping past 360.
	/// For example, rot 300 and target 90 give -(-60)+90 = 150.
	/// </summary>
	private float GetTargetDistance(float rot, float targetRot) {
		if (rot > targetRot) {
			rot = rot - 360;
			return -rot + targetRot;
		} else {
			return targetRot - rot;
		}
	}
	
	private void UpdateActualItem() {
		// Maps the rotation to the sector under the pointer. With 8 items, rotValue 270 gives
		// 90/45 = 2. rotValue 0 gives totItems, which the modulo wraps to 0.
		int newCurIdx = (int)((360 - rotValue) / angleStep) % totItems;
		if (newCurIdx != currentIdx) {
			onActualItemIdxChanged.Invoke(newCurIdx);
			currentIdx = newCurIdx;
			int symbolIdxNext = currentIdx+1;
			if (symbolIdxNext >= totItems) {
				symbolIdxNext = 0;
			}
			// The sector after the current one is brought in front of the others.
			wheelItems[symbolIdxNext].transform.SetAsLastSibling();
		}
	}
	
	// Update is called once per frame
	private void Update() {
		if(rotating) {
			if (canDecelerate) {
				rotVel -= rotDec*TimeManager.deltaTime;
				if(rotVel < 0) {
					rotVel = 0.0f;
				}
			} else {
				rotVel += rotAcc*TimeManager.deltaTime;
				if(rotVel > rotMaxVel) {
					rotVel = rotMaxVel;
				}
			}
			

			// Deceleration is scheduled only after 4 s of spin and only when the forward distance
			// exceeds 200°; otherwise later frames retry.
			if (haveToStop && !canDecelerate && (TimeManager.time-startRotTime > 4.0f)) {
				float targetDist = GetTargetDistance(rotValue, rotValueStop);
				if (targetDist > 200) {
					canDecelerate 	= true;
					// Uses v² = 2·a·d, so velocity hits zero after targetDist plus one extra
					// revolution. For example, velocity 700 and distance 300 give 490000/1320 ≈
					// 371 °/s².
					rotDec 			= (rotVel*rotVel) / (2*(targetDist + 360.0f));
				}
			}
			
			float rotMod = rotVel * TimeManager.deltaTime;
			if (canDecelerate && rotVel == 0) {
				if (!lerpToResultStarted) {
					lerpToResultStarted = true;
					wheelPanel.OnWheelLerpToResultStarted();
				}
				// The velocity-driven stop lands near the target; MoveTowardsAngle at 25°/s covers
				// the rest, and only exact arrival ends the spin.
				rotValue = Mathf.MoveTowardsAngle(rotValue, rotValueStop, TimeManager.deltaTime*25.0f);
				if (rotValue == rotValueStop) {
					rotating = false;
					UpdateActualItem();
					wheelPanel.OnWheelEnd();
				};
			}
			
			// rotMod is 0 once velocity has reached zero, so this add does not disturb the final
			// approach.
			rotValue += rotMod;
			if(rotValue >= 360) {
				rotValue -= 360;
			} else if(rotValue < 0) {
				rotValue = 360f - rotValue; 
			}
			
			// Rotating around -forward turns positive rotValue clockwise on screen, matching the
			// item fan built in Initialize.
			wheelRoot.transform.rotation = Quaternion.AngleAxis(rotValue, -Vector3.forward);
			UpdateActualItem();
		}
	}
#endregion
}
