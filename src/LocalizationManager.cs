/*
 * Reads a translations XML into one dictionary per language id. It prefers translations.xml in the
 * persistent data path and uses the bundled TextAsset when that file is missing or empty. The
 * current language comes from the saved "language" preference, or from the system locale when the
 * preference is "system". Lookups fall back from the full locale to its first two characters and
 * then to "en". ChangeLanguage persists the choice and notifies GameManager. On resume, a system
 * locale change is picked up only while the preference is "system".
 */
using System;
using System.IO;
using System.Collections.Generic;
using DALTETEC.XML;
using UnityEngine;
using UnityEngine.UI;

public class LocalizationManager : MonoBehaviour
{
	public static LocalizationManager Instance;
	
	public Text preloadFontText;
	public TextAsset localizationFile;
	
	protected string systemLangId;
	public string SystemLangId
	{
		get{ return systemLangId; }
	}
	
	protected string currentLangId;
	public string CurrentLangId
	{
		set
		{
			// Converts to the hyphen form, e.g. "pt_BR" becomes "pt-BR". An id that is not defined
			// becomes "en".
			currentLangId = value.Replace('_', '-');
			if(!LanguageIsDefined(currentLangId))
				currentLangId = "en";
		}
		get
		{
			return currentLangId;
		}
	}
	
	protected string savedLangId;
	public string SavedLangId
	{
		set
		{
			savedLangId = value;
		}
		get
		{
			return savedLangId;
		}
	}

	public string CurrentLangID_TwoChars
	{
		get 
		{
			string result = CurrentLangId.ToLower();
			
			// This check accepts only an exact match of the full lowercased id. If current is
			// "pt-br" and only "pt" exists, the result is "en", not "pt".
			if (LanguageIsDefined(result, true))
			{
				result = result.Substring(0, 2);
			}
			else
			{
				result = "en";
			}
			
			return result;
		}
	}
	
	protected Dictionary<string, Dictionary<string, string>> strings = new Dictionary<string, Dictionary<string, string>>();
	
	void Awake()
	{
		LocalizationManager.Instance = this;
		systemLangId = GetSystemLangId();
		savedLangId = PlayerPrefs.GetString("language", "system");
		// "system" is a stored sentinel, not a language. The field is assigned directly, so the id
		// is not checked against the loaded languages here.
		currentLangId = savedLangId.Equals("system") ? systemLangId : savedLangId;
		currentLangId = currentLangId.Replace('_', '-');
		// Must run before CurrentLangID_TwoChars is read below, because LanguageIsDefined searches
		// strings, which is empty until the texts are loaded.
		ReloadTexts();
		
		if(preloadFontText != null)
		{
			string preloadString = "0123456789!@#$%&*()-_+=`[]{}:;\"'<>,.?/ ";
			string langId = CurrentLangID_TwoChars.ToLower();
			if(langId.Equals("tr"))
				preloadString += "AaBbCcÇçDdEeFfGgĞğHhIıİiJjKkLlMmNnOoÖöPpRrSsŞşTtUuÜüVvYyZz";
			else if(langId.Equals("ru"))
				preloadString += "АаБбВвГгДдЕеЁёЖжЗзИиЙйКкЛлМмНнОоПпРрСсТтУуФфХхЦцЧчШшЭэЮЯ";
			else
				preloadString += "¡¿abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";
			preloadFontText.text = preloadString;
		}
	}
	
	// Called when the Editor is focused/unfocused or when an application is paused or resumed
	void OnApplicationPause(bool paused)
	{
		// Only when the Application Resumes (paused becomes false) check if the currentLanguage in PlayerPrefs  
		if(paused == false)
		// Let's change the language in Game ONLY IF:
		// * the GameManager has been instantiated (we need to reload the gameplay)
		// * the UIRoot has been instantiated (we need to reload the labels in the UI)
		if(GameManager.Instance != null && UIRoot.Instance != null)
		{
			// The system locale is read again on resume because the user may have changed it while
			// the app was in the background.
			systemLangId = GetSystemLangId();
			// If current language is defined (supported in Game)
			if (LanguageIsDefined((systemLangId)))
			{
				// If the System language has changed from when it was saved
				if(savedLangId.Equals("system") && currentLangId != systemLangId.Replace('_', '-'))
				{
					ChangeLanguage("system");
				}
			}
			
			// Reopens the language panel if it is showing, so it reflects the possibly changed
			// language.
			if(UIRoot.Instance.languagePanel.activeSelf)
				UIRoot.Instance.ShowLanguagePanel();
			
		}
	}
	
	
	private string LoadFile(string fileName)
	{
		string filePath = System.IO.Path.Combine(Application.persistentDataPath, fileName);
		if(!System.IO.File.Exists(filePath))
		{
			// An empty result tells ReloadTexts to use the bundled localizationFile instead.
			return string.Empty;
		}
		StreamReader rd = new StreamReader(filePath);
		string str = string.Empty;
		using(rd)
		{
			str = rd.ReadToEnd();
		}
		rd.Close();
		return str;
	}
	
	private string GetSystemLangId()
	{
		return PluginsUtils.GetLocale();
	}
	
	public bool LanguageIsDefined(string langId, bool avoidCheckSubString = false)
	{
		// The lookup key is lowercased but stored keys are not, so language ids in the XML must be
		// lowercase to be found. For example, "pt_BR" checks "pt_br" first and then "pt".
		bool defined = strings.ContainsKey(langId.ToLower());
		// Full locale not defined, maybe sublocale is defined, ex: pt_BR if pt is not defined, pt_PT will be found
		if(defined == false && langId.Length > 2 && avoidCheckSubString == false)
		{
			defined = (strings.ContainsKey(langId.ToLower().Substring(0, 2)));
		}
		return defined;
	}
	
	// Reload the translations from the loaded translations file
	public void ReloadTexts()
	{
		string translationsStr = LoadFile("translations.xml");
		XMLReader rd = new XMLReader();
		XMLNode root;
		if(translationsStr.Length > 0)
		{
			// children[0] is the document element. Each child of it is a language node with an id
			// attribute, and each grandchild maps its tag name to its cdata.
			root = rd.read(translationsStr).children[0] as XMLNode;
		}
		else
		{
			root = rd.read(localizationFile.text).children[0] as XMLNode;
		}
		
		strings = new Dictionary<string, Dictionary<string, string>>();
		
		foreach(XMLNode lang in root.children)
		{
			Dictionary<string, string> langDic = new Dictionary<string,string>();
			foreach(XMLNode str in lang.children)
			{
				// Dictionary.Add throws on a duplicate tag within one language or on a duplicate
				// language id.
				langDic.Add(str.tagName, str.cdata); 
			}
			strings.Add(lang.attributes["id"], langDic);
		}
		
		// The reset to "en" happens only when the persistent file was used. After loading the
		// bundled asset, currentLangId is left as it is.
		if(translationsStr != string.Empty)
		{
			if(!LanguageIsDefined(currentLangId))
				currentLangId = "en";
		}
	}
	
	public void ChangeLanguage(string langId)
	{
		if(langId.Equals("system")){
			CurrentLangId = systemLangId;
		}
		else {
			// The setter normalizes the id and falls back to "en" if it is unknown.
			CurrentLangId = langId;
		}
		
		GameManager.Instance.OnChangeLanguage();
		
		// Stores the raw argument, so saving "system" lets the next Awake follow the device locale
		// again.
		savedLangId = langId;
		PlayerPrefs.SetString("language", savedLangId);
		PlayerPrefs.Save();		
	}
	
	public string GetLocaleString(string str)
	{
		return GetLocaleStringWithLocale(currentLangId, str);
	}

	public bool TryGetLocaleString(string str, out string result)
	{
		return TryGetLocaleStringWithLocale(currentLangId, str, out result);
	}

	public string GetLocaleStringWithLocale(string locale, string str)
	{
		Dictionary<string,string> dic;
		if(!strings.TryGetValue(locale.ToLower(),out dic))
		{
			if(locale.Length <= 2 || !strings.TryGetValue(locale.ToLower().Substring(0,2),out dic))
			{
				// Throws KeyNotFoundException if the loaded file has no "en" language.
				dic = strings["en"];
			}
		}

		string result;
		bool foundOnLocalization = dic.TryGetValue(str, out result);

		if (foundOnLocalization && !string.IsNullOrEmpty(result))
		{
			return result;
		}
		else if (foundOnLocalization)
		{
			// A key that exists with an empty value shows as "key (empty)". A missing key is
			// returned unchanged, e.g. "menu_play".
			return str + " (empty)";
		}
		else
		{
			return str;
		}
	}

	public bool TryGetLocaleStringWithLocale(string locale, string str, out string result)
	{
		Dictionary<string,string> dic;
		if(!strings.TryGetValue(locale.ToLower(),out dic))
		{
			if(locale.Length <= 2 || !strings.TryGetValue(locale.ToLower().Substring(0,2),out dic))
			{
				dic = strings["en"];
			}
		}

		string aux;
		bool foundOnLocalization = dic.TryGetValue(str, out aux);

		// Unlike GetLocaleStringWithLocale, an empty value counts as not found: this returns false
		// and sets result to null.
		if (foundOnLocalization && !string.IsNullOrEmpty(aux))
		{
			result = aux;
			return true;
		}
		else
		{
			result = null;
			return false;
		}
	}
	
}
