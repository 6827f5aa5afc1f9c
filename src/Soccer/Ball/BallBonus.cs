/*
 * Tracks a ball's gold and thunder bonuses and drives the thunder charge bar, icon, sounds and
 * effects. Bonuses are first staged as pending flags, by ActivateFutureGoldBonus or by
 * SetThunderProgress reaching 100. They become active only when UpdateParams promotes them, and
 * SetGoldBonus and SetThunderBonus then clear the pending flags. Thunder charge keeps a target
 * value, set by SetThunderProgress or AddThunderProgress, and a displayed value that
 * UpdateBonusProgress eases toward the target on each call while also decaying it. Most bar, icon
 * and sound updates apply only to the ball marked as the player's, and Start picks the
 * super-charged indicator for each side.
 */
using UnityEngine;
using UnityEngine.UI;


namespace Soccer.Ball
{
    public class BallBonus : MonoBehaviour
    {
        /// <summary>
        /// SetGoldBonus, ActivateFutureGoldBonus, ResetBonusParticles, the progress setters and
        /// ResetParams return early when this is set; SetThunderBonus and UpdateBonusProgress do
        /// not check it.
        /// </summary>
        public bool disabled;
        public bool goldBonus { get; private set; }
        public bool thunderBonus { get; private set; }
        public GameObject goldEffect;
        public GameObject thunderEffect;
        public Sprite thunderIconOff;
        public Sprite thunderIconOn;
        public bool willHaveGoldBonus;
        private bool willHaveThunderBonus;

        private Slider thunderProgressUi;
        private Slider thunderProgressUiBack;
        private Image thunderProgressFill;
        private GameObject thunderActiveEffectUi;
        private GameObject thunderModeIndicator;


        private ParticleSystem thunderIconParticle;
        private Image thunderIcon;

        private UIIngamePage ingamePage;

        /// <summary>
        /// Displayed charge that eases toward thunderNextProgress; the latter is the target, capped
        /// at 100 and returned by GetThunderProgress.
        /// </summary>
        private float thunderProgress;
        private float thunderNextProgress;
        private float animationTime;
        /// <summary>
        /// waitTime is the 0.15 s pause after a progress change before the displayed value starts
        /// to move.
        /// </summary>
        private float lastThunderChangeTime, waitTime = 0.15f;

        private bool isPlayer;

        void Start()
        {
            // Only the ball registered as the gameplay state's ballBonus counts as the player's
            // and writes to the shared charge bar and icon.
            isPlayer = Manager<GameplayManager>.Get().GetStateData().ballBonus == this;
            ingamePage = UIRoot.Instance.IngamePage;
            thunderProgressUi = ingamePage.thunderProgress;
            thunderProgressUiBack = ingamePage.thunderProgressBack;
            thunderActiveEffectUi = ingamePage.thunderEffect;
            thunderIconParticle = ingamePage.thunderIconParticle;
            thunderIcon = ingamePage.thunderIcon;
            thunderModeIndicator = isPlayer ? ingamePage.SuperChargedPlayer : ingamePage.SuperChargedOpponent;

            if( ingamePage.thunderIconParticle != null )
            {
                AssetsGPUPreloader.PreloadObject( ingamePage.thunderIconParticle.gameObject );
            }
            if( goldEffect != null )
            {
                AssetsGPUPreloader.PreloadObject( goldEffect.gameObject );
            }
            if( thunderEffect != null )
            {
                AssetsGPUPreloader.PreloadObject( thunderEffect.gameObject );
            }

            if( thunderIconParticle != null )
            {
                thunderIconParticle.gameObject.SetActive( false );
            }
        }

        public void Disable()
        {

            if( isPlayer )
            {
                // Hides the whole bar container; Enable shows it again without checking isPlayer.
                ingamePage.thunderProgress.transform.parent.gameObject.SetActive( false );
            }
            goldEffect.SetActive( false );
            thunderEffect.SetActive( false );
            disabled = true;
        }

        public void Enable()
        {
            ingamePage.thunderProgress.transform.parent.gameObject.SetActive( true );
            disabled = false;
        }

        public void UpdateBonusProgress( float decreaseMultiplier )
        {
            // update progress to new value
            if( ( TimeManager.time > lastThunderChangeTime + waitTime ) || willHaveThunderBonus )
            {
                // Eases at 25 times deltaTime while thunder is pending and 5 times otherwise; with
                // deltaTime 0.02 that closes 50% or 10% of the gap per call.
                thunderProgress = Mathf.Lerp( thunderProgress, thunderNextProgress, TimeManager.deltaTime * ( willHaveThunderBonus ? 25 : 5 ) );
            }

            if( thunderProgressUi != null && isPlayer )
            {
                thunderProgressUi.value = thunderProgress;
            }

            if( thunderProgressUiBack != null && isPlayer && !willHaveThunderBonus )
            {
                thunderProgressUiBack.value = thunderNextProgress;
            }
            // diminish combo
            if( thunderNextProgress > 0 && !thunderBonus && !willHaveThunderBonus )
            {
                // Decay starts only once the displayed value is within 1 of the target, so a fresh
                // gain is shown before it begins to shrink.
                if( thunderNextProgress - thunderProgress < 1 )
                {
                    float comboDiminishingMultiplyerFinal = 0;
                    if( GameManager.BotEnabled || Manager<GameplayManager>.Get().GetStateData().gameType == GameplayManager.GameType.MiniGame )
                    {
                        comboDiminishingMultiplyerFinal = 3; // fixed value for bot
                    }
                    else
                    {
                        comboDiminishingMultiplyerFinal = Soccer.comboDiminishingMultiplyer;
                    }

                    // Example: deltaTime 0.02, the bot multiplier 3 and decreaseMultiplier 1 take
                    // 0.06 off the target per call.
                    thunderNextProgress -= TimeManager.deltaTime * comboDiminishingMultiplyerFinal * decreaseMultiplier;
                }
            }

            if( isPlayer && ingamePage != null )
            {
                if( thunderBonus || willHaveThunderBonus )
                {
                    ingamePage.SetThunderModeBarFillColor( Color.Lerp( ingamePage.thunderProgressFill.color, UIIngamePage.activeThunderModeBarColor, TimeManager.deltaTime * UnityEngine.Random.Range( 1, 2 ) ) );
                    // Every 0.5 to 2 s, re-rolled on each call, the fill is set to white and then
                    // eases back toward the active colour through the line above.
                    if( TimeManager.time > animationTime + UnityEngine.Random.Range( 0.5f, 2f ) )
                    {
                        animationTime = TimeManager.time;
                        ingamePage.SetThunderModeBarFillColor( Color.white );
                    }
                }
                else
                {
                    ingamePage.SetThunderModeBarFillColor( UIIngamePage.ghostThunderModeBarColor );
                }


                // The active effect also needs a non-zero target.
                thunderActiveEffectUi.SetActive( ( thunderBonus || willHaveThunderBonus ) && thunderNextProgress != 0 );
            }

            // Runs only while the indicator is not active in the hierarchy, so the icon, sounds
            // and animation start once rather than on every call; the branch below turns it off
            // only after both the pending and active flags are clear.
            if( willHaveThunderBonus && thunderModeIndicator != null && !thunderModeIndicator.activeInHierarchy )
            {
                if( isPlayer )
                {
                    if( thunderIconParticle != null ) thunderIconParticle.Play();
                    thunderIcon.sprite = thunderIconOn;
                    GetComponent<BallSounds>().PlayThunderStart();
                    GetComponent<BallSounds>().PlayThunderLoop();
                }
                thunderModeIndicator.SetActive( true );
                thunderModeIndicator.GetComponent<Animation>().Play();
            }
            else if( !willHaveThunderBonus && !thunderBonus && thunderModeIndicator != null && thunderModeIndicator.activeInHierarchy )
            {
                if( isPlayer )
                {
                    if( thunderIconParticle != null ) thunderIconParticle.Stop();
                    thunderIcon.sprite = thunderIconOff;
                    GetComponent<BallSounds>().StopThunderLoop();
                }

                thunderModeIndicator.SetActive( false );
            }
        }

        /// <summary>
        /// Consumes the pending gold flag; only activation plays the start sound, and only the
        /// player's ball calls ShowGoldBonus.
        /// </summary>
        public void SetGoldBonus( bool active )
        {
            if( disabled ) return;
            goldBonus = active;
            willHaveGoldBonus = false;
            goldEffect.SetActive( active );

            if( isPlayer && active )
            {
                ingamePage.ShowGoldBonus();
            }

            if( active )
            {
                GetComponent<BallSounds>().PlayGoldStart();
            }
        }

        public void ActivateFutureGoldBonus()
        {
            if( disabled ) return;
            willHaveGoldBonus = true;
        }

        /// <summary>
        /// Unlike the gold setter this runs even when disabled; reset also zeroes both the target
        /// and the displayed charge.
        /// </summary>
        public void SetThunderBonus( bool active, bool reset )
        {
            thunderBonus = active;
            thunderEffect.SetActive( active );
            willHaveThunderBonus = false;

            if( reset == true )
            {
                thunderProgress = thunderNextProgress = 0;
            }
        }

        public void ResetBonusParticles()
        {
            if( disabled ) return;
            if( goldBonus )
            {
                goldEffect.SetActive( false );
                // Switching off and back on retriggers the effect object while keeping its current
                // on/off state.
                goldEffect.SetActive( goldBonus );
            }
            if( thunderEffect )
            {
                thunderEffect.SetActive( false );
                thunderEffect.SetActive( thunderBonus );
            }
        }

        /// <summary>
        /// Sets the target charge, capped at 100 but not floored; reaching 100 marks thunder as
        /// pending, and a value at or below 0 clears it.
        /// </summary>
        public void SetThunderProgress( int progress )
        {
            if( disabled ) return;

            thunderNextProgress = progress > 100 ? 100 : progress;
            // Restarts the waitTime pause before the displayed bar moves.
            lastThunderChangeTime = TimeManager.time;

            if( isPlayer && thunderNextProgress >= 100 )
            {
                ingamePage.ShowSuperCharged();
            }

            if( thunderNextProgress >= 100 )
            {
                willHaveThunderBonus = true;
            }
            else if( thunderNextProgress <= 0 )
            {
                willHaveThunderBonus = false;
            }
        }

        public void AddThunderProgress( int progress )
        {
            if( disabled ) return;

            if( isPlayer )
            {
                if( thunderIconParticle != null ) thunderIconParticle.Emit( 1 );
            }
            // While thunder is active the charge restarts from 0 instead of adding; the int cast
            // drops any fraction left by decay, e.g. 42.7 + 10 becomes 52.
            SetThunderProgress( ( int )( thunderBonus ? 0f : thunderNextProgress + progress ) );
        }

        public float GetThunderProgress()
        {
            return thunderNextProgress;
        }

        /// <summary>
        /// Promotes the pending bonuses; SetThunderBonus then clears the pending thunder flag, and
        /// SetGoldBonus, unless disabled, clears the pending gold flag.
        /// </summary>
        public void UpdateParams()
        {
            thunderBonus = willHaveThunderBonus;
            goldBonus = willHaveGoldBonus;

            SetThunderBonus( thunderBonus, false );
            SetGoldBonus( goldBonus );
        }



        public void ResetParams()
        {
            if( disabled ) return;
            SetGoldBonus( false );
            SetThunderBonus( false, true );

            // Forces the icon back to its off sprite even for a ball that is not the player's.
            thunderIcon.sprite = thunderIconOff;

            thunderProgress = 0f;
            thunderNextProgress = 0;
        }
    }

}
