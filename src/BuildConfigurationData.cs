/*
 * Keeps one selectable string setting: a dictionary of named candidate values, a chosen key or
 * free custom text, and the resulting current value. The selection is stored in PlayerPrefs under
 * the config id plus a suffix, and each mutator rewrites all three entries. The constructor
 * validates its arguments and runs Initialize. Initialize restores the stored selection or, with
 * nothing stored, applies the given predefined set and then LIVE.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class BuildConfigurationData
{
    /// <summary>
    /// Prefix for the three PlayerPrefs keys. Instances with the same id read and write the same
    /// stored state.
    /// </summary>
    protected string playerPrefsConfigDataId;
    
    protected string currentKey;
    protected string currentValue;
    /// <summary>
    /// When true, customData is the current value and currentKey is kept but ignored.
    /// </summary>
    protected bool useCustomData;
    protected string customData;
    
    private static readonly string ppCurrentKey = "_key";
    private static readonly string ppUseCustomData = "_use_custom";
    private static readonly string ppCustomData = "_custom_data";
    protected Dictionary<string, PredefinableString> dataValues;
    
    public BuildConfigurationData(string configDataId, Dictionary<string, PredefinableString> defaultValues, BuildConfigurationPredefinedSet initialBuildConfigurationPredefinedSet)
    {
        if(string.IsNullOrEmpty(configDataId) || defaultValues == null || defaultValues.Count <= 0)
        {
            throw new ArgumentException("BuildConfigurationData initialized with null or invalid arguments!");
        }

        playerPrefsConfigDataId = configDataId;
        dataValues = defaultValues;

        Initialize(initialBuildConfigurationPredefinedSet);
    }
    
    public void Initialize(BuildConfigurationPredefinedSet initialBuildConfigurationPredefinedSet)
    {
        if(string.IsNullOrEmpty(playerPrefsConfigDataId) || dataValues == null || dataValues.Count <= 0)
        {
            throw new ArgumentException("BuildConfigurationData's Initialize() has been called without playerPrefsConfigDataId or dataValues!");
        }
        
        currentKey = PlayerPrefs.GetString(playerPrefsConfigDataId + ppCurrentKey, null);
        // A missing flag reads as -1, so only a stored positive value means custom mode.
        useCustomData = PlayerPrefs.GetInt(playerPrefsConfigDataId + ppUseCustomData, -1) > 0;
        customData = PlayerPrefs.GetString(playerPrefsConfigDataId + ppCustomData, null);

        // Predefined sets are applied only when no key is stored and custom mode is off. A stored
        // selection takes precedence.
        if(string.IsNullOrEmpty(currentKey) && !useCustomData && !OverrideWithPredefinedSet(initialBuildConfigurationPredefinedSet))
        {
            // as a last resort, if config data values are completely unstructured
            // we use the first set - BuildConfigurationPredefinedSet.LIVE
            OverrideWithPredefinedSet(BuildConfigurationPredefinedSet.LIVE);
        }
        
        RefreshValue();
        SavePrefs();
    }
    
    /// <summary>
    /// The first entry in dictionary enumeration order tagged for the set is selected and saved at
    /// once, and its value also fills customData. Returns false and changes nothing when no entry
    /// matches.
    /// </summary>
    public bool OverrideWithPredefinedSet(BuildConfigurationPredefinedSet predefinedSet)
    {
        foreach(KeyValuePair<string, PredefinableString> pair in dataValues)
        {
            if(pair.Value.IsPredefinedFor(predefinedSet))                    
            {
                currentKey = pair.Key;
                currentValue = pair.Value.value;
                useCustomData = false;
                customData = pair.Value.value;
                SavePrefs();
                return true;
            }
        }

        return false;
    }
    
    // sets the current value according to state
    protected void RefreshValue()
    {
        // If the key is not in the dictionary and custom mode is off, currentValue keeps its
        // previous value.
        if(useCustomData)
        {
            currentValue = customData;
        }
        else if(dataValues.ContainsKey(currentKey))
        {
            currentValue = dataValues[currentKey].value;
        }
    }

    public void SavePrefs()
    {
        PlayerPrefs.SetString(playerPrefsConfigDataId + ppCurrentKey, currentKey);
        // Stores 1 or -1, matching the greater-than-zero test in Initialize.
        PlayerPrefs.SetInt(playerPrefsConfigDataId + ppUseCustomData, useCustomData? (int)1 : (int)-1);
        PlayerPrefs.SetString(playerPrefsConfigDataId + ppCustomData, customData);
    }

    /// <summary>
    /// Unknown keys are rejected with false. Re-selecting the current key outside custom mode
    /// returns true without saving.
    /// </summary>
    public bool SetKey(string key)
    {
        if(!dataValues.ContainsKey(key))
        {
            return false;
        }

        if(useCustomData || currentKey == null || !currentKey.Equals(key))
        {
            useCustomData = false;
            currentKey = key;
            RefreshValue();
            SavePrefs();
        }

        return true;
    }

    /// <summary>
    /// Switches to custom mode. currentKey is kept, so SetKey can return to a named entry later.
    /// </summary>
    public void SetCustomData(string customData)
    {
        useCustomData = true;
        this.customData = customData;
        RefreshValue();
        SavePrefs();
    }

    /// <summary>
    /// Seeds customData from the current value only when not in custom mode and no custom text
    /// exists. It neither switches mode nor saves.
    /// </summary>
    public void PrepareCustomValue()
    {
        if(useCustomData)
        {
            // no need to prepare another data object
            // already using a custom value
            return;
        }
        
        if(!string.IsNullOrEmpty(customData))
        {
            // no need to prepare another data object
            // already has a customData object
            return;
        }

        customData = currentValue;
    }

    public string GetCustomValue()
    {
        return customData;
    }
    
    public string GetDataValue(string key)
    {
        if(dataValues == null || !dataValues.ContainsKey(key) || dataValues[key] == null)
        {
            return null;
        }

        return dataValues[key].value;
    }

    /// <summary>
    /// Keys come out in dictionary enumeration order.
    /// </summary>
    public string[] GetAllPossibileKeys()
    {
        string[] keyList = new string[dataValues.Count];
        
        int i = 0;
        foreach(KeyValuePair<string, PredefinableString> pair in dataValues)
        {
            keyList[i] = pair.Key;
            i++;
        }

        return keyList;
    }
    
    // if using custom data, returns null
    public string GetCurrentKey()
    {
        if(useCustomData)
        {
            return null;
        }
        return currentKey;
    }
    
    /// <summary>
    /// Refreshes lazily when the cached value is null or empty.
    /// </summary>
    public string GetCurrentValue()
    {
        if(string.IsNullOrEmpty(currentValue))
        {
            RefreshValue();
        }
        return currentValue;
    }

    public bool IsUsingCustomData()
    {
        return useCustomData;
    }

    /// <summary>
    /// For example, key GFX-1 with value gfx-1 gives "GFX-1: 'gfx-1'".
    /// </summary>
    public string LogValueState()
    {
        StringBuilder str = new StringBuilder();
        if(useCustomData)
        {
            str.Append("Custom data: ");
        }
        else
        {
            str.Append(currentKey + ": ");
        }

        str.Append("'");
        str.Append(currentValue);
        str.Append("'");

        return str.ToString();
    }
}
