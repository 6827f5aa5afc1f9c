/*
 * Holds the ends of a shoot-position chain and its shared distance, which child ShootPositions
 * read.
 */
using Soccer.Player;
using UnityEngine;

namespace Soccer.Stage
{
    [AddComponentMenu("Soccer/Stage/ShootPositionsGroup")]
    public class ShootPositionsGroup : MonoBehaviour
    {
        public PlayerShots.Distance distance;
        public GameplayManager.GameType gameType;
        public ShootPosition head;
        public ShootPosition tail;
    }
}
