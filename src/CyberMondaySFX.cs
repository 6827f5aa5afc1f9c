/*
 * Bursts a set of particle systems with a sound at intervals while the first system in the array
 * is playing. Between bursts, every system's max particles is held at 0. When the wait counts
 * down, the cap rises to 1000, all systems restart and the clip plays through GameAudioManager for
 * effectDuration seconds. Each wait after a burst is a random length between timeFreqMin and
 * timeFreqMax.
 */
using UnityEngine;
using System;

/// <summary>
/// Cyber Monday explosion SFX.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class CyberMondaySFX : MonoBehaviour
{
	public ParticleSystem[] particleSystemArray;
	public AudioClip audioClip;
	public float startDelay = 0.25f;
	public float effectDuration = 2f;
	public float timeFreqMin = 4f;
	public float timeFreqMax = 10f;
	
	private float sfxTime = -1f;
	private bool isPlaying;
	private AudioSource audioSource;
	
	private void SetMaxParticles (int value)
	{
		for (int arrayLength = particleSystemArray.Length, i = 0; i < arrayLength; i++)
		{
			ParticleSystem.MainModule ParticleSystemMain = particleSystemArray[i].main;
			ParticleSystemMain.maxParticles = value;
		}
	}
	
	/// <summary>
	/// Raises the enable event.
	/// </summary>
	private void OnEnable ()
	{
		isPlaying = false;
		sfxTime = startDelay;
		SetMaxParticles (0);
	}
	
	private void Awake()
	{
		isPlaying = false;
		sfxTime = startDelay;
		SetMaxParticles (0);
		
		audioSource = gameObject.AddComponent<AudioSource>();
		audioSource.playOnAwake = false;
		audioSource.clip = audioClip;
		audioSource.loop = false;
		audioSource.volume = 1f;
	}
	
	private void Update()
	{
		if (isPlaying)
		{
			if (particleSystemArray[0].isPlaying)
			{
				sfxTime -= TimeManager.deltaTime;
				if (sfxTime <= 0f)
				{
					isPlaying = false;
					sfxTime = UnityEngine.Random.Range (timeFreqMin, timeFreqMax);
					SetMaxParticles (0);
				}
			}
			else
			{
				// If the first system stops during a burst, the cycle resets to the short
				// startDelay and the sound is cut off.
				isPlaying = false;
				sfxTime = startDelay;
				SetMaxParticles (0);
				audioSource.Stop();
			}
		}
		else
		{
			if (particleSystemArray[0].isPlaying)
			{
				sfxTime -= TimeManager.deltaTime;
				if (sfxTime <= 0f)
				{
					isPlaying = true;
					sfxTime = effectDuration;
					SetMaxParticles (1000);
				
					// Stop then Play restarts each system from its beginning, so the burst shows
					// now that the cap allows particles.
					for (int arrayLength = particleSystemArray.Length, i = 0; i < arrayLength; i++)
					{
						particleSystemArray[i].Stop();
						particleSystemArray[i].Play();
					}

					GameAudioManager.Instance.Play3DSound(audioSource);
				}
			}	
		}
	}
}
