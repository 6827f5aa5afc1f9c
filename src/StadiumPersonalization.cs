using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This is responsible for applying texture to the scene based
/// on a downloaded configuration (server provided or otherwise)
/// containing a preset texture, shader configuration and vertex colors.
/// This will change dynamically based on what stadium the player is at.
/// Designed to make the most of GPU Instancing.
/// </summary>

public class StadiumPersonalization : Manager<StadiumPersonalization>, AssetBundleDownloadsManager.IListener
{
    [Serializable]
    public class StadiumConfiguration
    {
        //packaging Info  
        public string configName;
        public int id;
        public string packageName;
        //porgramatically set RGB mask tints
        [SerializeField] public List<RGBMaskTintGroup> tintGroups;
        //particle tint
        public Color particleTint;
        //TEXTURES
        //flag
        public string flagTextureId;
        public Texture smallFlagTexture;
        public Texture bigFlagTexture;
        //banner
        public string bannerTextureId;
        public Texture bannerTexture;
        //field  
        public string fieldTextureId;
        public Texture FieldTexture;

        //OptionalElements, as needed
        public bool enableOptionalElements;

        //Enum of Weather Type
        public WeatherManager.WeatherType weatherCondition;

        [Serializable]
        public class RGBMaskTintGroup
        {
            public string groupTag;
            public Color tint1, tint2, tint3;
        }
    }

    /// <summary>
    /// Stadium personalization item types.
    /// </summary>
    public enum StadiumPersonalizationItemType
    {
        Smoke,
        SmallFlag,
        BigFlag,
        BackFlag,
        Banner,
        Field,
        None,
    }

    /// <summary>
    /// Dynamic personalization below.
    /// </summary>
	private List<StadiumConfiguration> allStadiumConfigurationsList;
    private StadiumConfiguration thisConfiguratuion;
    private List<BlittableTexturesHolder> subscribedBlittableTextureHolders = new List<BlittableTexturesHolder>();
    private List<StadiumPersonalizationItem> subscribedStadiumPersonalizationItems = new List<StadiumPersonalizationItem>();

    public int currentStadiumNumber = 0;

    /// <summary>
    /// All BlittableTexturesHolders must subscribe on Awake
    /// </summary>
    public void Subscribe(BlittableTexturesHolder subscriber)
    {
        if (!subscribedBlittableTextureHolders.Contains(subscriber))  //subscribe each once
        {
            subscribedBlittableTextureHolders.Add(subscriber); //subscribe before regenerate

            // A subscriber that arrives after a stadium has been applied is brought up to date
            // straight away.
            if (thisConfiguratuion != null) //if we have a valid regeneration to go...
            {
                subscriber.BlitAll(thisConfiguratuion.tintGroups);   //...update the new subscriber with this configuration
            }
        }
    }

    /// <summary>
    /// All BlittableTexturesHolders must unsubscribe on destroy
    /// </summary>
    public void Unsubscribe(BlittableTexturesHolder subscriber)
    {
        if (subscribedBlittableTextureHolders.Contains(subscriber))
        {
            subscribedBlittableTextureHolders.Remove(subscriber);
        }
    }

    /// <summary>
    /// StadiumPersonalizationItems are more genral and should only subscribe in their Start() method
    /// </summary>
    public void Subscribe(StadiumPersonalizationItem subscriber)
    {
        if (!subscribedStadiumPersonalizationItems.Contains(subscriber))  //subscribe each once
        {
            subscribedStadiumPersonalizationItems.Add(subscriber); //subscribe before regenerate

            if (thisConfiguratuion != null) //if we have a valid regeneration to go...
            {
                // Passes true for shared material, the same default that
                // UpdateStadiumPerosnalization uses.
                ConfigureStadiumPersonalizationItem(subscriber, thisConfiguratuion, true);  //...configure this new subscriber in this way
            }
        }
    }

    /// <summary>
    /// StadiumPersonalizationItems must unsubscribe on destroy
    /// </summary>
    public void Unsubscribe(StadiumPersonalizationItem subscriber)
    {
        if (subscribedStadiumPersonalizationItems.Contains(subscriber))
        {
            subscribedStadiumPersonalizationItems.Remove(subscriber);
        }
    }

    void Start()
    {
        TiersAndStadiumsDownloadsManager.Get().Subscribe(this);
        // Parse only when OnConfigDataParsed has not already supplied the list.
        if (allStadiumConfigurationsList == null)
        {
            List<StadiumConfiguration> result = ConfigurationManager.Instance.ParseStadiumConfigs();

            if (result != null)
            {
                OnConfigDataParsed(result);
            }
        }
    }

    public void OnConfigDataParsed(List<StadiumConfiguration> stadiumConfigurations)
    {
        allStadiumConfigurationsList = stadiumConfigurations;

        if (allStadiumConfigurationsList != null)
        {
            // Texture loading starts before the package request below, and it is started again
            // when those requests complete.
            LoadTextureData();
        }

        List<string> packages = new List<string>();
        if (allStadiumConfigurationsList != null)
        {
            for (int i = 0; i < allStadiumConfigurationsList.Count; ++i)
            {
                // Empty package names are skipped and duplicates are requested once.
                if (!String.IsNullOrEmpty(allStadiumConfigurationsList[i].packageName) && !packages.Contains(allStadiumConfigurationsList[i].packageName))
                {
                    packages.Add(allStadiumConfigurationsList[i].packageName);
                }
            }
        }

        if (packages.Count > 0)
        {      
            TiersAndStadiumsDownloadsManager.Get().LoadRequest(packages);
            TiersAndStadiumsDownloadsManager.Get().SetRequestsPriority(packages, null, false);
        }
        else
        {
            // With no packages to fetch, the download manager is told that no requests are coming.
            TiersAndStadiumsDownloadsManager.Get().SetNoNewRequests();
        }
    }

    public void UpdateStadiumPerosnalization(int stadiumnumber = 0)
    {
        // Stored before the early return so the end of the texture chain can apply this stadium
        // once configurations exist.
        currentStadiumNumber = stadiumnumber;

        if (allStadiumConfigurationsList == null) //if we haven't yet downloaded or compiled stadium configurations
        {
            return;    //bail out until we stumble back in here once we do... somehow
        }

		thisConfiguratuion = null;

		// Grab the configuration
		for (int i = 0; i < allStadiumConfigurationsList.Count; ++i)
		{
			// There is no break, so if ids repeat the last match wins.
			if (allStadiumConfigurationsList[i].id == stadiumnumber)
			{
				thisConfiguratuion = allStadiumConfigurationsList[i];
			}
		}

		// An unknown id clears the current configuration. Existing subscribers keep their previous
		// look, and new subscribers get no immediate configuration.
		if (thisConfiguratuion == null)
		{
			return;
		}

        for (int i = 0; i < subscribedBlittableTextureHolders.Count; ++i)
        {
            subscribedBlittableTextureHolders[i].BlitAll(thisConfiguratuion.tintGroups);
        }

        for (int i = 0; i < subscribedStadiumPersonalizationItems.Count; ++i)
        {
            ConfigureStadiumPersonalizationItem(subscribedStadiumPersonalizationItems[i], thisConfiguratuion);
        }
    }

    /// Loading Stadium Configuration by Stadium Number
    public StadiumConfiguration GetStadiumConfiguration(int stadiumnumber)
    {
        if (allStadiumConfigurationsList == null)      //not yet downloaded or compiled
        {
            return null;    //bail out until we stumble back in here once we have
        }
        StadiumConfiguration ourConfig = null;
        for (int i = 0; i < allStadiumConfigurationsList.Count; ++i)
        {
            // Same last-match-wins rule as UpdateStadiumPerosnalization. Returns null for an
            // unknown id.
            if (allStadiumConfigurationsList[i].id == stadiumnumber)
            {
                ourConfig = allStadiumConfigurationsList[i];
            }
        }
        return ourConfig;
    }

    public List<StadiumConfiguration> GetAllStadiumConfigurations()
    {
        if (allStadiumConfigurationsList == null)      //not yet downloaded or compiled
        {
            return null;    //bail out until we stumble back in here once we have
        }
        // This returns the manager's own list, so changes made by callers affect every later
        // lookup.
        return allStadiumConfigurationsList;
    }
    
    public List<StadiumConfiguration> GetAllAvailableStadiumConfigurations()
    {
        if (allStadiumConfigurationsList == null)
        {
            return null;
        }
        List<StadiumConfiguration> results = new List<StadiumConfiguration>();

        foreach(StadiumConfiguration sc in allStadiumConfigurationsList)
        {
            // Only configurations whose banner texture has loaded count as available.
            if(sc.bannerTexture != null)
            {
                results.Add(sc);
            }
        }

        return results;
    }

    public StadiumConfiguration GetAnyConfiguration()
    {
        if (allStadiumConfigurationsList == null)  //not yet downloaded or compiled
        {
            return null;    
        }
        if (allStadiumConfigurationsList != null && allStadiumConfigurationsList.Count > 0)
        {
            return allStadiumConfigurationsList[0];
        }
        return null;
    }

    public int GetConfigurationsNumber()
    {
        if (allStadiumConfigurationsList != null)
        {
            // Returns 0 rather than null before any configurations have been parsed.
            return allStadiumConfigurationsList.Count;
        }

        return 0;
    }


    private void ConfigureStadiumPersonalizationItem(StadiumPersonalizationItem item, StadiumConfiguration configuration, bool useSharedMaterialWhenPossible = true)
    {
        //generic optional element setting
        if (item.isOptional && !configuration.enableOptionalElements)
        {
            // Only optional items are toggled. The renderer on the item itself takes precedence,
            // and only one child renderer is changed.
            Renderer renderer = item.GetComponent<Renderer>();
            if (renderer != null)
            {
                renderer.enabled = false;
            }
            else
            {
                renderer = item.GetComponentInChildren<Renderer>();
                if (renderer != null)
                {
                    renderer.enabled = false;
                }
            }
        }
        else if (item.isOptional && configuration.enableOptionalElements)
        {
            Renderer renderer = item.GetComponent<Renderer>();
            if (renderer != null)
            {
                renderer.enabled = true;
            }
            else
            {
                renderer = item.GetComponentInChildren<Renderer>();
                if (renderer != null)
                {
                    renderer.enabled = true;
                }
            }
        }
          
        //item specific
        if (item.stadiumPersonalizationItemType == StadiumPersonalizationItemType.Smoke)
        {
            //material
            Material mat = useSharedMaterialWhenPossible ? item.GetComponent<Renderer>().sharedMaterial : item.GetComponent<Renderer>().material;
            //tint
            mat.SetColor(item.changingTextureName, configuration.particleTint);
        }
        else if (item.stadiumPersonalizationItemType == StadiumPersonalizationItemType.BackFlag
                || item.stadiumPersonalizationItemType == StadiumPersonalizationItemType.SmallFlag
                || item.stadiumPersonalizationItemType == StadiumPersonalizationItemType.BigFlag)
        {
            //material
            Material mat = item.GetComponent<Renderer>().sharedMaterial;
            //texture set
            mat.SetTexture(item.changingTextureName, configuration.bigFlagTexture);

            //vertex colors
            item.ResetVertexColor();
        }
        else if (item.stadiumPersonalizationItemType == StadiumPersonalizationItemType.Banner)
        {
            Material mat = useSharedMaterialWhenPossible ? item.GetComponent<Renderer>().sharedMaterial : item.GetComponent<Renderer>().material;
            //texture set
            mat.SetTexture(item.changingTextureName, configuration.bannerTexture);
        }
        else if (item.stadiumPersonalizationItemType == StadiumPersonalizationItemType.Field)
        {
            Material mat = useSharedMaterialWhenPossible ? item.GetComponent<Renderer>().sharedMaterial : item.GetComponent<Renderer>().material;
            //texture set
            mat.SetTexture(item.changingTextureName, configuration.FieldTexture);
        }

        // Runs for every item type, including None.
        item.OnConfigurationComplete();
    }


    int loadTextureConfigurationCount;
    int loadTextureCount;
    void LoadTextureData()
    {
        loadTextureConfigurationCount = 0;
        // Starts at -1 because the first LoadTextureStep call increments before requesting, which
        // makes the first request slot 0 of configuration 0.
        loadTextureCount = -1;

        // With no configurations there is nothing to chain, and the final
        // UpdateStadiumPerosnalization is not triggered from here.
        if (allStadiumConfigurationsList == null || allStadiumConfigurationsList.Count == 0)
        {
            return;
        }

        //start the process
        LoadTextureStep(false, null);
    }

    /// <summary>
    /// Texture loads run one at a time as a chain: each completion re-enters here and requests the
    /// next. Slots go 0 = flag, 1 = banner, 2 = field for each configuration in list order, so 2
    /// configurations take 6 loads.
    /// </summary>
    void LoadTextureStep(bool success, Texture texture)
    {
        // A failed load or a null texture leaves whatever texture the configuration already had
        // and still moves on to the next slot, so one missing image never stalls the chain.
        if (success && texture != null)
        {
            StadiumConfiguration newProvidedConfiguration = allStadiumConfigurationsList[loadTextureConfigurationCount];

            if (loadTextureCount == 0)
            {
                // A single flag image serves both flag fields.
                newProvidedConfiguration.smallFlagTexture =
                newProvidedConfiguration.bigFlagTexture = texture;
            }
            else if (loadTextureCount == 1)
            {
                newProvidedConfiguration.bannerTexture = texture;
            }
            else
            {
                newProvidedConfiguration.FieldTexture = texture;
            }
        }

        //prepare next texture load
        loadTextureCount++;
        // Past slot 2, go back to slot 0 of the next configuration.
        if (loadTextureCount > 2)
        {
            //we're done with all calls for that tint group, go loop back
            loadTextureCount = 0; loadTextureConfigurationCount++;

            //are we done
            if (loadTextureConfigurationCount >= allStadiumConfigurationsList.Count)
            {
                // Once every configuration has been through all three slots, re-apply the last
                // requested stadium so the fresh textures reach all subscribers.
                UpdateStadiumPerosnalization(currentStadiumNumber);//done forever
                return;
            }
        }

        //future proofing for more configurations and texture data for those configurations
        StadiumConfiguration configuration = allStadiumConfigurationsList[loadTextureConfigurationCount];
        if (loadTextureCount == 0)
        {
            Manager<DynamicImageCacher>.Get().LoadTextureWithID(configuration.flagTextureId, LoadTextureStep);
        }
        else if (loadTextureCount == 1)
        {
            Manager<DynamicImageCacher>.Get().LoadTextureWithID(configuration.bannerTextureId, LoadTextureStep);
        }
        else
        {
            Manager<DynamicImageCacher>.Get().LoadTextureWithID(configuration.fieldTextureId, LoadTextureStep);
        }


    }

    public int GetPriority()
    {
        return 0;
    }

    public void OnRequestReceived()
    {
    }

    public void OnPackageDownloadStarted(string packageName)
    {
    }

    public void OnPackageDownloadEnded(string packageName, string error)
    {
    }

    public void OnPackageLoadFromCacheStarted(string packageName)
    {
    }

    public void OnPackageLoadFromCacheEnded(string packageName)
    {
    }

    public void OnPackageLoadInRAMStarted(string packageName)
    {
    }

    public void OnPackageLoadInRAMEnded(string packageName)
    {
    }

    public void OnCurrentRequestsCompleted(bool newContentDownloaded)
    {
        // Each completed batch of package requests restarts the whole texture chain from the first
        // configuration.
        LoadTextureData();
    }

    public void OnUpdateContentAllowed()
    {
    }
}
