/*
 * Plays whistle and crowd sounds through GameAudioManager, and runs a timed cycle of random crowd
 * clips on its own looping AudioSource. StartRandomSounds schedules the first clip on the master
 * clock. Update plays each clip when its time comes and fades it in, then fades it out near the
 * end of its run. Each pick schedules the next clip after a gap. A value of -1 in either timer
 * means it is disabled, which is how StopRandomSounds halts the cycle before fading out over one
 * second.
 */
using UnityEngine;
using System.Collections;

public class GameplaySounds : MonoBehaviour {
	
	
	public AudioClip supportersSound;
	public AudioClip startWistle;
	public AudioClip tripleWistle;
		
	public AudioClip[] randomCrowdSounds;
	/// <summary>
	/// Created in Awake, so Update and the fades rely on Awake having run first.
	/// </summary>
	protected AudioSource randomSoundsSource;
	protected int lastRandomSoundIndex = 0;
	protected float randomSourceVolume = 0.66f;
	
	
	/// <summary>
	/// Absolute master-clock time of the next clip; only values above zero count as scheduled.
	/// </summary>
	protected float nextRandomTimer = -1f;
	protected float minRandomTime = 6,
		maxRandomTime = 9.5f;

	
	/// <summary>
	/// Absolute time at which the current clip's run ends; the fade-out begins three seconds before
	/// it.
	/// </summary>
	protected float randomSoundsLoopTime = -1f;
	
	public void PlayWistle()
	{	
		GameAudioManager.Instance.PlaySound("single_whistle", 0.5f);
	}
	
	public void PlayTripleWistle()
	{
		GameAudioManager.Instance.PlaySound("final_whistle", 0.5f);
	}
	
	public void PlayAmbientSound()
	{		
		GameAudioManager.Instance.PlayAmbientSound(supportersSound.name, (GameAudioManager.Instance.SoundsEnabled ? 1f : 0f));
	}
	
	public void StopAmbientSound()
	{
		GameAudioManager.Instance.StopAmbientSounds();
	}
	
	public void StartRandomSounds()
	{
		// The integer overload of Random.Range excludes its upper bound, so the first clip starts
		// 4 to 9 whole seconds from now.
		nextRandomTimer = TimeManager.Instance.MasterSource.TotalTime + UnityEngine.Random.Range(4, 10);
	}
	
	
	public void StopRandomSounds()
	{
		lastRandomSoundIndex = 0;
		randomSoundsLoopTime = -1;
		nextRandomTimer = -1;
		StartCoroutine(FadeOutRandomSource(1));
	}
	
	void Awake()
	{
		randomSoundsSource = gameObject.AddComponent<AudioSource>();
		randomSoundsSource.loop = true;
		randomSoundsSource.volume = 0.65f;
	}
	
	void Update()
	{
		float totalTime = TimeManager.Instance.MasterSource.TotalTime;
		
		if(nextRandomTimer > 0 && totalTime >= nextRandomTimer)
		{
			
			SetNextRandomSound();
			
			if(GameAudioManager.Instance.SoundsEnabled)
			{
				// Starts silent so the clip does not blare before FadeInRandomSource takes over.
				randomSoundsSource.volume = 0;
				GameAudioManager.Instance.Play3DSound(randomSoundsSource);
				
				randomSourceVolume = UnityEngine.Random.Range(0.66f, 0.68f);
		
				StartCoroutine(FadeInRandomSource(3));
			}
		}
		
		if(randomSoundsLoopTime > 0 && totalTime > randomSoundsLoopTime - 3f)
		{
			// Cleared before the fade starts, so the fade-out is started only once per clip.
			randomSoundsLoopTime = -1f;
			StartCoroutine(FadeOutRandomSource(3));
		}
		
	}

	
	private void SetNextRandomSound()
	{
		if(randomCrowdSounds.Length == 0)return;
		
		// Adds an offset of 1..Length-1 to the last index, so the same clip is never picked twice
		// in a row. For example, with 4 clips and last index 2, offsets 1..3 give 3, 0 or 1.
		int randomIndex = ((UnityEngine.Random.Range(1, randomCrowdSounds.Length) + lastRandomSoundIndex) % randomCrowdSounds.Length);
		lastRandomSoundIndex = randomIndex;
		
		AudioClip newClip = randomCrowdSounds[randomIndex];
		randomSoundsLoopTime = TimeManager.Instance.MasterSource.TotalTime + UnityEngine.Random.Range(14f, 18f);
		
		// Example: at time 100 the clip runs until about 114–118, and the next one starts a
		// further 6–9.5 s after that.
		nextRandomTimer = randomSoundsLoopTime + UnityEngine.Random.Range(minRandomTime, maxRandomTime);
		
		randomSoundsSource.clip = newClip;
	}
	
	
	
	private IEnumerator FadeOutRandomSource(float dur)
	{
		// If nothing is playing, the volume is left untouched and the coroutine ends at once.
		if(randomSoundsSource.isPlaying)
		{
			float startVolume = randomSoundsSource.volume;
			
			float currVolume = startVolume;
			float fadeDuration = dur;
			float t = 0;
			
			while (t < fadeDuration)
			{
	        	yield return null;
				
				// Advances by the master source's delta, so fades follow game time and not real
				// time.
				t += TimeManager.Instance.MasterSource.DeltaTime;
				currVolume = Mathf.Lerp(startVolume, 0, t / fadeDuration);
				
				randomSoundsSource.volume = currVolume;
			}
		
            randomSoundsSource.Stop();
			
			// Restores the pre-fade volume after stopping.
			randomSoundsSource.volume = startVolume;
		}
    }
	
	private IEnumerator FadeInRandomSource(float dur)
	{
		
		
		// When sounds are disabled, both ends are 0, so the source stays silent.
		float startVolume = (!GameAudioManager.Instance.SoundsEnabled ? 0f : 0.1f);
		float endVolume = (!GameAudioManager.Instance.SoundsEnabled ? 0f : randomSourceVolume);
		float currVolume = startVolume;
		
		float fadeDuration = dur;
		float t = 0;
		
		while (t < fadeDuration)
		{
        	yield return null;
			
			t += TimeManager.Instance.MasterSource.DeltaTime;
			currVolume = Mathf.Lerp(startVolume, endVolume, t / fadeDuration);
			
			randomSoundsSource.volume = currVolume;
		}
	}
}
