/*
 * Restores, breaks apart and fades breakable targets. ResetContainer puts the pieces of a
 * container back under its parent in their stored pose and material, then activates it.
 * DisableContainer is a coroutine that hands the pieces to physics, pushes them with forces
 * derived from the hit over eight frames, waits about a second of TimeManager time, then calls
 * Free on the parent's BrokenTarget. FadeInTarget eases a renderer's "_Alpha" through a shared
 * property block and clears the override at the end.
 */
using System.Collections;
using DALTETEC.Math;
using UnityEngine;

namespace Soccer.Targets
{
    public class TargetsUtils
    {
        /// <summary>
        /// Shared by every FadeInTarget call, so each call reads the renderer's current block into
        /// it before writing.
        /// </summary>
        private static readonly MaterialPropertyBlock propBlack = new MaterialPropertyBlock();

        public static void ResetContainer(Transform parent, Transform container, Material[] sources, BrokenTargetData data)
        {
            container.parent        = parent;
            container.localPosition = Vector3.zero;
            container.localRotation = Quaternion.identity;

            // Child i takes stored entry i, so the container needs at least as many children as
            // stored positions, in the same order.
            for (int i = 0, len = data.localPositions.Length; i < len; i++)
            {
                Transform child = container.transform.GetChild(i);
                // Kinematic keeps physics from moving the pieces out of the restored pose until
                // DisableContainer releases them.
                child.GetComponent<Rigidbody>().isKinematic = true;
                child.localPosition                         = data.localPositions[i];
                child.localRotation                         = data.localRotations[i];
            }

            foreach (var r in data.renderers)
            {
                r.sharedMaterial = sources[data.matIndex];
            }

            container.gameObject.SetActive(true);
        }

        public static IEnumerator DisableContainer(Transform parent, Transform container, Material[] sources, BrokenTargetData data, TargetHit hitData, bool isPlayer)
        {
            Vector3[] forces  = new Vector3[container.childCount];
            Vector3[] torques = new Vector3[container.childCount];

            int index = 0;
            foreach (Transform child in container)
            {
                Rigidbody body = child.GetComponent<Rigidbody>();
                body.isKinematic = false;

                // Pushes each piece outward from the container centre, scaled by hit speed; a
                // speed of 2 gives a length of 20.
                Vector3 normalDir = (child.position - child.parent.position).normalized * hitData.velocity.magnitude * 10;
                Vector3 direction = hitData.velocity * 35;
                // When the player did not make the hit, the push mostly keeps its vertical part.
                if (!isPlayer)
                {
                    direction.x *= 0.1f;
                    direction.z *= 0.1f;
                    normalDir.x *= 0.5F;
                }

                // The outward z part is dropped and the hit's z part is halved.
                forces[index] = new Vector3(direction.x + normalDir.x, direction.y + normalDir.y, direction.z * 0.5f);

                float hitAngleX = Vector3.Angle(parent.transform.position, parent.transform.position - hitData.velocity / 2);
                float angleY    = (container.position - hitData.point).y * hitData.velocity.magnitude * 2;
                torques[index++] = new Vector3(angleY, -hitAngleX, 0);
            }

            // Each of the eight frames adds an eighth, so the total change is forces times 0.016.
            for (int i = 0; i < 8; i++)
            {
                index = 0;
                foreach (Transform child in container)
                {
                    Rigidbody body = child.GetComponent<Rigidbody>();
                    body.AddForce(forces[index] * 0.125f * 0.016f, ForceMode.VelocityChange);
                    body.AddTorque(torques[index++] * 0.125f * 0.016f, ForceMode.VelocityChange);
                }

                yield return null;
            }

            float fadeOutTime = 1.0f;
            while (fadeOutTime >= 0)
            {
                yield return null;
                fadeOutTime -= TimeManager.deltaTime;
            }

            parent.GetComponent<BrokenTarget>().Free();
        }

        public static IEnumerator FadeInTarget(Renderer renderer)
        {
            float t = 0.15f;
            while (t >= 0.0f)
            {
                renderer.GetPropertyBlock(propBlack);
                propBlack.SetFloat("_Alpha", DALTETECEasing.EaseOutQuad(0.15f - t, 0, 0.9f, 0.15f));
                renderer.SetPropertyBlock(propBlack);

                t -= TimeManager.deltaTime;
                yield return null;
            }

            // Passing null removes the override, so later material values apply again.
            renderer.SetPropertyBlock(null);
        }
    }
}
