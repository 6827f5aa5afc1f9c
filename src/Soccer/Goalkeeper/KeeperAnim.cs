/*
 * Holds one goalkeeper animation as data, made of frames each listing hit boxes told apart by
 * collider hash, and drives its playback. ComputeBestCollider scores every hit box of every frame
 * against a collision point and returns the best hit box, frame and body displacement, while
 * GetBestHitBoxDisplace picks within a single frame. Both rely on ComputeNeededDisplace, which
 * adds a random factor, so repeated calls can return different results. Play then runs a coroutine
 * on the calling behaviour that speeds the animator up so the chosen frame lands at impact time,
 * slides the body by the displacement, and afterwards returns it vertically. Initialize supplies
 * the state hashes used by the cross-fade path.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace Soccer.Goalkeeper{

    [Serializable]
    public class HitBox {
        public float scale;
        public Vector3 offset;
        /*the offset of the hit box caused by a delta transformation in the bone the hit is on*/
        public Vector2 boneOffset;
        // Use this for distinction between colliders on the same bone, such as the two colliders of the hands of the goalkeeper, and compatibility between both sides of the goalkeeper.
        public int colliderHash;
    }
    [Serializable]public class Frame
    {
        /// <summary>
        /// Frame numbers are read as 60 per second, both when scoring timing and when setting
        /// playback speed.
        /// </summary>
        public int index;
        public List<HitBox> hitBoxes;
        public bool isMain;

        public bool HasHitBox(int hash)
        {
            if (hitBoxes == null || hitBoxes.Count <= 0)
                return false;
            for (int i = 0; i < hitBoxes.Count; i++)
            {
                if (hitBoxes[i].colliderHash == hash)
                    return true;
            }
            return false;
        }
        public HitBox GetHitBox(int hash)
        {
            if (hitBoxes == null || hitBoxes.Count <= 0)
                return null;
            for (int i = 0; i < hitBoxes.Count; i++)
            {
                if (hitBoxes[i].colliderHash == hash)
                    return hitBoxes[i];
            }
            return null;
        }

        /// <summary>
        /// Nothing checks for duplicates: a second hit box with the same hash is appended, and
        /// GetHitBox keeps returning the first one.
        /// </summary>
        public void AddHitBox(HitBox hitBox)
        {
            if (hitBoxes == null)
                hitBoxes = new List<HitBox>();
            hitBoxes.Add(hitBox);
        }
        public void DeleteHitBox(int hash)
        {
            if (hitBoxes == null || hitBoxes.Count <= 0)
                return;
            for (int i = 0; i < hitBoxes.Count; i++)
            {
                if (hitBoxes[i].colliderHash == hash)
                    hitBoxes.RemoveAt(i);
            }
        }
    }
    public class KeeperAnim : ScriptableObject
    {
        public string clipName;
        public bool canBeMirrored;
        public int nameHash { get; private set; }
        public int nameHashMirrored { get; private set; }
        public Vector2 maxPositiveMovement;
        public Vector2 minNegativeMovment;

        [SerializeField]
        public List<Frame> frames;

        public float minSpeed;
        public float maxSpeed;
        public float duration { get; private set; }

        public Vector3 extraForce;

        public UseBounceForce useBounceForce;

        public bool displaceToCenter;

        /// <summary>
        /// Builds state hashes from "Base Layer." plus the clip name, so the controller needs
        /// states with those names, including a "_mirrored" variant for mirrored play. The clip
        /// length is looked up only when duration is negative.
        /// </summary>
        public void Initialize(Animator animator)
        {
            nameHash = Animator.StringToHash("Base Layer." + clipName);
            nameHashMirrored = Animator.StringToHash("Base Layer." + clipName + "_mirrored");

            if (duration < 0)
            {
                var clips = animator.runtimeAnimatorController.animationClips;

                int index = Array.FindIndex(clips, (clip) => clip.name == clipName);
                if (index != -1)
                    duration = clips[index].length;
            }
            if (frames == null)
                frames = new List<Frame>();
        }

        /// <summary>
        /// Empty frames are pruned first. With autoCreate, a missing index gets a new frame with no
        /// hit boxes, which the next call removes again unless a hit box is added in between.
        /// </summary>
        public Frame GetFrame(int index, bool autoCreate = true)
        {
            ClearGargabe();
            if (frames == null)
                frames = new List<Frame>();
            for (int i = 0; i < frames.Count; i++)
            {
                if (frames[i].index == index)
                    return frames[i];
            }
            if (autoCreate)
            {
                Frame newFrame = new Frame();
                newFrame.index = index;
                frames.Add(newFrame);
                return newFrame;
            }

            return null;
        }

        public void ClearGargabe()
        {
            // Walking backwards keeps RemoveAt from shifting entries that are still to be visited.
            for (int i = frames.Count - 1; i >= 0; i--)
            {
                if (frames[i].hitBoxes == null || frames[i].hitBoxes.Count <= 0)
                    frames.RemoveAt(i);
            }
        }

        public void ComputeBestCollider(Vector3 collisionPoint, float collisionTime, Animator animator, float precision, out HitBox bestHit, out Vector3 bestDisplace, out int bestFrame, out bool isReverse, out int score, out Vector3 localPos)
        {
            // The collision point is taken into the keeper's local frame and shifted back 0.126
            // along forward, and the sign of its x selects the reverse side.
            Vector3 diff = collisionPoint - animator.transform.position;
            localPos = Quaternion.Inverse(animator.transform.rotation) * diff;
            localPos -= Vector3.forward * 0.126f; // goalkeeperOffset

            isReverse = localPos.x < 0;

            HitBox hit = null;
            Vector3 displaceFinal = Vector3.zero;

            int best = 0;
            int bestFrameIndex = 0;
            
            for (var f = 0; f < frames.Count; f++)
            {
                var frame = frames[f];
                for (int i = 0; i < frame.hitBoxes.Count; i++)
                {
                    HitBox hitBox = frame.hitBoxes[i];
                    // A score is built for each hit box: main frames get 15, timing up to 25, and
                    // vertical and horizontal displacement up to 30 each.
                    int extra = frame.isMain ? 15 : 0;

                    // offVal is the playback speed needed for this frame to reach the collision in
                    // time. Example, with minSpeed 0.5: frame 15 and collisionTime 0.5 give an
                    // offVal of 0.5, an offset of 0.5 and 12 timing points. Frame 30 gives an
                    // offVal of 1.0 and the full 25, falling to 0 as offVal reaches maxSpeed.
                    float offVal = frame.index / 60.0f / collisionTime;
                    float offsetToUse = 0.5f;
                    if (offVal < 1)
                        offsetToUse = Mathf.Lerp( 0.5f, 1, (offVal - minSpeed) / (1 - minSpeed));
                    else 
                        offsetToUse = Mathf.Lerp( 0, 1, (maxSpeed - offVal ) / (maxSpeed - 1));
                    extra += (int)(25 * offsetToUse);

                    // The mirroring flag passed here is localPos.x > 0.
                    Vector3 displace = ComputeNeededDisplace(localPos, hitBox, precision, localPos.x > 0);

                    // IsInBounds and movement direction
                    float directionMulti = Mathf.LerpUnclamped(1, 0, displace.y / (displace.y > 0 ? maxPositiveMovement.y : minNegativeMovment.y));
                    float xMulti = Mathf.LerpUnclamped(1, 0, displace.x / (displace.x > 0 ? maxPositiveMovement.x : minNegativeMovment.x));
                    extra += (int)(30 * directionMulti);
                    extra += (int)(30 * xMulti);

                    // The first hit box is always taken, even with a low score, and later ones
                    // replace it only with a strictly higher score, so ties keep the earlier one.
                    // With no frames, the results are a null hit box, frame 0, zero displacement
                    // and a score of 0.
                    if ( hit == null || extra > best )
                    {
                        displaceFinal = displace;
                        bestFrameIndex = frame.index;
                        best = extra;
                        hit = hitBox;
                    }
                }
            }
            
            score = best;
            bestHit = hit;
            bestFrame = bestFrameIndex;
            // The winning displacement is local and is rotated back into world space.
            bestDisplace = animator.transform.rotation * displaceFinal;
        }

        public void GetBestHitBoxDisplace(Frame frame, Animator animator, Vector3 collisionPoint, out Vector3 bestDisplace)
        {
            // Selects the hit box in one frame that needs the smallest squared displacement,
            // unless one of the two heuristics below prefers another. float.MaxValue marks that
            // nothing has been chosen yet.
            Vector3 pos = animator.transform.InverseTransformPoint(collisionPoint);
            bestDisplace = Vector3.zero;
            float bestCenter = float.MaxValue;
            int BestIndex = 0;
            float lerpValue = 1;
            if (pos.y > 1.708f)
            {
                lerpValue = Mathf.InverseLerp(2.928f, 1.708f, pos.y);
            }
            for (int i = 0; i < frame.hitBoxes.Count; i++)
            {
                Vector3 displacement = ComputeNeededDisplace(pos, frame.hitBoxes[i], lerpValue,pos.x > 0);
                float newDistance = displacement.sqrMagnitude;
                // A heuristic can replace the choice even when its displacement is larger, and
                // bestCenter then takes that larger distance. The heuristics receive the
                // world-space collision point, not the local pos.
                bool notPenetrating = bestCenter != float.MaxValue && isBetterForNotPenetrating(frame.hitBoxes[i], frame.hitBoxes[BestIndex], collisionPoint, displacement, bestDisplace);
                bool highJump = bestCenter != float.MaxValue && isBetterForHighJumps(frame.hitBoxes[i], frame.hitBoxes[BestIndex], collisionPoint, displacement, bestDisplace);
                if (bestCenter == float.MaxValue || frame.hitBoxes.Count == 1 || newDistance < bestCenter || notPenetrating || highJump)
                {
                    bestDisplace = displacement;
                    bestCenter = newDistance;
                    BestIndex = i;
                }
            }
        }
        /// <summary>
        /// Prefers the new hit box when it sits within 0.2 in x of the current best, or nearer the
        /// centre, the collision is below a height of 1.586, and the best would have to drop the
        /// body further than the new one. Example: a best displacement y of -0.3 against -0.1 for
        /// the new one qualifies.
        /// </summary>
        public bool isBetterForNotPenetrating(HitBox newHitBox,HitBox bestHitBox , Vector3 collisionPoint , Vector3 newDisplacement  , Vector3 bestDisplacement )
        {
            var newOffset = newHitBox.offset + (Vector3)newHitBox.boneOffset;
            var bestOffset = bestHitBox.offset + (Vector3)bestHitBox.boneOffset;
            if (Mathf.Abs(newOffset.x - bestOffset.x) < 0.2f || Mathf.Abs(newOffset.x) < Mathf.Abs(bestOffset.x))
            {
                if (collisionPoint.y < 1.586f && bestDisplacement.y < 0 && bestDisplacement.y < newDisplacement.y)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Prefers the new hit box when the current best needs an upward move and the new box sits
        /// higher and within 0.25 in x.
        /// </summary>
        public bool isBetterForHighJumps(HitBox newHitBox, HitBox bestHitBox, Vector3 collisionPoint, Vector3 newDisplacement, Vector3 bestDisplacement)
        {
            var newOffset = newHitBox.offset + (Vector3)newHitBox.boneOffset;
            var bestOffset = bestHitBox.offset + (Vector3)bestHitBox.boneOffset;
            if (bestDisplacement.y > 0 && newOffset.y > bestOffset.y && Mathf.Abs(newOffset.x - bestOffset.x) < 0.25f)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// An axis whose displacement is exactly zero stays out of bounds, so a zero x or y makes
        /// this return false. The collider scale widens each limit by that much.
        /// </summary>
        public bool IsInBounds(Vector3 displace, float colliderScale)
        {
            bool isYInBounds = false;
            bool isXInBounds = false;
            if (displace.y > 0)
                isYInBounds = displace.y - colliderScale < maxPositiveMovement.y;
            if (displace.y < 0)
                isYInBounds = displace.y + colliderScale > minNegativeMovment.y;
            if (displace.x > 0)
                isXInBounds = displace.x - colliderScale < maxPositiveMovement.x;
            if (displace.x < 0)
                isXInBounds = displace.x + colliderScale > minNegativeMovment.x;
            return isXInBounds && isYInBounds;
        }
		
        public Vector3 ComputeNeededDisplace(Vector3 pos, HitBox hitbox, float precision, bool isReverse)
        {
            Vector3 hitboxPos = hitbox.offset + (Vector3)hitbox.boneOffset;
            // The offset is flipped in x unless the reverse side is requested and the clip can be
            // mirrored.
            hitboxPos.x = isReverse && canBeMirrored ? hitboxPos.x : -hitboxPos.x;
            Vector3 displace = pos - hitboxPos;

            // A factor from 0.7 to 1.3 is drawn on every call, so scores and displacements vary
            // between calls.
            float randomOffsetToLerp = UnityEngine.Random.Range( 0.7f , 1.3f );

            // For hit boxes further than 1.464 out in x, the sideways displacement is reduced by
            // scale * 0.8 + 0.126 with weight (|x| - 1.464) / 2.196 times the random factor. At
            // |x| = 2.562 the weight is 0.5 times the factor, and Lerp caps it at 1.
            if ( Mathf.Abs(hitboxPos.x) > 1.464f)
                displace.x = Mathf.Lerp(displace.x, displace.x - (hitbox.scale * 0.8f + 0.126f) * Mathf.Sign(hitboxPos.x), (Mathf.Abs(hitboxPos.x) - 1.464f) / 2.196f * randomOffsetToLerp );
            // Hit boxes above 1.22 have their rise reduced by scale * 0.5 + 0.1008. The weight
            // grows with height and is also scaled by how far |x| lies between 1.83 and 3.66, so
            // boxes within 1.83 of the centre get no vertical reduction.
            if (hitboxPos.y > 1.22f)
                displace.y = Mathf.Lerp(displace.y, displace.y - (hitbox.scale * 0.5f + 0.1008f), (hitboxPos.y - 1.22f) / 1.22f * Mathf.InverseLerp(1.83f, 3.66f, Mathf.Abs(hitboxPos.x)) * randomOffsetToLerp);
           
            return displace;
        }

        public void Play(GoalkeeperBehaviour behaviour, Animator animator, Vector3 displace, int frame, float impactTime, bool isReverse, bool willBlock)
        {
            // The coroutine runs on the given behaviour, since this asset cannot start coroutines
            // itself.
            behaviour.StartCoroutine(PlayInternal(animator, displace, frame, impactTime, willBlock, 0.0f, isReverse));
        }

        private System.Collections.IEnumerator PlayInternal(Animator animator, Vector3 displace, int frame, float impactTime, bool willBlock, float wait = 0.0f, bool isReverse = true)
        {
            yield return new WaitForSeconds(wait);
            impactTime -= wait;

            var timeOfFrame = (float)frame / 60.0f;
            // Example: frame 30 is 0.5 s in, so an impact time of 0.25 gives a speed of 2.
            var neededSpeed = timeOfFrame / impactTime;

            float t = 0;
            animator.applyRootMotion = true;
            animator.speed = neededSpeed;
            // With no wait, the clip is played from its start by state name; otherwise it
            // cross-fades using the hashes that Initialize sets.
            if( wait == 0 )
                animator.Play(isReverse ? (canBeMirrored ? clipName + "_mirrored" : clipName) : clipName, 0, 0);
            else
                animator.CrossFade( isReverse ? (canBeMirrored ? nameHashMirrored : nameHash) : nameHash , 0.05f );
            animator.Update(0);

            Vector3 dispFractor = displace / impactTime;
            Vector3 added = Vector3.zero;

            animator.speed = neededSpeed;
            while (t <= impactTime)
            {
                yield return null;
                t += Time.deltaTime;

                var extra = dispFractor * Time.deltaTime;
                animator.transform.position += extra;
                added += extra;
            }
            // Frame steps overshoot impactTime, so the remainder is corrected here and the total
            // move equals displace exactly.
            animator.transform.position += displace - added;
            added += displace - added;

            float currentTime = animator.GetCurrentAnimatorStateInfo(0).length * animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
            animator.Update(timeOfFrame / neededSpeed - currentTime);

            // On a block, the pose is frozen for 0.03 s counted with TimeManager.deltaTime.
            if(willBlock)
            {
                animator.speed = 0;
                t = 0.03f;
                while( t > 0 )
                {
                    yield return null;
                    t -= TimeManager.deltaTime;
                }
            }

            // Return to Original Position with lerp
            animator.speed = neededSpeed;
            float duration = 0.3f;
            t = duration;
            dispFractor = displace / t;
            while (t >= 0)
            {
                yield return null;

                // Only the vertical part is taken back over about 0.3 s while the speed eases back
                // to 1, so the sideways displacement stays.
                Vector3 minus = new Vector3(0, dispFractor.y * Time.deltaTime, 0);
                animator.transform.position -= minus;
                added -= minus;

                t -= Time.deltaTime;
                animator.speed = Mathf.Lerp(neededSpeed, 1, 1 - t / duration);
            }

            // Whatever vertical offset remains after the loop is removed, leaving the body at its
            // original height.
            animator.transform.position -= new Vector3(0, added.y, 0);
        }
    }
}
