/*
 * Static camera maths: a sphere projection and its inverse for holding the ball's on-screen size,
 * an implicit damped spring for shake, and pose helpers for the striker and replay cameras.
 */
using Soccer;
using UnityEngine;

namespace Soccer.Cameras {
    public static class CameraUtils {
        public static float GetFocalLength(Camera camera) {
            // Focal length in pixels: a view 1080 pixels high at 60 degrees gives 1080 / (2 tan
            // 30°) ≈ 935.
            return camera.pixelHeight*(1.0f/(2.0f*Mathf.Tan(Mathf.Deg2Rad*camera.fieldOfView*0.5f)));
        }

        public static float ProjectSphere(Vector3 p, float r, Camera cam) {
            // p := sphere center
            // r := sphere radius
            Vector3 c = cam.worldToCameraMatrix.MultiplyPoint3x4(p);
            float  r2 = r*r;
            float  z2 = c.z*c.z;
            float  l2 = Vector3.Dot(c, c);
            float  _w = l2 - r2;
            float  w2 = r2 - z2;
            float  f  = GetFocalLength(cam);

            // Area in square pixels of the ellipse a sphere projects to. View space looks down -z,
            // so w2 is negative for a sphere in front, and the leading minus makes the result
            // positive.
            return -Mathf.PI*f*f*r2*Mathf.Sqrt(Mathf.Abs(_w/w2))/w2;
        }

        public static float GetFov(Vector3 p, float r, Camera cam, float wantedArea) {
            // p := sphere center
            // r := sphere radius
            // returns F.O.V. angle in degrees

            Vector3 c  = cam.worldToCameraMatrix.MultiplyPoint3x4(p);
            float   r2 = r*r;
            float   z2 = c.z*c.z;
            float   l2 = Vector3.Dot(c, c);
            float   _w = l2 - r2;
            float   w2 = r2 - z2;
            float   hh = cam.pixelHeight*cam.pixelHeight;
            // The same area with a focal length equal to the pixel height. Area grows with the
            // square of the focal length, so the square root below gives the wanted focal length
            // over the height, which is turned back into an angle as in GetFocalLength.
            float   a  = -Mathf.PI*hh*r2*Mathf.Sqrt(Mathf.Abs(_w/w2))/w2;

            return 2.0f*Mathf.Rad2Deg*Mathf.Atan(1.0f/(2.0f*Mathf.Sqrt(wantedArea/a)));
        }

        private static Vector3[] replayTargetOffsets = {
            new Vector3(1.40f,  1.70f, -4.5f  ),
            new Vector3(0.20f,  0.20f, -4.30f ),
            new Vector3(-2.50f,  2.10f, -4.30f),
            new Vector3(-3.50f,  4.00f, -5.0f ),
            new Vector3(-8.80f,  2.00f, -2.3f )
        };

        private static int   lastReplayCameraConfig = 0;

        // noise
        private static void NoiseSpring(ref float x, ref float v, float xt, float zeta, float omega, float h)
        {
            // One backward-Euler step of x'' = -2·zeta·omega·x' - omega²(x - xt), solved for the
            // new position and velocity by Cramer's rule, so large steps stay stable.
            float f = 1.0f + 2.0f*h*zeta*omega;
            float oo = omega*omega;
            float hoo = h*oo;
            float hhoo = h*hoo;
            float detInv = 1.0f/(f + hhoo);
            float detX = f*x + h*v + hhoo*xt;
            float detV = v + hoo*(xt - x);
            x = detX*detInv;
            v = detV*detInv;
        }
        
        public static void NoiseSpring(ref Vector3 x, ref Vector3 v, Vector3 xt, float zeta, float omega, float h)
        {
            // The local names are shuffled, but each component is written back into its own slot.
            float   xz = x.x,   xy = x.y,   xx = x.z;
            float   vz = v.x,   vy = v.y,   vx = v.z;
            NoiseSpring(ref xz, ref vz, xt.x, zeta, omega, h);
            NoiseSpring(ref xy, ref vy, xt.y, zeta, omega, h);
            NoiseSpring(ref xx, ref vx, xt.z, zeta, omega, h);
            x.Set(xz, xy, xx);
            v.Set(vz, vy, vx);
        }

        public static void NoiseSpringParams(float pd, float td, float f, out float zeta, out float omega)
        {
            omega = 2.0f*Mathf.PI*f;
            // Picks zeta so that the envelope exp(-zeta·omega·td) equals 1 - pd; with pd 0.99,
            // about 1% of the motion is left after td.
            zeta = Mathf.Log(1.0f - Mathf.Clamp01(pd))/(-omega*Mathf.Max(0.001f, td));
        }

        public static void GetBallOffsetAndTarget(float distance, float ballScreenY, float angle, float fov, out Vector3 camOffset, out Vector3 camTarget) {
            float pitch = angle*Mathf.Deg2Rad;
            camOffset = new Vector3(0.0f, Mathf.Sin(pitch)*distance, -Mathf.Cos(pitch)*distance);
            // Aiming above the pivot by this angle puts the pivot below the screen centre, at
            // ballScreenY of the half-height.
            float viewPitch = pitch - Mathf.Atan(ballScreenY*Mathf.Tan(fov*0.5f*Mathf.Deg2Rad));
            camTarget = camOffset + new Vector3(0.0f, -Mathf.Sin(viewPitch), Mathf.Cos(viewPitch))*distance;
        }

        public static void GetRandomReplayConfig(out Vector3 posOffset, out Vector3 localTargetOffset) {
            // Integer Range(0, 2) excludes 2, so side is -1 or 1 with even odds.
            float side = Random.Range(0, 2) == 0 ? -1.0f : 1.0f;
            posOffset = new Vector3(side*Random.Range(1.0f, 2.5f), Random.Range(0.6f, 1.6f), Random.Range(-3.5f, -1.5f));
            localTargetOffset = new Vector3(0.0f, Random.Range(0.3f, 0.8f), Random.Range(6.0f, 12.0f));
        }
    }
}
