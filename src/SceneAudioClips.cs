/*
 * Hands its clip array to GameAudioManager as the scene clips during Awake, then removes this
 * component.
 */
using UnityEngine;

public class SceneAudioClips : MonoBehaviour
{
	public AudioClip[] SceneClips;

	void Awake()
	{
		if ((SceneClips == null) || (SceneClips.Length <= 0))
		{
			return;
		}

		if (GameAudioManager.Instance == null)
		{
			return;
		}

		GameAudioManager.Instance.ReplaceSceneClips(SceneClips);

		DestroyImmediate(this);
	}
}
