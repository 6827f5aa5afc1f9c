/*
 * Inspector test harness: ticking play or pause triggers one matching call on the
 * UVTileSequencerControllable on the same object, because each flag is cleared as soon as it is
 * handled.
 */
using UnityEngine;

[RequireComponent(typeof(UVTileSequencerControllable))]
public class UVTileSequencerControllableTest : MonoBehaviour
{
	private UVTileSequencerControllable itemToTest;

	public string animationName;
	public UVTileSequencerControllable.FillBehaviour fillBehaviour;
	public bool play;
	public bool pause;

	void Start()
	{
		itemToTest = GetComponent<UVTileSequencerControllable>();
	}

	void Update()
	{
		if(play)
		{
			play = false;
			// An empty animationName calls the parameterless Play; otherwise the named animation
			// plays with the chosen fill behaviour.
			if(!string.IsNullOrEmpty(animationName))
			{
				itemToTest.Play(animationName, fillBehaviour);
			}
			else
			{
				itemToTest.Play();
			}
		}

		if(pause)
		{
			pause = false;
			itemToTest.Pause();
		}
	}
}
