/*
 * Describes one tier's configuration and adds two runtime tasks: fetching its logo and snapshot
 * images from an asset bundle, and computing its displayed population. The download is polled:
 * BeginDownloadImages starts one preload, UpdateImagesDownload is called until it is done, then
 * FinishDownloadImages makes sprites, hands them to UIData under imagesBundleName and clears the
 * operation. The displayed population comes from the real one through threshold tables and is
 * cached for 30 seconds of TimeManager time.
 */
using System;
using GamePB;
using soccer;
using Soccer;
using UnityEngine;
using System;
using System.IO;
using AssetBundles2;

public class TierData
{
    public int id;
    public int TierId;
    public string stageName;
    public StagePackage package;
    public string displayName;
    public int entryFee;
    public int prize;
    public int taxes;
    public int pointsToWin;
    public GameManager.GameplayTypes gameplayType = GameManager.GameplayTypes.None;
    public GameManager.GameplayRuleTypes gameplayRuleType = GameManager.GameplayRuleTypes.None;
    public GameplayManager.MiniGameType miniGameType;
    public MiniGameData miniGameData;
    public Color titleBackgroundColor = Color.clear;
    public Rect logoRect;
    public int turnTimeout = 0;
    public int rewardXpWin = 0;
    public int rewardXpLoss = 0;
    public int matchDuration = 0;
    public bool isComingSoon = false;
    public int[] populationThresholds;
    public float[] populationMultipliers;
    public int[] populationRandomPlusPerc;
    public string ambienceSoundName;
    public float ambienceSoundVolume;
    public bool playerLightEnabled = false;
    public int levelLock;
    public int stadiumId;
    public Rate movingTargetsRate;
    public Rate wallsRate;
    public Rate luckyBallRate;
    public WallPattern wallPattern;
    public bool tricks = false;
    public float movingWallSpeed = 0f;
    public float movingWallDisplacement = 0f;
    public string packageName;
    public string backgroundImage;
    public string logoImage;
    public string imagesBundleName;
    
    /// <summary>
    /// Non-null from the start of a preload until its result is consumed or reset; it also keeps
    /// BeginDownloadImages from starting a second preload.
    /// </summary>
    private AssetBundles2.AssetBundleDownloadOperation m_kDownloadOp = null;
    
    /// <summary>
    /// A negative time means nothing is cached yet, so the first call always computes.
    /// </summary>
    private float lastPopulationTime = -1.0f;
    private int lastPopulationValue = -1;

    public TierData Clone()
    {
        // MemberwiseClone is shallow: the array fields and any pending download operation are
        // shared with the original.
        return this.MemberwiseClone() as TierData;
    }
    
    public bool IsTierRedyOnDevice()
    {
        // Ready requires the tier's own package, when named, to be loaded, a stadium configuration
        // for stadiumId to exist, and that stadium's package, when named, to be loaded.
        if(!String.IsNullOrEmpty(packageName))
        {
            if(!TiersAndStadiumsDownloadsManager.Get().GetIsPackLoaded(packageName))
            {
                return false;
            }
        }
        
        StadiumPersonalization.StadiumConfiguration config = Manager<StadiumPersonalization>.Get().GetStadiumConfiguration(stadiumId);
        if(config == null)
        {
            return false;
        }
        
        if(!String.IsNullOrEmpty(config.packageName))
        {
            if(!TiersAndStadiumsDownloadsManager.Get().GetIsPackLoaded(config.packageName))
            {
                return false;
            }
        }
        
        return true;
    }
    
    public void ResetDownloadImages()
    {
        // Dropping the operation lets the next BeginDownloadImages start a fresh preload.
        m_kDownloadOp = null;
    }
    
    public void BeginDownloadImages()
    {
        if (m_kDownloadOp == null)
        {
            m_kDownloadOp = AssetBundleManager2.PreLoadAssetBundle(DownloadsManager.kManifestName, imagesBundleName);
        }
    }
    
    public void FinishDownloadImages(AssetBundle loadedAssetBundle)
    {
        if (loadedAssetBundle == null)
        {
            return;
        }
        
        loadedAssetBundle.LoadAllAssets();

        Texture2D logoTexture = (Texture2D)loadedAssetBundle.LoadAsset<Texture2D>("logo");
        Texture2D snapTexture = (Texture2D)loadedAssetBundle.LoadAsset<Texture2D>("snap");
        
        // Both sprites cover the whole texture with a centred pivot; the bundle needs textures
        // named "logo" and "snap".
        Sprite logoSprite = Sprite.Create(logoTexture,
                                          new Rect(0.0f, 0.0f, logoTexture.width, logoTexture.height),
                                          new Vector2(0.5f, 0.5f));
        
        Sprite snapSprite = Sprite.Create(snapTexture,
                                          new Rect(0.0f, 0.0f, snapTexture.width, snapTexture.height),
                                          new Vector2(0.5f, 0.5f));
        
        Manager<UIData>.Get().AddDownloadedTierImages(imagesBundleName, logoSprite, snapSprite);
        m_kDownloadOp = null;
    }
    
    public bool DownloadedImages()
    {
        return (m_kDownloadOp != null && m_kDownloadOp.IsDone());
    }
    
    public bool UpdateImagesDownload()
    {
        if(DownloadedImages())
        {
            FinishDownloadImages(m_kDownloadOp.assetBundle);
            return true;
        }
        
        return false;
    }

    public int GetTierPrizeWithTaxes()
    {
        // taxes is a percentage taken off and truncated: prize 1000 with taxes 15 pays 850, and
        // prize 99 with taxes 10 takes 9.9, rounded down to 9, paying 90.
        int taxesPrize = (int)((prize / 100.0f) * taxes);
        return prize - taxesPrize;
    }
    
    public int GetTierDisplayPopulation()
    {
        // "FORCENUMPARTECIPANTI" Hidden Functionality:
        if(ConfigurationManager.Instance.IsRealPopulationForced())
        {
            // The forced path neither reads nor refreshes the cache.
            return PlayerData.Instance.GetTierInfo(this.id).population;
        }
        // Avoids fluctuations: look to GDOC System Overview for more info
        else if(lastPopulationTime > 0.0f && TimeManager.time - lastPopulationTime < 30f)
        {
           return lastPopulationValue;
        }
        
        // get population
        int tierPopulation = PlayerData.Instance.GetTierInfo(this.id).population;
        
        //applying thresholds
        int displayPopulation = tierPopulation;
        // Picks the first threshold at or above the real population, else the last; with
        // thresholds [100, 1000] and multipliers [1.5, 2], population 50 shows 150, 500 shows 1000
        // and 5000 shows 10000, while no thresholds leaves the raw population.
        int thresholdsLength = this.populationThresholds.Length;
        for(int i = 0; i < thresholdsLength; i++)
        {
            // The multiplier and bonus arrays are read at the chosen index, so each needs at least
            // as many entries as populationThresholds.
            if(this.populationThresholds[i] >= tierPopulation || i == thresholdsLength-1)
            {
                // override default
                if(i == 0) // first threshold
                {
                    // The first band shows the scaled threshold itself, so every population up to
                    // that threshold displays the same base value.
                    displayPopulation = (int)(this.populationThresholds[0] * this.populationMultipliers[0]);
                    if(this.populationRandomPlusPerc[0] > 0.0f)
                    {
                        // The integer Range excludes its maximum, so a bonus of 10 adds 0 to 9
                        // percent of the scaled value.
                        displayPopulation += (int)(UnityEngine.Random.Range(0, this.populationRandomPlusPerc[0]) * displayPopulation * 0.01f);
                    }
                }
                else
                {
                    displayPopulation = (int)(tierPopulation * this.populationMultipliers[i]);
                    if(this.populationRandomPlusPerc[i] > 0.0f)
                    {
                        displayPopulation += (int)(UnityEngine.Random.Range(0, this.populationRandomPlusPerc[i]) * displayPopulation * 0.01f);
                    }
                }
                
                break;
            }
        }
        
        // set last population time and value
        lastPopulationValue = displayPopulation;
        lastPopulationTime = TimeManager.time;
        
        return displayPopulation;
    }
    
}
