/*
 * A spot a shot is taken from, chained to neighbours through prev and next. PlacePlayer picks an
 * angle and distance offset for a player. The shooter gets none. Others are swung around the goal
 * by an amount set by the group's distance, wall use and game type. The player's bit is also set
 * in an occupancy mask that RemovePlayer and ResetFlags clear. GetPosition applies those offsets,
 * and on the shooter's turn moves the penalty point and grass patch under the result.
 */
using UnityEngine;
using Soccer.Player;

namespace Soccer.Stage
{
    [AddComponentMenu("Soccer/Stage/ShootPosition")]
    public class ShootPosition : MonoBehaviour
    {
        public int index;
        public bool canMovePenaltyPoint;
        public Transform grass;

        public ShootPosition prev;
        public ShootPosition next;

        /// <summary>
        /// Occupancy mask where player id n sets bit n; ids 0 to 31 map to distinct bits.
        /// </summary>
        int flags;

        Transform penaltyPoint;

        public void PlacePlayer(GameplayManager.StateData data, int id, out float offsetAngle, out float offsetDistance)
        {
            // Whose turn it is comes from the manager's current state, not from data.
            bool isShooterTurn = Manager<GameplayManager>.Get().GetStateData().playerShots.playerId == id;

            if (data.gameType == GameplayManager.GameType.MiniGame && data.miniGameType == GameplayManager.MiniGameType.Crossbar)
            {
                Manager<CrossbarChallengeManager>.Get().OnStep();
            }

            // A stored value of 1 means the player stands on the left, which flips the angle sign
            // below.
            bool isPlayerLeft = PlayerPrefs.GetInt(Soccer.shotPos) == 1;

            if (isShooterTurn)
            {
                offsetAngle = 0;
                offsetDistance = 0;
            }
            else
            {
                const float distanceFromBall = -0.2f;
                // The 2.8 default applies to distances other than Mid and Far, which use smaller
                // angles. Example: Far with a wall gives 1.88 - 0.5 = 1.38.
                float offsetAngleTmp = 2.8f;

                ShootPositionsGroup spg = transform.parent.GetComponent<ShootPositionsGroup>();

                switch (spg.distance)
                {
                    case PlayerShots.Distance.Mid:
                        offsetAngleTmp = 2.24f;
                        break;
                    case PlayerShots.Distance.Far:
                        offsetAngleTmp = 1.88f;
                        break;
                }

                if (Manager<GameplayManager>.Get().GetStateData().useWall)
                {
                    offsetAngleTmp -= 0.5f;
                }

                offsetAngle = -offsetAngleTmp;

                // Only Championship and the Zigzag mini-game offset non-shooters: sideways by the
                // angle, and back along this transform's forward by 0.2.
                if (data.gameType == GameplayManager.GameType.Championship ||
                    (data.gameType == GameplayManager.GameType.MiniGame && data.miniGameType == GameplayManager.MiniGameType.Zigzag))
                {
                    offsetAngle = isPlayerLeft ? offsetAngleTmp : -offsetAngleTmp;
                    offsetDistance = distanceFromBall;
                }
                else
                {
                    offsetAngle = 0;
                    offsetDistance = 0;
                }
            }

            // The bit is set for shooter and non-shooter alike.
            int flag = 1 << id;
            flags |= flag;
        }

        public void RemovePlayer(int id)
        {
            int flag = 1 << id;
            flags &= ~flag;
        }

        public Vector3 GetPosition(Vector3 goalCenter, float offsetAngle, int playerId, float offsetDistance)
        {
            // Rotates this position around goalCenter about the vertical by offsetAngle degrees,
            // then shifts it along this transform's forward.
            Vector3 position = transform.position - goalCenter;
            position = Quaternion.AngleAxis(offsetAngle, Vector3.up) * position;
            position = goalCenter + position;

            Vector3 distanceVector = transform.forward * offsetDistance;

            position += distanceVector;

            bool isShooterTurn = Manager<GameplayManager>.Get().GetStateData().playerShots.playerId == playerId;

            if (isShooterTurn)
            {
                if (canMovePenaltyPoint)
                {
                    // Looked up again by tag if the cached marker is gone.
                    if (penaltyPoint == null)
                        penaltyPoint = GameObject.FindGameObjectWithTag("PenaltyPoint").transform;

                    penaltyPoint.position = new Vector3(position.x, penaltyPoint.position.y, position.z);
                }

                if (grass != null)
                {
                    grass.position = new Vector3(position.x, grass.position.y, position.z);
                }
            }

            return position;
        }

        public void ResetFlags()
        {
            flags = 0;
        }

        void Awake()
        {
            flags = 0;

            penaltyPoint = GameObject.FindGameObjectWithTag("PenaltyPoint").transform;

            if (grass != null)
            {
                grass.gameObject.SetActive(false);
            }
        }

    }
}
