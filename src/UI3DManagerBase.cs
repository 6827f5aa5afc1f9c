/*
 * Runs named 3D UI scenes set up in the inspector and drawn by one dedicated camera. Each scene
 * places the camera, characters and items, switches other objects off or on, and tweens characters
 * between transforms. ShowScene first asks HideScene to close the current scene. If that scene
 * still has entrance, custom or exit tweens running, the request is parked in pendingShowScene and
 * replayed when the running set ends. Update advances every tween in animationsInPlay against
 * Time.time and finalizes the finished ones. When the list empties, it calls
 * ActualAnimationSetEnded, which resolves pending hides, shows and queued PlayAnimation or
 * SkipAnimation requests. Awake must run before any other call, because it builds the lists, the
 * name lookup and each tween's link to its character.
 */
using System.Collections;
using System.Collections.Generic;
using DALTETEC.Core;
using DALTETEC.Math;
using Soccer;
using UnityEngine;

public abstract class UI3DManagerBase : MonoBehaviour 
{
	[System.Serializable]
	public class UI3DSceneDescriptor
	{
		[System.Serializable]
		public class UI3DTweenAnimation
		{			
			public string animationId;
			public EaseType easeType;		

			public Transform transformFrom;
			public Vector3 transformFromPositionOffsetFor34;		
			public Transform transformTo;
			public Vector3 transformToPositionOffsetFor34;

			public float duration;

			public string animatorAnimationAtStart;
			public string animatorAnimationAtEnd;

			public bool autoStartAtShow;
			public bool autoStartAtHide;
			public bool canScale;

			/// <summary>
			/// Set once in Awake by SetupBackReferences. A scene skipped as a duplicate name never
			/// gets these links.
			/// </summary>
			[System.NonSerialized] public CharacterUI3DSceneData characterBackReference;
			/// <summary>
			/// The start pose is captured or snapped by InitActualAnimationSet each time the tween
			/// starts, and UpdateAnimation interpolates from it.
			/// </summary>
			[System.NonSerialized] public Vector3 thisAnimationInitialPosition;
			[System.NonSerialized] public Vector3 thisAnimationInitialScale;
			[System.NonSerialized] public Quaternion thisAnimationInitialRotation;
		}

		[System.Serializable]
		public class CharacterUI3DSceneData
		{			
			public GameObject characterObject;
			public Transform desiredPosition;	
			public Vector3 positionOffsetFor34;
			public Animator characterAnimator;	
			public string baseCharacterAnimationName;
			public bool changeScaleAtStart;
			public Vector3 startScale;
			public bool changeScaleAtEnd;
			public Vector3 endScale;
			public bool hideAtTheEnd;			
			public List<UI3DTweenAnimation> allAnimations;
		}

		[System.Serializable]
		public class ItemUI3DSceneData
		{			
			public GameObject itemObject;
			public Transform desiredPosition;
			public Vector3 positionOffsetFor34;
			/// <summary>
			/// When true, ShowScene writes desiredPosition's world position into localPosition and
			/// applies no aspect offset.
			/// </summary>
			public bool useLocalPosition;
			public bool useLocalRotation;
			public Animator itemAnimator;
			public string baseItemAnimationName;
			public Transform parent;
			public Vector3 startScale;
			public Vector3 endScale;
			public bool changeScale;
			public bool hideAtTheEnd;			
		}

		[System.Serializable]
		public class CameraData
		{
			/// <summary>
			/// When false, ShowScene restores the camera values captured in Awake, so one scene's
			/// forced settings never leak into the next.
			/// </summary>
			public bool force;
			public float FieldOfView;
			public float nearClippingPlane;
			public float farClippingPlane;
			public Rect viewportRect;
		}

		[System.Serializable]
		public class ObjectDeactivation
		{
			public GameObject gameObject;
			public bool deactivateAtStart;
			public bool reActivateAfter;
		}

		[SerializeField] public string SceneName;

		[SerializeField] public Transform CameraPosition;
		/// <summary>
		/// When true, Update shows the scene again from scratch on any frame where none of its
		/// characters is active in the hierarchy.
		/// </summary>
		[SerializeField] public bool forceCharacterActive;

		[SerializeField] public CameraData CameraSceneData;
		[SerializeField] public List<CharacterUI3DSceneData> CharactersData;
		[SerializeField] public List<ItemUI3DSceneData> ItemsData;
		[SerializeField] public List<ObjectDeactivation> ObjectsDeactivation;		
	}

	
	public class OnAnimationEndedEventArgs : System.EventArgs {
        public string animationName;

        public OnAnimationEndedEventArgs(string animationName) {
            this.animationName = animationName;
        }   
    }


	public GameObject ui3dCameraGO;

	[SerializeField] public List<UI3DSceneDescriptor> allScenes;

	protected GameplayManager gameplayManager;

	protected Camera ui3dCamera;

	protected float defaultFieldOfView;
	protected float defaultNearClippingPlane;
	protected float defaultFarClippingPlane;
	protected Rect defaultViewportRect;

	protected Dictionary<string, UI3DSceneDescriptor> scenesDictionary;

	protected UI3DSceneDescriptor actualScene;

	protected bool animationCoroutineActive = false;
	protected IEnumerator animationCoroutine = null;

	protected bool isAnimatingEntrance;
	protected bool isAnimatingCustomAnimations;
	protected bool isAnimatingExit;

	/// <summary>
	/// Each entry holds a tween and the Time.time at which its set started.
	/// </summary>
	protected List<Tuple<UI3DSceneDescriptor.UI3DTweenAnimation, float>> animationsInPlay;
	/// <summary>
	/// Set whenever show or hide empties animationsInPlay directly. Update then does not mistake
	/// that empty list for a set that ended naturally.
	/// </summary>
	protected bool animationsInPlayForcedCleared;

	protected string pendingShowScene = null;

	protected bool isHidePending;
	protected bool isHidePendingForced;

	/// <summary>
	/// Each entry holds an animation id and whether it was a skip (true) or a play (false). Entries
	/// are queued while entrance tweens run.
	/// </summary>
	protected List<Tuple<string, bool>> pendingCustomAnimations;

	/// <summary>
	/// True only when PauseRendering switched the camera off, so ResumeRendering never turns on a
	/// camera that HideScene closed.
	/// </summary>
	private bool cameraWasPaused;

	public event System.EventHandler<OnAnimationEndedEventArgs> OnAnimationEnded;

	public void ResumeRendering()
	{
		if(cameraWasPaused)
		{
			cameraWasPaused = false;
			ui3dCameraGO.SetActive(true);
		}
	}

	public void PauseRendering()
	{
		if(ui3dCameraGO.activeSelf) {
			ui3dCameraGO.SetActive(false);
			cameraWasPaused = true;
		}
	}
	
	public virtual void ShowScene(string sceneName, bool forceExit = false, bool dontPlayEnterAnimIfNoOtherSceneIsShowing = false)
	{	
		// Runs before the name check, so an unknown name still restores a camera that was paused.
		ResumeRendering();
	
		if(!scenesDictionary.ContainsKey(sceneName)) return;

		// Only the latest deferred request survives, because each call drops the previous one.
		pendingShowScene = null;

		// HideScene returns false while the old scene is still animating. The name is then
		// replayed from ActualAnimationSetEnded once that scene's tweens finish.
		if(!HideScene(forceExit)) 
		{
			pendingShowScene = sceneName;
			return;
		}

		actualScene = scenesDictionary[sceneName];

		ui3dCameraGO.transform.position = actualScene.CameraPosition.position;
		ui3dCameraGO.transform.rotation = actualScene.CameraPosition.rotation;

		if(actualScene.CameraSceneData.force)
		{
			ui3dCamera.fieldOfView = actualScene.CameraSceneData.FieldOfView;

			ui3dCamera.nearClipPlane = actualScene.CameraSceneData.nearClippingPlane;
			ui3dCamera.farClipPlane = actualScene.CameraSceneData.farClippingPlane;

			ui3dCamera.rect = actualScene.CameraSceneData.viewportRect;
		}		
		else
		{
			ui3dCamera.fieldOfView = defaultFieldOfView;

			ui3dCamera.nearClipPlane = defaultNearClippingPlane;
			ui3dCamera.farClipPlane = defaultFarClippingPlane;

			ui3dCamera.rect = defaultViewportRect;
		}

		// Screens narrower than 1:2 get 6 extra degrees of vertical field of view. For example, a
		// 1080x2340 screen has an aspect of about 0.46 and qualifies. The extra degrees are added
		// to either the forced or the default value.
		if(ui3dCamera.aspect < 0.5f)
		{
			ui3dCamera.fieldOfView += 6f;
		}
		
		ui3dCameraGO.SetActive(true);
		cameraWasPaused = false;

		foreach(UI3DSceneDescriptor.CharacterUI3DSceneData characterData in actualScene.CharactersData)
		{
			if(characterData.characterObject == null) continue;
			
			// The object is switched off while it is posed and switched back on afterwards, so its
			// components always go through OnDisable and OnEnable.
			characterData.characterObject.SetActive(false);

			characterData.characterObject.transform.position = GetScreenRatioOffsettedPosition(characterData.desiredPosition, characterData.positionOffsetFor34);			
			characterData.characterObject.transform.rotation = characterData.desiredPosition.rotation;

			if(characterData.changeScaleAtStart)
				characterData.characterObject.transform.localScale = characterData.startScale;
			
			characterData.characterObject.SetActive(true);
			
			if(characterData.characterAnimator != null && !string.IsNullOrEmpty(characterData.baseCharacterAnimationName))
			{				
				characterData.characterAnimator.Play(characterData.baseCharacterAnimationName);
				// Update(0) applies the base state's pose at once instead of on the next frame.
				characterData.characterAnimator.Update(0);
			}
						
			var lookAtTarget = characterData.characterObject.GetComponent<global::Soccer.Goalkeeper.LookAtTarget>();

			if(lookAtTarget != null){
				// These look-at components stay disabled while the scene is shown, and HideScene
				// re-enables them.
				lookAtTarget.enabled = false;
			}

			var lookAtShotPos = characterData.characterObject.GetComponent<global::Soccer.Player.LookAtShotPos>();

			if(lookAtShotPos != null){
				lookAtShotPos.enabled = false;
			}
		}

		foreach(UI3DSceneDescriptor.ItemUI3DSceneData itemData in actualScene.ItemsData)
		{
			if(itemData.itemObject == null) continue;			
			
			// Local values are kept under the new parent. HideScene later moves the item to this
			// manager's parent.
			if(itemData.parent != null)
				itemData.itemObject.transform.SetParent(itemData.parent, false);
			
			if(itemData.useLocalPosition)
				itemData.itemObject.transform.localPosition = itemData.desiredPosition.position;
			else
				itemData.itemObject.transform.position = GetScreenRatioOffsettedPosition(itemData.desiredPosition, itemData.positionOffsetFor34);
			
			if(itemData.useLocalRotation)
				itemData.itemObject.transform.localRotation = itemData.desiredPosition.rotation;
			else
				itemData.itemObject.transform.rotation = itemData.desiredPosition.rotation;

						
			if(itemData.changeScale)
				itemData.itemObject.transform.localScale = itemData.startScale;

			if(itemData.itemAnimator != null && !string.IsNullOrEmpty(itemData.baseItemAnimationName))
			{				
				itemData.itemAnimator.Play(itemData.baseItemAnimationName);
			}

			itemData.itemObject.SetActive(true);
		}

		for(int i = 0; i < actualScene.ObjectsDeactivation.Count; i++)
		{
			if(actualScene.ObjectsDeactivation[i].deactivateAtStart)
			{
				actualScene.ObjectsDeactivation[i].gameObject.SetActive(false);
			}
		}

		// Drops any tweens of the previous scene without finalizing them.
		animationsInPlay.Clear();
		animationsInPlayForcedCleared = true;

		// Every tween in one set shares a single start time, so they run in lockstep.
		var timestamp = Time.time;
		
		var animationSet = new List<Tuple<UI3DSceneDescriptor.UI3DTweenAnimation, float>>();

		// When this flag is true, entrance tweens are never queued; the code does not check
		// whether another scene was showing.
		if(!dontPlayEnterAnimIfNoOtherSceneIsShowing)
		{
		    for(int i = 0; i < actualScene.CharactersData.Count; i++)
			{
				for(int j = 0; j < actualScene.CharactersData[i].allAnimations.Count; j++)
				{
					if(actualScene.CharactersData[i].allAnimations[j].autoStartAtShow)
					{
						animationSet.Add(new Tuple<UI3DSceneDescriptor.UI3DTweenAnimation, float>(actualScene.CharactersData[i].allAnimations[j], timestamp));
					}
				}
			}
		}

		// When no tween has autoStartAtShow, isAnimatingEntrance stays false and the scene accepts
		// custom animations at once.
		if(animationSet.Count > 0)
		{
			InitActualAnimationSet(animationSet);
			isAnimatingEntrance = true;
		}
	}

	/// <summary>
	/// Returns true when nothing is shown or the teardown finished now. Returns false when the hide
	/// is deferred behind running or exit tweens.
	/// </summary>
	public bool HideScene(bool forceExit = false)
	{
		if(actualScene == null) return true;

		// A forced exit discards running tweens and all queued requests without finalizing them,
		// then closes immediately.
		if(forceExit)
		{
			animationsInPlay.Clear();
			animationsInPlayForcedCleared = true;

			pendingCustomAnimations.Clear();

			isAnimatingEntrance = false;
			isAnimatingExit = false;
			isAnimatingCustomAnimations = false;
			isHidePending = false;
			isHidePendingForced = false;

			PauseRendering();
		}

		if(!forceExit)
		{
			// The deferred hide records forceExit, which is always false in this branch. The later
			// HideScene call will therefore still play exit tweens.
			if(isAnimatingEntrance || isAnimatingCustomAnimations)
			{
				isHidePending = true;
				isHidePendingForced = forceExit;

				return false;
			}

			animationsInPlay.Clear();
			animationsInPlayForcedCleared = true;

			var timestamp = Time.time;
		
			var animationSet = new List<Tuple<UI3DSceneDescriptor.UI3DTweenAnimation, float>>();

			for(int i = 0; i < actualScene.CharactersData.Count; i++)
			{
				for(int j = 0; j < actualScene.CharactersData[i].allAnimations.Count; j++)
				{
					if(actualScene.CharactersData[i].allAnimations[j].autoStartAtHide)
					{
						animationSet.Add(new Tuple<UI3DSceneDescriptor.UI3DTweenAnimation, float>(actualScene.CharactersData[i].allAnimations[j], timestamp));
					}
				}
			}

			// Exit tweens defer the teardown. ActualAnimationSetEnded then calls HideScene(true),
			// so the exit tweens are not started a second time.
			if(animationSet.Count > 0)
			{
				InitActualAnimationSet(animationSet);
				isAnimatingExit = true;

				isHidePending = true;

				return false;
			}
		}
		
		ui3dCameraGO.SetActive(false);
		cameraWasPaused = false;

		foreach(UI3DSceneDescriptor.CharacterUI3DSceneData characterData in actualScene.CharactersData)
		{
			if(characterData.characterObject == null) continue;

			if(characterData.changeScaleAtEnd)
				characterData.characterObject.transform.localScale = characterData.endScale;

			// Characters are hidden only while gameplay has not started. Once the game runs, they
			// stay visible.
			if(characterData.hideAtTheEnd)
				if(!Manager<GameplayManager>.Get().gameStarted)
				characterData.characterObject.SetActive(false);
			
			var lookAtTarget = characterData.characterObject.GetComponent<global::Soccer.Goalkeeper.LookAtTarget>();

			if(lookAtTarget != null){
				lookAtTarget.enabled = true;
			}

			var lookAtShotPos = characterData.characterObject.GetComponent<global::Soccer.Player.LookAtShotPos>();

			if(lookAtShotPos != null){
				lookAtShotPos.enabled = true;
			}
		}

		foreach(UI3DSceneDescriptor.ItemUI3DSceneData itemData in actualScene.ItemsData)
		{
			if(itemData.itemObject == null) continue;
			
			if(itemData.changeScale)
				itemData.itemObject.transform.localScale = itemData.endScale;

			if(itemData.parent != null)
				itemData.itemObject.transform.parent = transform.parent;
			
			if(itemData.hideAtTheEnd)
				itemData.itemObject.SetActive(false);
		}
	
		for(int i = 0; i < actualScene.ObjectsDeactivation.Count; i++)
		{
			if(actualScene.ObjectsDeactivation[i].reActivateAfter)
			{
				actualScene.ObjectsDeactivation[i].gameObject.SetActive(true);
			}
		}

		// A null actualScene is how every method tells that no scene is shown.
		actualScene = null;

		return true;
	}

	/// <summary>
	/// Refused, with false, when no scene is shown, an exit is running, a hide is pending or the
	/// name is null. During entrance tweens, the request is queued and true is returned before any
	/// match is checked. Every character tween whose animationId equals the name starts together.
	/// Returns false when none match.
	/// </summary>
	public bool PlayAnimation(string animationName, bool stopCurrent = false)
	{
		if(actualScene == null || isAnimatingExit || isHidePending || animationName == null) return false;

		if(isAnimatingEntrance)
		{
			pendingCustomAnimations.Add(new Tuple<string, bool>(animationName, false));
			return true;
		}

		// The running tweens are dropped without FinalizeAnimation, so they stop mid-way with no
		// end pose and no OnAnimationEnded.
		if(stopCurrent)
			animationsInPlay.Clear();

		var timestamp = Time.time;
		
		var animationSet = new List<Tuple<UI3DSceneDescriptor.UI3DTweenAnimation, float>>();

		for(int i = 0; i < actualScene.CharactersData.Count; i++)
		{
			for(int j = 0; j < actualScene.CharactersData[i].allAnimations.Count; j++)
			{
				if(animationName.Equals(actualScene.CharactersData[i].allAnimations[j].animationId))
				{
					animationSet.Add(new Tuple<UI3DSceneDescriptor.UI3DTweenAnimation, float>(actualScene.CharactersData[i].allAnimations[j], timestamp));
				}
			}
		}

		if(animationSet.Count > 0)
		{
			InitActualAnimationSet(animationSet);
			isAnimatingCustomAnimations = true;

			return true;
		}

		return false;
	}

	/// <summary>
	/// Same guards and queueing as PlayAnimation. Each matching tween jumps straight to its end
	/// pose and raises OnAnimationEnded, whether or not it was running.
	/// </summary>
	public bool SkipAnimation(string animationName)
	{
		if(actualScene == null || isAnimatingExit || isHidePending || animationName == null) return false;

		if(isAnimatingEntrance)
		{
			pendingCustomAnimations.Add(new Tuple<string, bool>(animationName, true));
			return true;
		}

		var timestamp = Time.time;

		var animationSet = new List<Tuple<UI3DSceneDescriptor.UI3DTweenAnimation, float>>();

		for(int i = 0; i < actualScene.CharactersData.Count; i++)
		{
			for(int j = 0; j < actualScene.CharactersData[i].allAnimations.Count; j++)
			{
				if(animationName.Equals(actualScene.CharactersData[i].allAnimations[j].animationId))
				{
					animationSet.Add(new Tuple<UI3DSceneDescriptor.UI3DTweenAnimation, float>(actualScene.CharactersData[i].allAnimations[j], timestamp));
				}
			}
		}

		if(animationSet.Count > 0)
		{
			bool removedFromPlay = false;

			for(int i = 0; i < animationSet.Count; i++)
			{
				var skipped = animationSet[i].First;
				if(animationsInPlay.RemoveAll(a => a.First == skipped) > 0)
					removedFromPlay = true;
				FinalizeAnimation(skipped);
			}

			// The set ends only if this skip removed the last running tween. Skipping tweens that
			// were never running leaves the state flags alone.
			if(removedFromPlay && animationsInPlay.Count == 0)
				ActualAnimationSetEnded();
		
			return true;
		}

		return false;
	}

	public string GetActualScene()
	{
		// Reads actualScene directly, so a scene must be showing.
		return actualScene.SceneName;
	}

	public string GetPendingScene()
	{
		return pendingShowScene;
	}

	/// <summary>
	/// Links each tween to the character entry that lists it, so tweens can move that character
	/// without a search.
	/// </summary>
	private void SetupBackReferences(UI3DSceneDescriptor scene)
	{
		foreach(var characterData in scene.CharactersData)
		{
			foreach(var animation in characterData.allAnimations)
			{
				animation.characterBackReference = characterData;
			}
		}
	}

	/// <summary>
	/// Either snaps the character to transformFrom or keeps its current pose, and stores that pose
	/// as the tween's start. Tweens are appended to animationsInPlay, not swapped in. The loop runs
	/// backwards, so when two tweens in the set share a character, the first-listed tween's snap is
	/// applied last.
	/// </summary>
	private void InitActualAnimationSet(List<Tuple<UI3DSceneDescriptor.UI3DTweenAnimation, float>> animationSet)
	{
		for(int i = animationSet.Count - 1; i >= 0; i--)
		{
			var thisAnimation = animationSet[i].First;

			if(thisAnimation.transformFrom == null)
			{
				thisAnimation.thisAnimationInitialPosition = thisAnimation.characterBackReference.characterObject.transform.position;
				thisAnimation.thisAnimationInitialRotation = thisAnimation.characterBackReference.characterObject.transform.rotation;
				thisAnimation.thisAnimationInitialScale = thisAnimation.characterBackReference.characterObject.transform.localScale;
			}
			else
			{
				thisAnimation.characterBackReference.characterObject.transform.position = thisAnimation.thisAnimationInitialPosition = GetScreenRatioOffsettedPosition(thisAnimation.transformFrom, thisAnimation.transformFromPositionOffsetFor34);
				thisAnimation.characterBackReference.characterObject.transform.localScale = thisAnimation.thisAnimationInitialScale = thisAnimation.transformFrom.localScale;
				thisAnimation.characterBackReference.characterObject.transform.rotation = thisAnimation.thisAnimationInitialRotation = thisAnimation.transformFrom.rotation;
			}

			if(!string.IsNullOrEmpty(thisAnimation.animatorAnimationAtStart) && thisAnimation.characterBackReference.characterAnimator != null)
			{
				// Switching the object off and on before Play restarts the Animator from a clean
				// state.
				thisAnimation.characterBackReference.characterObject.SetActive(false);
				thisAnimation.characterBackReference.characterObject.SetActive(true);

				thisAnimation.characterBackReference.characterAnimator.Play(thisAnimation.animatorAnimationAtStart);
			}
		}

		animationsInPlay.AddRange(animationSet);
	}

	/// <summary>
	/// An ended exit set finishes the teardown and then shows any pending scene. Otherwise the
	/// entrance or custom flags are cleared. A pending hide then takes priority, and its success
	/// discards the queued custom requests. With no pending hide, each queued request is replayed
	/// in order, and all the replayed plays start at the same Time.time.
	/// </summary>
	private void ActualAnimationSetEnded()
	{
		if(isAnimatingExit)
		{
			isAnimatingExit = false;

			isHidePending = false;
			
			if(HideScene(true))
			{
				pendingCustomAnimations.Clear();

				if(!string.IsNullOrEmpty(pendingShowScene))
				{
					var content = pendingShowScene;
					pendingShowScene = null;
					ShowScene(content);
				}
			}

			return;
		}

		if(isAnimatingEntrance)
		{
			isAnimatingEntrance = false;
		}

		if(isAnimatingCustomAnimations)
		{
			isAnimatingCustomAnimations = false;
		}

		if(isHidePending)
		{
			isHidePending = false;
			
			if(HideScene(isHidePendingForced))
			{
				pendingCustomAnimations.Clear();

				if(!string.IsNullOrEmpty(pendingShowScene))
				{
					var content = pendingShowScene;
					pendingShowScene = null;
					ShowScene(content);
				}
			}

			return;
		}

		if(pendingCustomAnimations.Count > 0)
		{
			for(int i = 0; i < pendingCustomAnimations.Count; i++)
			{
				if(!pendingCustomAnimations[i].Second)
				{
					PlayAnimation(pendingCustomAnimations[i].First);
				}
				else
				{
					SkipAnimation(pendingCustomAnimations[i].First);
				}
			}

			pendingCustomAnimations.Clear();
		}
	}

	private void UpdateAnimation(UI3DSceneDescriptor.UI3DTweenAnimation thisAnimation, float time)
	{
		float elapsedTimeRatio = Mathf.Clamp01(time / thisAnimation.duration);

        // Progress is the eased value from Easing.Ease, with elapsed time clamped to the range
        // from 0 to duration. The tween therefore holds its end pose once time passes duration.
        elapsedTimeRatio = Easing.Ease(thisAnimation.easeType, Mathf.Clamp(time, 0, thisAnimation.duration), 0, 1, thisAnimation.duration);

		var fromScale = thisAnimation.thisAnimationInitialScale;

		var fromPosition = 	thisAnimation.thisAnimationInitialPosition;

		var fromRotation = thisAnimation.thisAnimationInitialRotation;

		// The target is computed again every frame, so a moving target transform or a change of
		// aspect is followed while the tween runs.
		var toScale = thisAnimation.transformTo != null? thisAnimation.transformTo.localScale : Vector3.one;

		var toPosition = thisAnimation.transformTo != null? 
			GetScreenRatioOffsettedPosition(thisAnimation.transformTo, thisAnimation.transformToPositionOffsetFor34) 
			: 
			GetScreenRatioOffsettedPosition(thisAnimation.characterBackReference.desiredPosition, thisAnimation.characterBackReference.positionOffsetFor34);

		var toRotation = thisAnimation.transformTo != null? thisAnimation.transformTo.rotation : thisAnimation.characterBackReference.desiredPosition.rotation;

		thisAnimation.characterBackReference.characterObject.transform.position = Vector3.Lerp(fromPosition , toPosition, elapsedTimeRatio);
		thisAnimation.characterBackReference.characterObject.transform.rotation = Quaternion.Lerp(fromRotation, toRotation, elapsedTimeRatio);

		// Scale moves only when canScale is set. Without transformTo, scale heads toward
		// Vector3.one.
		if(thisAnimation.canScale) 
		{
			thisAnimation.characterBackReference.characterObject.transform.localScale = Vector3.Lerp(fromScale, toScale, elapsedTimeRatio);
		}
	}

	/// <summary>
	/// Snaps position and rotation to the tween's target but leaves scale as the last
	/// UpdateAnimation set it. Then plays the end animator state and raises OnAnimationEnded with
	/// the tween's id.
	/// </summary>
	private void FinalizeAnimation(UI3DSceneDescriptor.UI3DTweenAnimation thisAnimation)
	{
		if(thisAnimation.transformTo == null)
		{
			thisAnimation.characterBackReference.characterObject.transform.position = GetScreenRatioOffsettedPosition(thisAnimation.characterBackReference.desiredPosition, thisAnimation.characterBackReference.positionOffsetFor34);
			thisAnimation.characterBackReference.characterObject.transform.rotation = thisAnimation.characterBackReference.desiredPosition.rotation;
		}
		else
		{
			thisAnimation.characterBackReference.characterObject.transform.position = GetScreenRatioOffsettedPosition(thisAnimation.transformTo, thisAnimation.transformToPositionOffsetFor34);
			thisAnimation.characterBackReference.characterObject.transform.rotation = thisAnimation.transformTo.rotation;
		}

		if(!string.IsNullOrEmpty(thisAnimation.animatorAnimationAtEnd) && thisAnimation.characterBackReference.characterAnimator != null)
		{
			thisAnimation.characterBackReference.characterObject.SetActive(false);
			thisAnimation.characterBackReference.characterObject.SetActive(true);

			thisAnimation.characterBackReference.characterAnimator.Play(thisAnimation.animatorAnimationAtEnd);
		}

		if (OnAnimationEnded != null) {
			OnAnimationEnded(this, new OnAnimationEndedEventArgs(thisAnimation.animationId));
		}
	}



	/// <summary>
	/// Adds offset scaled by how far width/height sits between 9:16 and 3:4. The aspect is floored
	/// at 9/16, and 12/(16*4) is 0.1875, the gap between those two ratios. For example, 1080x1920
	/// (0.5625) adds no offset, a 0.65625 aspect adds half, and 1536x2048 (0.75) adds all of it.
	/// Vector3.Lerp clamps its factor, so wider screens never exceed the full offset.
	/// </summary>
	private  Vector3 GetScreenRatioOffsettedPosition(Transform originalTransform, Vector3 offset)
	{
		var ratio = Mathf.Max(9f / 16f, (float) ui3dCamera.pixelWidth / (float) ui3dCamera.pixelHeight);
					
		return originalTransform.position + Vector3.Lerp(Vector3.zero, offset, (ratio - 9f / 16f) / (12f / (16f * 4f))); 
	}
	
	/// <summary>
	/// Captures the camera defaults before any scene can force other values. When several scenes
	/// share a SceneName, only the first is kept and linked. The closing PauseRendering leaves the
	/// camera off until the first ShowScene.
	/// </summary>
	public void Awake()
	{
		gameplayManager = Manager<GameplayManager>.Get();

		animationsInPlay = new List<Tuple<UI3DSceneDescriptor.UI3DTweenAnimation, float>>();

		pendingCustomAnimations = new List<Tuple<string, bool>>();

		ui3dCamera = ui3dCameraGO.GetComponent<Camera>();

		defaultFieldOfView = ui3dCamera.fieldOfView;

		defaultNearClippingPlane = ui3dCamera.nearClipPlane;
		defaultFarClippingPlane = ui3dCamera.farClipPlane;

		defaultViewportRect = ui3dCamera.rect;

		if(allScenes != null)
		{
			scenesDictionary = new Dictionary<string, UI3DSceneDescriptor>();

			foreach(var scene in allScenes)
			{
				if(!scenesDictionary.ContainsKey(scene.SceneName))
				{
					scenesDictionary.Add(scene.SceneName, scene);
					SetupBackReferences(scene);
				}
			}
		}		

		actualScene = null;

		PauseRendering();
	}

	private void Start () 
	{
	
	}

	// Update is called once per frame
	private void Update () 
	{
		// Runs backwards so that RemoveAt does not shift entries still to be visited.
		if(animationsInPlay != null && animationsInPlay.Count > 0)
		{
			// Cleared before the loop. An OnAnimationEnded handler that calls ShowScene or
			// HideScene sets it again, which stops the end-of-set step below.
			animationsInPlayForcedCleared = false;
			var timestamp = Time.time;

			for(int i = animationsInPlay.Count - 1; i >= 0; i--)
			{
				var thisAnimation = animationsInPlay[i].First;
				var timestampBegin = animationsInPlay[i].Second;

				// A tween finishes one frame after elapsed time first reaches duration. For
				// example, with duration 1 and a TimeManager.deltaTime of 0.1, elapsed 1.05 still
				// draws the clamped end pose, and elapsed 1.1 finalizes it.
				if(thisAnimation.duration <= timestamp - timestampBegin - TimeManager.deltaTime) {
					animationsInPlay.RemoveAt(i);
					FinalizeAnimation(thisAnimation);
				} else if(timestamp >= timestampBegin) {
					UpdateAnimation(thisAnimation, timestamp - timestampBegin);
				}
			}

			if(animationsInPlay.Count == 0 && !animationsInPlayForcedCleared) {
				ActualAnimationSetEnded();
			}
		}

		if(actualScene != null && actualScene.CharactersData.Count > 0 && actualScene.forceCharacterActive)
		{
			bool hasSetActive = false;

			foreach(UI3DSceneDescriptor.CharacterUI3DSceneData characterData in actualScene.CharactersData)
			{
				if(characterData.characterObject.activeInHierarchy)
				{
					hasSetActive = true;
					break;
				}
			}

			if(!hasSetActive)
			{
				// Showing the current scene again resets every pose and restarts its entrance
				// tweens.
				ShowScene(actualScene.SceneName);
			}
		}
	}

	private void OnDestroy()
	{
		
	}
}
