/*
 * Plays particle effects at ball hit points and a rain spray when the player's ball is shot. For
 * each collider type, OnHit moves the matching effect to the contact point and retriggers it by
 * switching its GameObject off and on. Awake reparents most effects to the ball's parent, so an
 * effect left at a hit point does not travel with the ball. OnShot is a coroutine and must be run
 * through StartCoroutine for its delay to apply.
 */
using UnityEngine;
using System.Collections;

namespace Soccer.Ball
{
    [AddComponentMenu("Soccer/Ball/BallEffects")]
    public class BallEffects : MonoBehaviour
    {
        //--------------------------------------------------------------------------
        //Ball effects
        public ParticleSystem collideEffect;
        public ParticleSystem collideEffectThunder;
        public ParticleSystem collideEffectGold;
        public ParticleSystem landingEffect;
        public ParticleSystem netEffect;
        public ParticleSystem ballCollisionEffect;

        BallPhysics physics;


        //------------------------------------------------------------------------------
        //Ball effects events
        private void OnHit(BallPhysics.Hit hit)
        {
            // Component of the hit's relative velocity along the surface normal; the landing
            // effect needs it below -2.
            float axialSpeed = Vector3.Dot(hit.relativeVelocity, hit.normal); 

            GameplayManager.GameType gameType = Manager<GameplayManager>.Get().GetStateData().gameType;

            switch(hit.colliderType)
            {
                case BallPhysics.ColliderType.Ground: 
                    // Also limited to contact points below a height of 0.25.
                    if(axialSpeed < -2.0f && hit.point.y < 0.25f)
                    {
                        landingEffect.transform.position = hit.point;
                        landingEffect.gameObject.SetActive(false);
                        landingEffect.gameObject.SetActive(true);
                    }
                    break;

                case BallPhysics.ColliderType.Net:
                    // Only a hit that BallPhysics marks as the first net contact spawns the net
                    // effect.
                    if(physics.firstNetHit)
                    {
                        netEffect.transform.position = hit.point;
                        netEffect.gameObject.SetActive(false);
                        netEffect.gameObject.SetActive(true);
                    }
                    break;

                case BallPhysics.ColliderType.NoFeedback:
                    break;

                case BallPhysics.ColliderType.Target:
                    // The thunder and gold checks are independent, so a hit carrying both plays
                    // both effects; penalty kicks get neither.
                    if( gameType != GameplayManager.GameType.PenaltyKicks && hit.thunderBonus )
                    {
                        collideEffectThunder.transform.position = hit.point;
                        collideEffectThunder.gameObject.SetActive( false );
                        collideEffectThunder.gameObject.SetActive( true );
                    }

                    if( gameType != GameplayManager.GameType.PenaltyKicks && hit.goldBonus )
                    {
                        collideEffectGold.transform.position = hit.point;
                        collideEffectGold.gameObject.SetActive( false );
                        collideEffectGold.gameObject.SetActive( true );
                    }
                    break;

                default:
                    // The generic collide effect needs a game type other than penalty kicks and
                    // mini-game, together with a mini-game type of Goalkeeper in the state data.
                    if( gameType != GameplayManager.GameType.PenaltyKicks && gameType != GameplayManager.GameType.MiniGame && Manager<GameplayManager>.Get().GetStateData().miniGameType == GameplayManager.MiniGameType.Goalkeeper )
                    {
                        collideEffect.transform.position = hit.point;
                        collideEffect.gameObject.SetActive(false);
                        collideEffect.gameObject.SetActive(true);
                    }
                    break;
            }
        }

        public IEnumerator OnShot( BallPhysics ball, float delay )
        {
            // Requires the effect to be assigned, the player's ball and rain weather; otherwise
            // the coroutine ends without waiting.
            if( ballCollisionEffect != null
            && ball.isPlayerBall
            && WeatherManager.Instance.GetWeatherType() == WeatherManager.WeatherType.Rain )
            {
                // Hidden first so that switching it on below retriggers it after the delay.
                ballCollisionEffect.gameObject.SetActive( false );
                yield return new WaitForSeconds( delay );
                var coneRotation = Manager<GameplayManager>.Get().GetStateData().playerShots.striker.rotation;
                ballCollisionEffect.transform.position = transform.position;
                ballCollisionEffect.transform.rotation = coneRotation;
                // Aligns the spray with the striker's rotation, then tilts it 30 degrees about the
                // left axis in its own local space.
                ballCollisionEffect.transform.Rotate( Vector3.left, 30f );
                ballCollisionEffect.gameObject.SetActive( true );
            }
        }

        void Awake()
        {
            // ballCollisionEffect is not listed here, so it stays under the ball.
            landingEffect.transform.parent = this.transform.parent;
            collideEffect.transform.parent = this.transform.parent;
            collideEffectThunder.transform.parent = this.transform.parent;
            collideEffectGold.transform.parent = this.transform.parent;
            netEffect.transform.parent = this.transform.parent;
            physics = gameObject.GetComponent<BallPhysics>();
        }
    }
}
