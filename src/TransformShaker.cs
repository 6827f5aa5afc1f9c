using UnityEngine;
using System.Collections;

[RequireComponent (typeof(Transform))]
public class TransformShaker : MonoBehaviour
{
	public float							xMagnitude;							// Arbitrary scale for X-axis movement
	public float							yMagnitude; 						// Arbitrary scale for Y-axis movement
	public float							zMagnitude;							// Arbitrary scale for Z-axis movement
	public float 							averageShakeInterval;				// Average time between orientation changes
	
    public bool                             shakeEnabled;

	private	IEnumerator						shakeAnimationCoroutine;

	private Vector3							lastFrameShake;						// The position, in local space, of the camera as it was in the last frame
	private Vector3							thisFrameShake;						// The position, in local space, of the camera for this frame
	private	float							origShakeX, origShakeY, origShakeZ;	// Where the LastFrame belongs to the sake of smoothing along with destShake's
	private	float							destShakeX, destShakeY, destShakeZ;	// The position, in local space, of the camera on the next near axis.
	private	float							startTimeShakeX, startTimeShakeY, startTimeShakeZ;	// Time of the last change
	private	float							durationShakeX, durationShakeY, durationShakeZ;		// Time taken for the last change
    private float                           time;
    //------------------------------------------------------------------

    void Awake ()
	{
		// The enumerator is created once and reused, so disabling and re-enabling resumes the
		// shake rather than restarting it.
		shakeAnimationCoroutine = ShakeAnimationCoroutine();

		lastFrameShake = new Vector3 (0, 0, 0);
		thisFrameShake = new Vector3 (0, 0, 0);

		destShakeX = 0;
		destShakeY = 0;
		destShakeZ = 0;

        time = Time.time;
	}
	
	void OnEnable ()
	{
        StartCoroutine(shakeAnimationCoroutine);
        
	}
	
	void OnDisable ()
	{
        StopCoroutine(shakeAnimationCoroutine);
    }
	
    private IEnumerator ShakeAnimationCoroutine()
    {
        while (true)
        {
            // Steps run every 0.05 seconds rather than every frame.
            yield return new WaitForSeconds(0.05f);

            if (shakeEnabled == true)
            {
                //Timekeeping for our lerp to smooth out the camera noodling around
                time = Time.time;

                // Since we aren't checking ANY time values, we could theoretically hang Unity if this were 0...
                if (averageShakeInterval < 0.05)
                {
                    // Intervals below the 0.05 s step are raised to it, and the clamp is written
                    // back to the public field.
                    averageShakeInterval = 0.05f;
                }

                // Have we already exhausted the time that should take place between the last shake?
                if (time - startTimeShakeX >= durationShakeX)
                {
                    origShakeX = lastFrameShake.x;

                    // Targets are uniform in [-magnitude/2, magnitude/2]; e.g. magnitude 2 gives
                    // -1 to 1.
                    destShakeX = Random.value * xMagnitude - (xMagnitude / 2); ;
                    startTimeShakeX = time;

                    durationShakeX = averageShakeInterval;
                }

                if (time - startTimeShakeY >= durationShakeY)
                {
                    origShakeY = lastFrameShake.y;

                    destShakeY = Random.value * yMagnitude - (yMagnitude / 2); ;
                    startTimeShakeY = time;
                    durationShakeY = averageShakeInterval;
                }

                if (time - startTimeShakeZ >= durationShakeZ)
                {
                    origShakeZ = lastFrameShake.z;
                    destShakeZ = Random.value * zMagnitude - (zMagnitude / 2); ;
                    startTimeShakeZ = time;
                    durationShakeZ = averageShakeInterval;
                }
                thisFrameShake.x = DALTETEC.Math.DALTETECEasing.EaseInOutSine(time - startTimeShakeX, origShakeX, destShakeX - origShakeX, durationShakeX);
                thisFrameShake.y = DALTETEC.Math.DALTETECEasing.EaseInOutSine(time - startTimeShakeY, origShakeY, destShakeY - origShakeY, durationShakeY);
                thisFrameShake.z = DALTETEC.Math.DALTETECEasing.EaseInOutSine(time - startTimeShakeZ, origShakeZ, destShakeZ - origShakeZ, durationShakeZ);

                // Only the change since the last step is applied, so the shake stays an offset on
                // top of any other movement of the transform.
                transform.position += thisFrameShake - lastFrameShake;

                lastFrameShake.x = thisFrameShake.x;
                lastFrameShake.y = thisFrameShake.y;
                lastFrameShake.z = thisFrameShake.z;
            }
        }
    }

}
