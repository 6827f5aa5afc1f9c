/*
 * Plays the animations and effects of one 3D cup model against a timeline value. Awake queues the
 * cup's own clips and effects from the inspector. SetupDefaultAnimations and
 * SetupOtherPlayableEffects then append to or replace them according to an OverrideType, and may
 * instantiate extra prefabs that are destroyed with the cup. SetReferences must run after that: it
 * resolves each effect's child Animation, ParticleSystem or sound, sizes the played and stopped
 * flag arrays, and enables UpdateProgress. Each UpdateProgress call samples the latest started
 * clip, then starts or stops effects whose time window contains, or has passed, the given time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Random=UnityEngine.Random;

public class Cup3D : MonoBehaviour {

	/// <summary>
	/// Compared with ExternalCupEffects.eventCupType to choose which external effects apply to this
	/// cup.
	/// </summary>
	[SerializeField] public SpecialEventCup cupType;

	[Serializable]
	public enum OverrideType {
		Default = 0,
		Ovveride = 1,
		Addictive = 2
	}


	[Serializable]
	public struct DefaultPrefabContainer {
		public Transform prefab;
		/// <summary>
		/// When set, the prefab is parented to the child found by this name, and it is skipped if
		/// no such child exists.
		/// </summary>
		public string parentName;// Can be empty
	}

	[Serializable]
	public struct ExternalCupEffects {
		public SpecialEventCup eventCupType;
		public OverrideType overrideType;
		public PlayableEffect[] effects;
		public DefaultPrefabContainer[] prefabContainers;// Container prefabs that might be reused
	}

	public enum EffectTpye {
		Animation,
		Particle,
		Sound,
		Shake
	}

	[Serializable]
	public struct LogoMaterial {
		public Renderer renderer;
		public int materialIndex;
		public string mainTexName;
		public string normalTexName;
	}

	public LogoMaterial logoMaterial;
	/// <summary>
	/// The cup's own mode for combining with default animations. An Ovveride from
	/// SetupDefaultAnimations resets it to Default.
	/// </summary>
	public OverrideType animOverrideType;
	public PlayableAnimation[] cupSpecificAnimations;
	public OverrideType effectsOverrideType;
	public PlayableEffect[] cupSpecificEffects;

	/// <summary>
	/// A non-zero value is returned directly by GetAnimationsDuration instead of the summed clip
	/// lengths.
	/// </summary>
	public float animDuration;

	private Animation animComp;
	private List<Transform> transformToDestroy;
	private List<PlayableAnimation> animationsToPlay;
	private List<PlayableEffect> effectsToPlay;
	/// <summary>
	/// These flags are indexed in step with animationsToPlay and effectsToPlay, so each clip or
	/// effect starts at most once. The effect arrays are reallocated by SetReferences.
	/// </summary>
	private bool[] playedAnims;
	private bool[] playedEffects;
	private bool[] stoppedEffects;
	/// <summary>
	/// Records that the cup's own entries are in the list, so an Ovveride can clear them. The
	/// shoulAdd flags stop Awake from adding them again after an override, whichever of the two
	/// runs first.
	/// </summary>
	bool cupAnimsAdded = false;
	bool cupEffectsAdded = false;

	private bool referencesSet;
	private bool shoulAddCupAnims = true;
	private bool shoulAddCupEffects = true;

	void Awake() {
		animComp = GetComponent<Animation>();

		// The setup methods may already have created these lists before Awake runs.
		if(animationsToPlay == null){
			animationsToPlay = new List<PlayableAnimation>();
		}

		if(effectsToPlay == null){
			effectsToPlay = new List<PlayableEffect>();
		}

		if(!cupAnimsAdded && shoulAddCupAnims) {
			animationsToPlay.AddRange(cupSpecificAnimations);
			cupAnimsAdded = true;
		}

		if(!cupEffectsAdded && shoulAddCupEffects){
			effectsToPlay.AddRange(cupSpecificEffects);
			cupEffectsAdded = true;
		}
	}

	/// <summary>
	/// Destroys the prefab instances created by SetupOtherPlayableEffects, skipping any that are
	/// already gone.
	/// </summary>
	void OnDestroy() {
		if(transformToDestroy == null)
		{
			return;
		}
		foreach(Transform aux in transformToDestroy)
		{
			if(aux!=null)
				Destroy(aux.gameObject);
		}
	}

	public SpecialEventCup CupType {
		get {
			return cupType;
		}
	}

	public void SetupLogo(Sprite main, Texture2D normal) {
		// Leaves the material unchanged unless there is a sprite, a property name, a renderer, an
		// index within its materials, and a material that has the property.
		if(main == null || string.IsNullOrEmpty(logoMaterial.mainTexName) || logoMaterial.renderer == null || logoMaterial.renderer.materials.Length <= logoMaterial.materialIndex || logoMaterial.renderer.materials[logoMaterial.materialIndex] == null || !logoMaterial.renderer.materials[logoMaterial.materialIndex].HasProperty(logoMaterial.mainTexName)) {
			return;
		}

		// Uses the sprite's whole texture rather than its rect.
		logoMaterial.renderer.materials[logoMaterial.materialIndex].SetTexture(logoMaterial.mainTexName, main.texture);

		if(normal != null && logoMaterial.renderer.materials[logoMaterial.materialIndex].HasProperty(logoMaterial.normalTexName)) {
			logoMaterial.renderer.materials[logoMaterial.materialIndex].SetTexture(logoMaterial.normalTexName, normal);
		}
	}

	[Serializable]
	public struct PlayableAnimation {
		public AnimationClip animation;
		public float startAt;
		public float duration;

		public float GetDuration() {
			// A duration of 0 means the clip's full length; a clip of 1.5 seconds with duration 0
			// gives 1.5.
			return duration == 0f ? animation.length : duration;
		}
	}

	[Serializable]
	public class PlayableEffect {
		public EffectTpye effectType;

		[NonSerialized] public Animation anim;
		[NonSerialized] public ParticleSystem particle;
		/// <summary>
		/// Set by SetReferences when the effect's child, component or clip cannot be found. Such
		/// effects are skipped afterwards.
		/// </summary>
		[NonSerialized] public bool doesNotExsist;

		public string childName;
		public string animName;
		public string soundName;
		public bool isInBuild;
		public bool useCupRenderAsShape;
		public AudioClip audioClip;
		public float shakeStrength;
		public float shakeFrequency;

		public float startAt;
		/// <summary>
		/// When starting an effect, any value of 0 or less counts as open-ended, and such effects
		/// are never stopped by time. A shake runs for endAt minus startAt.
		/// </summary>
		public float endAt;// Set to -1 for infinite duration
	}


	public void SetupDefaultAnimations(PlayableAnimation[] defaultAnims, OverrideType overrideType) {
		if(animationsToPlay == null){
			animationsToPlay = new List<PlayableAnimation>();
		}

		if(defaultAnims == null) {
			return;
		}

		// Ovveride clears the cup's own clips only if they are still in the list, then appends the
		// defaults and keeps Awake from re-adding them.
		if(overrideType == OverrideType.Ovveride) {
			if(cupAnimsAdded)
			{
				animationsToPlay.Clear();
				cupAnimsAdded = false;
			}

			animOverrideType = OverrideType.Default;
			shoulAddCupAnims = false;
			animationsToPlay.AddRange(defaultAnims);
		} else if(overrideType == OverrideType.Addictive || (overrideType == OverrideType.Default && animOverrideType == OverrideType.Addictive || animOverrideType == OverrideType.Default)) {
			animationsToPlay.AddRange(defaultAnims);
		}

		// Sized from the list count at this moment, and only when not yet allocated.
		if(playedAnims == null) {
			playedAnims = new bool[animationsToPlay.Count];
		}
	}

	public void SetupOtherPlayableEffects(List<ExternalCupEffects> defaultEffects) {
		// Cleared so UpdateProgress does nothing until SetReferences resolves the new effect list.
		referencesSet = false;

		foreach(ExternalCupEffects extEffect in defaultEffects) {
			// Entries for this cup type or for None are applied in list order. A second Ovveride
			// entry appends instead of clearing, because the cup's own effects are already gone.
			if(extEffect.eventCupType == cupType || extEffect.eventCupType == SpecialEventCup.None) {
				bool added = false;
				if(effectsToPlay == null) {
					effectsToPlay = new List<PlayableEffect>();
				}

				if(extEffect.overrideType == OverrideType.Ovveride) {
					if(cupEffectsAdded)
					{
						effectsToPlay.Clear();
						cupEffectsAdded = false;
					}
					effectsOverrideType = OverrideType.Default;
					shoulAddCupEffects = false;
					effectsToPlay.AddRange(extEffect.effects);
					added = true;
				} else if(extEffect.overrideType == OverrideType.Addictive || (extEffect.overrideType == OverrideType.Default && effectsOverrideType == OverrideType.Addictive || effectsOverrideType == OverrideType.Default)) {
					effectsToPlay.AddRange(extEffect.effects);
					added = true;
				}

				if(added) {
					// Prefabs are instantiated only for entries whose effects were actually added;
					// null prefabs and missing parents are skipped.
					for(int i = 0; i < extEffect.prefabContainers.Length; ++i) {
						if(extEffect.prefabContainers[i].prefab == null) {
							continue;
						}
						Transform aux = transform;

						if(!string.IsNullOrEmpty(extEffect.prefabContainers[i].parentName)) {
							aux = transform.Find(extEffect.prefabContainers[i].parentName);
							if(aux == null) {
								continue;
							}
						}

						Transform instObject = (Transform)Transform.Instantiate(extEffect.prefabContainers[i].prefab, aux);
						// Dropping Unity's clone suffix lets transform.Find in
						// SetReferenceInternal match the instance by its prefab name.
						instObject.name = extEffect.prefabContainers[i].prefab.name;

						instObject.transform.localPosition = Vector3.zero;

						AddDestroyable(instObject);
					}
				}
			}
		}
	}

	public float GetAnimationsDuration() {
		// Clips of 1.0 seconds and of duration 0 with length 2.0 sum to 3.0 when animDuration is
		// 0.
		if(animDuration != 0.0) {
			return animDuration;
		}

		float totalTime = 0;
		for(int i = 0; i < animationsToPlay.Count; ++i) {
			totalTime += animationsToPlay[i].GetDuration();
		}

		return totalTime;
	}

	public void SetReferences() {
		SetReferenceInternal(effectsToPlay);
	}

	public void StopAllEffects() {
		StopEffects(effectsToPlay);
	}

	public void UpdateProgress(float progressTime) {
		// Needs an Animation component on this object and a successful SetReferences.
		if(animComp != null && referencesSet) {
			UpdateAnimations(progressTime, animationsToPlay);
			UpdateEffects(progressTime, effectsToPlay);
		}
	}

	/// <summary>
	/// Picks the clip with the latest startAt that is not after progressTime, with ties going to
	/// the later index. For starts 0, 1 and 2 at time 1.5, the clip at index 1 is chosen. A
	/// negative startAt is never picked, because the search starts at 0.
	/// </summary>
	private void UpdateAnimations(float progressTime, List<PlayableAnimation> animations) {
		PlayableAnimation? animToSample = null;
		int aniIndex = -1;
		float closestAnimStart = 0;

		for(int i = 0; i < animations.Count; ++i) {
			if(animations[i].startAt >= closestAnimStart) {
				if(animations[i].startAt <= progressTime) {
					closestAnimStart = animations[i].startAt;
					animToSample = animations[i];
					aniIndex = i;
				}
			}
		}

		if(animToSample != null) {
		 	string name = animToSample.Value.animation.name;
		   if(animComp[name] != null) {

				// Starts the chosen clip once, sampling it immediately so the pose applies in the
				// same frame.
				if(!animComp.IsPlaying(name) && !playedAnims[aniIndex]) {
					animComp.Play(name);
					animComp.Sample();
					playedAnims[aniIndex] = true;
				}
		   } else {
			   // Registers a clip the Animation component does not yet hold, then plays it.
			   animComp.AddClip(animToSample.Value.animation, name);
			   animComp.Play(name);
			   animComp.Sample();
			   playedAnims[aniIndex] = true;
		   }
		}
	}

	private void UpdateEffects(float progressTime, List<PlayableEffect> effects) {
		if(effects != null && effects.Count > 0) {
			for(int i = 0; i < effects.Count; ++i) {
				if(effects[i].doesNotExsist) {
					Debug.LogError(true);
					continue;
				}

				// Inside its window, each effect is started once, as tracked by playedEffects.
				if(effects[i].startAt <= progressTime &&
				   (effects[i].endAt > progressTime || effects[i].endAt <= 0f)) {
					if(effects[i].effectType == EffectTpye.Particle
					   && !effects[i].particle.isPlaying
					   && !playedEffects[i]) {
						effects[i].particle.Play();
						playedEffects[i] = true;

					} else if(effects[i].effectType == EffectTpye.Animation
					          && !effects[i].anim.isPlaying
					          && !playedEffects[i]) {
						effects[i].anim.Play(effects[i].animName);
						playedEffects[i] = true;

					} else if(effects[i].effectType == EffectTpye.Shake && !playedEffects[i]) {
						Manager<Soccer.GameplayManager>.Get().GetStateData().cameraManager.shake.RandomShake(effects[i].shakeStrength, effects[i].shakeFrequency, effects[i].endAt - effects[i].startAt);
						playedEffects[i] = true;

					} else if(effects[i].effectType == EffectTpye.Sound && !playedEffects[i]) {
						if(effects[i].isInBuild) {
							GameAudioManager.Instance.PlaySound(effects[i].soundName);
						} else {
							GameAudioManager.Instance.AddSound(effects[i].audioClip);
							GameAudioManager.Instance.PlaySound(effects[i].audioClip.name);
						}
						playedEffects[i] = true;
					}
				} else if(effects[i].endAt >= 0 && effects[i].endAt < progressTime) {
					if(effects[i].effectType == EffectTpye.Particle
					   && effects[i].particle.isPlaying) {
						effects[i].particle.Stop();
					} else if(effects[i].effectType == EffectTpye.Animation
					          && effects[i].anim.isPlaying) {
						effects[i].anim.Stop();
					} else if(effects[i].effectType == EffectTpye.Sound && !stoppedEffects[i]) {
						GameAudioManager.Instance.StopSound(effects[i].isInBuild ? effects[i].soundName : effects[i].audioClip.name);
						stoppedEffects[i] = true;
					} else if(effects[i].effectType == EffectTpye.Shake && !stoppedEffects[i]) {
						Manager<Soccer.GameplayManager>.Get().GetStateData().cameraManager.shake.ResetShake();
						stoppedEffects[i] = true;
					}
				}
			}
		}
	}

	private void SetReferenceInternal(IList<PlayableEffect> effects) {
		// With a null or empty list, referencesSet keeps its previous value, and UpdateProgress
		// needs it true.
		if(effects != null && effects.Count > 0) {
			referencesSet = true;
			// Fresh arrays reset the played and stopped state for a new run.
			playedEffects = new bool[effects.Count];
			stoppedEffects = new bool[effects.Count];
			if(playedAnims == null && animationsToPlay != null){
				playedAnims = new bool[animationsToPlay.Count];
			}

			for(int i = 0; i < effects.Count; ++i) {
				if(effects[i].doesNotExsist) {
					continue;
				}
				// Targets resolved on an earlier call are kept; only unresolved ones are looked up
				// again.
				if(effects[i].effectType == EffectTpye.Animation
				   && effects[i].anim == null) {
					Transform child = transform.Find(effects[i].childName);
					if(child == null) {
						effects[i].doesNotExsist = true;
					} else {
						Animation a = child.GetComponent<Animation>();
						if(a == null) {
							effects[i].doesNotExsist = true;
						} else {
							effects[i].anim = a;
						}
					}
				} else if(effects[i].effectType == EffectTpye.Particle
				          && effects[i].particle == null) {
					Transform child = transform.Find(effects[i].childName);
					if(child == null) {
						effects[i].doesNotExsist = true;
						Debug.LogError(effects[i].childName + " Does not exists");
					} else {
						ParticleSystem particle = child.GetComponent<ParticleSystem>();
						if(particle == null) {
							Debug.LogError(effects[i].childName + " Does not have a ParticleSystem");
							effects[i].doesNotExsist = true;
						} else {
							effects[i].particle = particle;
							// Makes the particles emit from the cup's own MeshRenderer when one
							// exists on this object.
							if(effects[i].useCupRenderAsShape) {
								ParticleSystem.ShapeModule shape = effects[i].particle.shape;
								MeshRenderer mr = GetComponent<MeshRenderer>();

								if(mr != null) {
									shape.enabled = true;
									shape.shapeType = ParticleSystemShapeType.MeshRenderer;
									shape.meshRenderer = mr;
								}
							}
						}
					}
				} else if(effects[i].effectType == EffectTpye.Sound) {
					// A sound is marked missing when its named build clip is not known to the
					// audio manager, or when no clip is assigned.
					if(effects[i].isInBuild && GameAudioManager.Instance.GetAudioClip(effects[i].soundName) == null
					   || !effects[i].isInBuild && effects[i].audioClip == null) {
						effects[i].doesNotExsist = true;
					}
				}
			}
		}

	}

	private void StopEffects(IList<PlayableEffect> effects) {
		if(effects != null && effects.Count > 0) {
			for(int i = 0; i < effects.Count; ++i) {
				if(effects[i].doesNotExsist) {
					continue;
				}
				// Particles are stopped and cleared. Only sounds from the build are stopped here,
				// and shakes are left as they are.
				if(effects[i].effectType == EffectTpye.Particle
				   && effects[i].particle.isPlaying) {
					effects[i].particle.Stop();
					effects[i].particle.Clear();
				} else if(effects[i].effectType == EffectTpye.Animation
				          && effects[i].anim.isPlaying) {
					effects[i].anim.Stop();
				} else if(effects[i].effectType == EffectTpye.Sound) {
					if(effects[i].isInBuild) {
						GameAudioManager.Instance.StopSound(effects[i].soundName);
					}
				}
			}
		}

	}

	private void AddDestroyable(Transform obj)
	{
		if(transformToDestroy == null)
		{
			transformToDestroy = new List<Transform>();
		}

		transformToDestroy.Add(obj);
	}
}
