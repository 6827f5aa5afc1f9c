/*
 * Plays a material frame property back and forth between 0 and frameCount minus 1, stepping one
 * frame every time seconds, starting on the third Update.
 */
using UnityEngine;

public class UVTileSequencer : MonoBehaviour
{
	public float					frameCount;
	public float					time;

	private float					frame;

	private Material 				mat;

	private int						frameCounter;
	private bool					forward = true;
	
	private float					nextTime = 1f;
		
	void Start()
	{
		nextTime = -1f;
		frameCounter = 3;
		// The shared material is changed, so every renderer using it shows the same frame.
		mat = GetComponent<MeshRenderer>().sharedMaterial;

	}
	
	void Update()
	{
		
		if(nextTime < 0.0f)
		{
			if(--frameCounter == 0)
				nextTime = Time.time;
		}

		if(nextTime >0f && Time.time >= nextTime)
		{
			
			if(frame < frameCount-1 && forward){
				nextTime = Time.time + time;
				frame += 1.0f;
				mat.SetFloat(ShadersProperties.frameId, frame);
			}else{
				forward = false;
			}
			

			if(frame > 0f && !forward){
				forward = false;
				nextTime = Time.time + time;
				frame -= 1.0f;
				mat.SetFloat(ShadersProperties.frameId, frame);
			}else{
				forward = true;
			}
			
		}

	}

}
