/*
 * Shakes the gameplay camera in response to ball hits. OnHit picks the shake from the collider
 * type and the last shot's strength, shaking at once for walls, poles and other colliders. A
 * target hit only stores a start time, and Update turns it into one shake 0.1 s later. Start must
 * have cached the ball physics and the CameraShake before any hit arrives.
 */
using UnityEngine;


namespace Soccer.Ball
{
    [AddComponentMenu( "Soccer/Ball/BallCamShakes" )]
    public class BallCamShakes : MonoBehaviour
    {

        BallPhysics physics = null;
        float shakeStartTime = -1;
        CameraShake shakeCamera = null;


        private void OnHit( BallPhysics.Hit hit )
        {
            GameplayManager.GameType gameType = Manager<GameplayManager>.Get().GetStateData().gameType;
            // Opponent balls cause no shake in penalty kicks and mini-games.
            if( !physics.isPlayerBall && ( gameType == GameplayManager.GameType.PenaltyKicks || gameType == GameplayManager.GameType.MiniGame ) )
                return;

            switch( hit.colliderType )
            {
                case BallPhysics.ColliderType.Ground:
                    break;

                case BallPhysics.ColliderType.Net:
                    break;

                case BallPhysics.ColliderType.Target:
                    shakeStartTime = TimeManager.time + 0.1f;
                    break;

                case BallPhysics.ColliderType.Wall:
                case BallPhysics.ColliderType.Pole:
                case BallPhysics.ColliderType.Other:
                    // Shots of strength 0.85 or more get the larger shake.
                    bool isStrongShot = hit.lastShotData.strength >= 0.85f;
                    if( isStrongShot )
                    {
                        shakeCamera.RandomShake( 0.165f, 4, 0.35f );
                    }
                    else
                    {
                        shakeCamera.RandomShake( 0.14f, 4, 0.3f );
                    }
                    break;

                case BallPhysics.ColliderType.Goalkeeper:
                    break;
            }

            // Checked after the switch, so a collider whose name contains this text shakes in
            // addition to any type-based shake.
            if( hit.collider != null && hit.collider.name.Contains( "NetCollidertop" ) )
            {
                shakeCamera.RandomShake( 0.14f, 4, 0.3f );
            }
        }

        void Start()
        {
            physics = GetComponent<BallPhysics>();
            shakeCamera = Manager<GameplayManager>.Get().GetStateData().cameraManager.shake.GetComponent<CameraShake>();
        }

        void Update()
        {
            // Fires once, and -1 then disarms it; a start time already 1 s or more in the past is
            // skipped and stays stored until the next target hit replaces it.
            if( shakeStartTime > 0 && ( TimeManager.time > shakeStartTime ) && ( TimeManager.time - shakeStartTime ) < 1 )
            {
                shakeCamera.RandomShake( UnityEngine.Random.Range( 0.1f, 0.12f ), 4, 0.25f );
                shakeStartTime = -1;
            }
        }
    }

}
