/*
 * Builds seven build-configuration settings as static BuildConfigurationData objects and offers
 * bulk restore and save. SetupConfigs picks DEVELOPMENT or LIVE from the build type and turns
 * ServerConnection's server list plus fixed tables into candidate dictionaries. It then constructs
 * each setting, and construction restores that setting's stored selection from PlayerPrefs. All
 * fields start null, so SetupConfigs must run before RestorePredefinedDataSet or SaveAllPrefs, and
 * ServerConnection.Instance must already hold its server list.
 */
using System.Collections.Generic;
using UnityEngine;

public static class BuildConfigurationHandling
{
    /// <summary>
    /// SetupConfigs sets this to DEVELOPMENT for development builds and LIVE otherwise, overwriting
    /// any earlier value.
    /// </summary>
    public static BuildConfigurationPredefinedSet thisPlatformPredefinedSet = BuildConfigurationPredefinedSet.LIVE;

    public static BuildConfigurationData ServerData = null;
    public static BuildConfigurationData ConfigurationData = null;
    public static BuildConfigurationData AssetBundlePathData = null;
    public static BuildConfigurationData AssetBundlePostfixData = null;
    public static BuildConfigurationData LatestFileNameData = null;
    public static BuildConfigurationData BTLData = null;
    public static BuildConfigurationData TimestampData = null;

    public static void SetupConfigs()
    {
        if (PluginsUtils.IsDevelopmentBuild())
        {
            thisPlatformPredefinedSet = BuildConfigurationPredefinedSet.DEVELOPMENT;
        }
        else
        {
            thisPlatformPredefinedSet = BuildConfigurationPredefinedSet.LIVE;
        }
        
        // 1) server data
        ServerData.ServerCategory[] ServerDataKeys = (ServerData.ServerCategory[]) System.Enum.GetValues(typeof(ServerData.ServerCategory));
        
        // Holds one entry per ServerCategory value, keyed by the enum name and taken from the
        // first list item of that category. Its three defaultForSet fields mark the sets that
        // select it.
        Dictionary<string, PredefinableString> serverDataValues = new Dictionary<string, PredefinableString>();
        // Categories absent from the list are skipped. If none match, the dictionary stays empty
        // and the BuildConfigurationData constructor throws.
        for(int i=0; i < ServerDataKeys.Length; i++)
        {
            for(int j=0; j < ServerConnection.Instance.serverDataList.Count; j++)
            {
                if(ServerConnection.Instance.serverDataList[j].category == ServerDataKeys[i])
                {
                    serverDataValues.Add(ServerDataKeys[i].ToString(), new PredefinableString(
                        ServerConnection.Instance.serverDataList[j].url, 
                        new BuildConfigurationPredefinedSet[] { 
                            ServerConnection.Instance.serverDataList[j].defaultForSet1, 
                            ServerConnection.Instance.serverDataList[j].defaultForSet2, 
                            ServerConnection.Instance.serverDataList[j].defaultForSet3 
                        }));
                    // Stopping at the first match keeps Dictionary.Add from throwing on a second
                    // item of the same category.
                    break;
                }
            }
        }
        
        ServerData = new BuildConfigurationData(
            "bcd_server_data", 
            serverDataValues,
            thisPlatformPredefinedSet);

        // 2) cloud configuration url
        string ConfigurationData_id = "bcd_configuration_data";
        Dictionary<string, PredefinableString> ConfigurationData_values = new Dictionary<string, PredefinableString>();
        // Only LIVE and TEST_BUNDLES select this entry, and the https entry has no sets, so it is
        // reachable only through SetKey. On a development build with empty prefs, no entry matches
        // DEVELOPMENT and Initialize falls back to LIVE.
        ConfigurationData_values.Add("LIVE", new PredefinableString("http://v3-cdn.game.example", new BuildConfigurationPredefinedSet[] { BuildConfigurationPredefinedSet.LIVE, BuildConfigurationPredefinedSet.TEST_BUNDLES }));
        ConfigurationData_values.Add("LIVE https", new PredefinableString("https://v3-cdn.game.example"));

        ConfigurationData = new BuildConfigurationData(
            ConfigurationData_id, 
            ConfigurationData_values, 
            thisPlatformPredefinedSet);

        
        // 3) default asset bundle path
        string AssetBundlePathData_id = "bcd_asset_bundle_path_data";
        Dictionary<string, PredefinableString> AssetBundlePathData_values = new Dictionary<string, PredefinableString>();
        // Tagged for LIVE and TEST_CONFIG rather than TEST_BUNDLES; other sets fall back to LIVE
        // on a first run.
        AssetBundlePathData_values.Add("LIVE", new PredefinableString("http://v3-cdn.game.example", new BuildConfigurationPredefinedSet[] { BuildConfigurationPredefinedSet.LIVE, BuildConfigurationPredefinedSet.TEST_CONFIG }));
        AssetBundlePathData_values.Add("LIVE https", new PredefinableString("https://v3-cdn.game.example"));

        AssetBundlePathData = new BuildConfigurationData(
            AssetBundlePathData_id, 
            AssetBundlePathData_values, 
            thisPlatformPredefinedSet);
        
        
        // 4) asset bundle postfix
        string AssetBundlePostfixData_id = "bcd_asset_bundle_postfix_data";
        Dictionary<string, PredefinableString> AssetBundlePostfixData_values = new Dictionary<string, PredefinableString>();
        // GFX-1 covers every set except TEST_BUNDLES, which falls back to LIVE on a first run and
        // so also lands on GFX-1. GFX-2 and GFX-TEST need SetKey.
        AssetBundlePostfixData_values.Add("GFX-1", new PredefinableString("gfx-1", new BuildConfigurationPredefinedSet[] { BuildConfigurationPredefinedSet.EDITOR, BuildConfigurationPredefinedSet.DEVELOPMENT, BuildConfigurationPredefinedSet.TEST_CONFIG, BuildConfigurationPredefinedSet.LIVE }));
        AssetBundlePostfixData_values.Add("GFX-2", new PredefinableString("gfx-2"));
        AssetBundlePostfixData_values.Add("GFX-TEST", new PredefinableString("gfx-test"));
        
        AssetBundlePostfixData = new BuildConfigurationData(
            AssetBundlePostfixData_id, 
            AssetBundlePostfixData_values,
            thisPlatformPredefinedSet);
        
        
        // 5) latest.txt name
        string LatestFileNameData_id = "bcd_local_file_name_data";
        Dictionary<string, PredefinableString> LatestFileNameData_values = new Dictionary<string, PredefinableString>();
        // TEST_CONFIG is the one set that picks LATEST_LIVE_TEST, and LATEST_LOCAL has no sets.
        LatestFileNameData_values.Add("LATEST", new PredefinableString("latest.txt", new BuildConfigurationPredefinedSet[] { BuildConfigurationPredefinedSet.EDITOR, BuildConfigurationPredefinedSet.DEVELOPMENT, BuildConfigurationPredefinedSet.TEST_BUNDLES, BuildConfigurationPredefinedSet.LIVE }));
        LatestFileNameData_values.Add("LATEST_LOCAL", new PredefinableString("latest_local.txt"));
        LatestFileNameData_values.Add("LATEST_LIVE_TEST", new PredefinableString("latest_live_test.txt", new BuildConfigurationPredefinedSet[] { BuildConfigurationPredefinedSet.TEST_CONFIG }));
        
        LatestFileNameData = new BuildConfigurationData(
            LatestFileNameData_id, 
            LatestFileNameData_values,
            thisPlatformPredefinedSet);
        
        
        // 6) BTL Flag
        string BTLData_id = "bcd_btl_data";
        Dictionary<string, PredefinableString> BTLData_values = new Dictionary<string, PredefinableString>();
        // A single entry tagged for all five sets, so any of those sets selects it.
        BTLData_values.Add("STANDARD", new PredefinableString("STANDARD", new BuildConfigurationPredefinedSet[] { BuildConfigurationPredefinedSet.EDITOR, BuildConfigurationPredefinedSet.DEVELOPMENT, BuildConfigurationPredefinedSet.TEST_CONFIG, BuildConfigurationPredefinedSet.TEST_BUNDLES, BuildConfigurationPredefinedSet.LIVE }));
        
        BTLData = new BuildConfigurationData(
            BTLData_id, 
            BTLData_values,
            thisPlatformPredefinedSet);
        
        
        // 7) Timestamp Flag
        string TimestampData_id = "bcd_timestamp_data";
        Dictionary<string, PredefinableString> TimestampData_values = new Dictionary<string, PredefinableString>();
        // Same single-entry pattern as the BTL flag.
        TimestampData_values.Add("DEVICE", new PredefinableString("DEVICE", new BuildConfigurationPredefinedSet[] { BuildConfigurationPredefinedSet.EDITOR, BuildConfigurationPredefinedSet.DEVELOPMENT, BuildConfigurationPredefinedSet.TEST_CONFIG, BuildConfigurationPredefinedSet.TEST_BUNDLES, BuildConfigurationPredefinedSet.LIVE }));
        
        TimestampData = new BuildConfigurationData(
            TimestampData_id, 
            TimestampData_values,
            thisPlatformPredefinedSet);
    
    }

    /// <summary>
    /// Applies the set to six settings, and a setting with no entry for the set keeps its
    /// selection. For example, TEST_BUNDLES leaves the asset bundle path and postfix as they are.
    /// TimestampData is only re-saved with its current selection.
    /// </summary>
    public static void RestorePredefinedDataSet(BuildConfigurationPredefinedSet predefinedSet)
    {
        ServerData.OverrideWithPredefinedSet(predefinedSet);
        ConfigurationData.OverrideWithPredefinedSet(predefinedSet);
        AssetBundlePathData.OverrideWithPredefinedSet(predefinedSet);
        AssetBundlePostfixData.OverrideWithPredefinedSet(predefinedSet);
        LatestFileNameData.OverrideWithPredefinedSet(predefinedSet);
        BTLData.OverrideWithPredefinedSet(predefinedSet);
        TimestampData.SavePrefs();
    }
    
    /// <summary>
    /// Writes each setting's key, mode flag and custom value to PlayerPrefs. Throws
    /// NullReferenceException if SetupConfigs has not run.
    /// </summary>
    public static void SaveAllPrefs()
    {
        ServerData.SavePrefs();
        ConfigurationData.SavePrefs();
        AssetBundlePathData.SavePrefs();
        AssetBundlePostfixData.SavePrefs();
        LatestFileNameData.SavePrefs();
        BTLData.SavePrefs();
        TimestampData.SavePrefs();
    }
}
