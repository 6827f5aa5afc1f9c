/*
 * Moves a camera with a damped spring that chases a shake target in the object's local space,
 * while the target fades to zero over the shake's duration. Shake and RandomShake only take over
 * when the new target is at least as strong as the current one. UpdateShake advances the spring
 * once per frame, GetNoiseOffset hands the result to the caller to add to its position, and
 * ResetShake clears the state between camera setups.
 */
using UnityEngine;
using Soccer.Player;
using Soccer.Goalkeeper;
using Soccer.Cameras;


public class CameraShake : MonoBehaviour 
{
    private Vector3 noiseOffset;
    private Vector3 noiseVelocity;
    private Vector3 noiseTarget;

    private float noiseStartTime;
    private float noiseDirTimer;
    private float noiseAccumulator;
    private float noiseDuration;
    private float noiseZeta;
    private float noiseOmega;

    public void    Shake(Vector3 worldDirection, float strength, float f, float duration)
    {
        Vector3 localDir = transform.InverseTransformVector(worldDirection);
        Vector3 noiseTarget = localDir.normalized * strength;
        
        // Comparing squared lengths keeps a weaker shake from cutting a stronger one short.
        if (Vector3.Dot(noiseTarget, noiseTarget) >= Vector3.Dot(this.noiseTarget, this.noiseTarget))
        { 
            this.noiseStartTime = TimeManager.time;
            // Zero turns off direction randomising in UpdateShake.
            this.noiseDirTimer = 0f;
            this.noiseDuration = duration;
            this.noiseTarget = noiseTarget;
            CameraUtils.NoiseSpringParams(0.99f, duration, f / duration, out noiseZeta, out noiseOmega);
        }
    }

    public void RandomShake(float strength, float frequency, float duration)
    {
        Vector3 noiseTarget = Random.onUnitSphere;
        noiseTarget.z = 0f;
        noiseTarget.Normalize();
        noiseTarget *= strength;

        if (Vector3.Dot(noiseTarget, noiseTarget) >= Vector3.Dot(this.noiseTarget, this.noiseTarget))
        { 
            noiseStartTime = TimeManager.time;
            // The direction changes every half period: a duration of 1 s at frequency 5 gives a
            // change every 0.1 s.
            noiseDirTimer = duration / (frequency * 2.0f);
            noiseAccumulator = 0f;
            noiseDuration = duration;
            this.noiseTarget = noiseTarget;
            CameraUtils.NoiseSpringParams(0.99f, duration, frequency / duration, out noiseZeta, out noiseOmega);
            // At a delta time of 0.025 s the divisor is 1, and the parameters stay as computed.
            noiseZeta /= TimeManager.deltaTime * 40f;
            noiseOmega /= TimeManager.deltaTime * 40f;
        }
    }

    public void ResetShake()
    {
        noiseOffset = Vector2.zero;
        noiseVelocity = Vector2.zero;
        noiseTarget = Vector2.zero;
        noiseStartTime = 0f;
        noiseDirTimer = 0f;
        noiseDuration = 0f;
        noiseZeta = 0f;
        noiseOmega = 0f;
    }

    public void UpdateShake(float dt)
    {
        CameraUtils.NoiseSpring(ref noiseOffset, ref noiseVelocity, noiseTarget, noiseZeta, noiseOmega, dt);
        // InverseLerp clamps to 0..1, so the target reaches zero once the duration has passed;
        // going through Vector2 drops its z component.
        noiseTarget = Vector2.Lerp(noiseTarget, Vector2.zero, Mathf.InverseLerp(noiseStartTime, noiseStartTime + noiseDuration, TimeManager.time));
        
        // randomize direction
        if (noiseDirTimer > 0f)
        {
            noiseAccumulator += dt;
            if (noiseAccumulator >= noiseDirTimer)
            {
                Quaternion rot = Quaternion.AngleAxis((Random.value * 2f - 1f) * 180f, Random.onUnitSphere);
                noiseTarget = rot * noiseTarget;
                // Subtracting keeps the overshoot, so the period stays even.
                noiseAccumulator -= noiseDirTimer;
            }
        }
    }

    public Vector3 GetNoiseOffset()
    {
        return noiseOffset;
    }
}
