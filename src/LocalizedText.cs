/*
 * A UI Text that takes its content from a localization id through LocalizationManager. Localize
 * looks up the string, applies each replacement pair in list order, adds prefix and suffix, and
 * marks the graphic dirty. The SetLocalizationId overloads store the previous id in
 * oldLocalizationId; Localize falls back to it when the current id is empty. SetText clears both
 * ids, so later Localize calls leave hand-set text alone.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using GameSparkVO = GameDTO.GameSparkEvent.ProdCheatCheck;

public class LocalizedText : Text
{
    [System.Serializable]
    public struct ReplacementConfiguration
    {
        public string oldValue;
        public string newValue;
        public bool isLocaleId;
    }
    
    public string localizationId;

    public string prefix;
    public string suffix;
	public bool emptyIfMissingLocalization;

	protected string oldLocalizationId;
    public List<ReplacementConfiguration> replacementConfs;

    /// <summary>
    /// Localizes again each time the component is enabled.
    /// </summary>
    private void OnEnable()
    {
        base.OnEnable();
        this.Localize();
    }

    public void SetLocalizationId(string id, bool clearReplaceConfs = true, bool forceLocalizeNow = false)
    {
        // The same non-null id returns early and keeps the current replacement list; the text is
        // refreshed only when forceLocalizeNow is true.
        if(localizationId != null && id == localizationId)
        {
            if(forceLocalizeNow)
                this.Localize();
            return;
        }
        
        if(clearReplaceConfs)
            this.ClearReplacementConfigurations();

		this.oldLocalizationId = this.localizationId;
        localizationId = id;

        this.Localize();
    }

    /// <summary>
    /// Unlike the other overload, this one always replaces the list with the single given pair and
    /// localizes, even for the same id.
    /// </summary>
    public void SetLocalizationId(string id, string replaceOldValue, string replaceNewValue, bool isLocaleId = false)
    {
        this.ClearReplacementConfigurations();
        this.AddReplacementConfiguration(replaceOldValue, replaceNewValue, isLocaleId);

		this.oldLocalizationId = this.localizationId;
        localizationId = id;

        this.Localize();
    }
    
    public void SetText(string newText)
    {
		this.oldLocalizationId = null;
        this.localizationId = null;
        this.text = newText; 
        this.SetAllDirty();
    }

    public void Localize()
    {
		// An empty id with a stored previous id restores the previous one, so a cleared id still
		// shows the last localized string.
		if(string.IsNullOrEmpty(this.localizationId) && !string.IsNullOrEmpty(this.oldLocalizationId))
			this.localizationId = this.oldLocalizationId;
		
        // With no LocalizationManager instance or no id at all, the text is left unchanged.
        if(LocalizationManager.Instance != null && !string.IsNullOrEmpty(this.localizationId))
        {

			string rawString;
			bool foundString = LocalizationManager.Instance.TryGetLocaleString(this.localizationId, out rawString);
			if(this.emptyIfMissingLocalization && !foundString)
			{
				this.text = string.Empty;
				this.SetAllDirty();
			}
			else
			{
				// Without emptyIfMissingLocalization, a missing id still shows whatever
				// GetLocaleString returns for it.
				if(!foundString)
					rawString = LocalizationManager.Instance.GetLocaleString(this.localizationId);
				
				string locale = rawString;
	            if(this.replacementConfs != null)
	            {
	    	       for(int i = 0; i < this.replacementConfs.Count; ++i)
	    	       {
						// Each pair works on the result of the previous one: "You have {n} coins"
						// with the pair ("{n}", "5") becomes "You have 5 coins", and a prefix of
						// "> " then gives "> You have 5 coins". When isLocaleId is set, newValue
						// is looked up as an id before it is inserted.
						locale = locale.Replace(this.replacementConfs[i].oldValue, this.replacementConfs[i].isLocaleId? LocalizationManager.Instance.GetLocaleString(this.replacementConfs[i].newValue): this.replacementConfs[i].newValue);
	            	}   
	            }

	            if(!string.IsNullOrEmpty(this.prefix))
	                locale = this.prefix + locale;
	            if(!string.IsNullOrEmpty(this.suffix))
	                locale += this.suffix;

	            this.text = locale;
	            this.SetAllDirty();
        	}
        }
    }

    public void ClearReplacementConfigurations()
    {
        if(this.replacementConfs != null)
    	    this.replacementConfs.Clear();
    }

    public void AddReplacementConfiguration(string oldValue, string newValue, bool isLocaleId = false)
    {
    	ReplacementConfiguration repConfig = new ReplacementConfiguration();
    	repConfig.oldValue = oldValue;
    	repConfig.newValue = newValue;
    	repConfig.isLocaleId = isLocaleId;

    	// The list is created on the first add, so a component with no pairs can keep it null.
    	if(this.replacementConfs == null)
    		this.replacementConfs = new List<ReplacementConfiguration>();

    	this.replacementConfs.Add(repConfig);
    }
}
