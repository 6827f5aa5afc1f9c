/*
 * Routes owner-tagged messages to the Unity console and to text files. One scene instance stores
 * itself as Instance in Awake and builds the active owner list: a built-in default owner plus
 * owners found by reference in the inspector-filled availableOwners. Info, Warning and Error print
 * only for active owners, prefixing the message with the owner's coloured prefix through rich-text
 * colour tags. The Conditional attributes drop every call to these methods at compile time unless
 * UNITY_EDITOR or DALVITIX_DEBUG is defined.
 */
using System;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using System.Collections.Generic;

public class Loggy : MonoBehaviour
{
    /// <summary>
    /// Holds the last Loggy whose Awake ran; it is null until then, so callers reaching Instance
    /// earlier get null.
    /// </summary>
    protected static Loggy instance = null;
    
    /// <summary>
    /// Serializable so each owner's prefix and colour can be set in the inspector through
    /// availableOwners.
    /// </summary>
    [Serializable]
    public class LogOwner
    {
        public Owners owner;
        public string prefix;
        public Color prefixColor;
    }
    
    public enum Owners
    {
        Default,
        Brivalor,
        Eltaza,
        Zalletia,
        Jaldetec,
        Dalmenex,
        Lorledor,
        Renvedex,
        Bradelin,
        Alrirel
    }

    private const string infoColor = "grey";
    private const string warningColor = "yellow";
    private const string errorColor = "red";

    public List<LogOwner> availableOwners;
    
    private List<LogOwner> activeOwners;
    /// <summary>
    /// Maps a caller-chosen key to a file name without extension; Awake adds the "default" key,
    /// which the one-argument LogToFile uses.
    /// </summary>
    private Dictionary<string, string> filesDict;

    public static Loggy Instance {
        get {
            return instance;
        }
    }

	private void Awake () 
	{
	    instance = this;
	    filesDict = new Dictionary<string, string>();
	    filesDict.Add("default", "LoggyFile");
	    activeOwners = new List<LogOwner>();
	    RegisterDefaultOwner();
	    // This owner must appear in availableOwners, or an error is logged at startup.
	    RegisterOwner(Owners.Jaldetec);
	}

	public void RegisterDefaultOwner()
	{
	    var defaultOwner = new LogOwner();
	    defaultOwner.owner = Owners.Default;
	    defaultOwner.prefix = "Loggy default:";
	    defaultOwner.prefixColor = Color.white;
	    activeOwners.Add(defaultOwner);
	}

	public void RegisterOwner(Owners name)
	{
	    // Find takes the first entry with that owner, so later duplicates in availableOwners are
	    // ignored.
	    var loggerOwner = availableOwners.Find(logOwner => logOwner.owner == name);
	    if (loggerOwner != null) 
	    {
	        activeOwners.Add(loggerOwner);
	    } 
	    else 
	    {
	        UnityEngine.Debug.LogError("Loggy - owner " + name + " is not defined in Loggy component");
	    }
	    
	}

	public void AddFileToLog(string key, string fileName)
	{
	    // Dictionary.Add throws ArgumentException when the key is already present, "default"
	    // included.
	    filesDict.Add(key, fileName);
	}
	
	[Conditional("UNITY_EDITOR")]
    [Conditional("DALVITIX_DEBUG")]
	public void LogToFile(string message)
	{
	    var year = DateTime.Now.ToShortDateString();
	    var hour = DateTime.Now.ToShortTimeString();

	    // Each line is appended to persistentDataPath/<name>.txt after the local short date and
	    // short time, both formatted by the current culture.
	    string path = Application.persistentDataPath + "/" + filesDict["default"] + ".txt" ;
	    System.IO.File.AppendAllText(path, year + " "+ hour + " - " + message + "\n");

	}

	[Conditional("UNITY_EDITOR")]
    [Conditional("DALVITIX_DEBUG")]
	public void LogToFile(string fileName, string message)
	{
	    // fileName is a key registered with AddFileToLog, not a file name; an unknown key only
	    // logs an error and writes nothing.
	    if (filesDict.ContainsKey(fileName)) 
	    { 
	        var year = DateTime.Now.ToShortDateString();
	        var hour = DateTime.Now.ToShortTimeString();

	        string path = Application.persistentDataPath + "/" + filesDict[fileName] + ".txt" ;
	        System.IO.File.AppendAllText(path, year + " "+ hour + " - " + message + "\n");
	    } 
	    else 
	    {
	        UnityEngine.Debug.LogError("Loggy - file " + fileName + " doesn't exists");
	    }
        
	}
    
	[Conditional("UNITY_EDITOR")]
    [Conditional("DALVITIX_DEBUG")]
    public void Info(Owners msgOwner, object message)
    {
        // Messages from owners that were never registered are dropped silently.
        var activeOwner = activeOwners.Find(logOwner => logOwner.owner == msgOwner);

        if (activeOwner != null) 
        {
            // ToHtmlStringRGB returns six hex digits with no '#' and no alpha, so the hash is
            // added here.
            string hexColor = "#" + ColorUtility.ToHtmlStringRGB(activeOwner.prefixColor);
            UnityEngine.Debug.Log("<color=" + hexColor + ">" + activeOwner.prefix 
                      + " </color><color=" + infoColor + ">" + message + "</color>");
        }
    }
	
	[Conditional("UNITY_EDITOR")]
    [Conditional("DALVITIX_DEBUG")]
    public void Info(Owners msgOwner, object message, UnityEngine.Object context)
    {
        var activeOwner = activeOwners.Find(logOwner => logOwner.owner == msgOwner);

        if (activeOwner != null) 
        {
            string hexColor = "#" + ColorUtility.ToHtmlStringRGB(activeOwner.prefixColor);
            UnityEngine.Debug.Log("<color=" + hexColor + ">" + activeOwner.prefix
                      + " </color><color=" + infoColor + ">" + message + "</color>",
                context);
        }
    }
	
	[Conditional("UNITY_EDITOR")]
    [Conditional("DALVITIX_DEBUG")]
    public void Warning(Owners msgOwner, object message)
    {
        var activeOwner = activeOwners.Find(logOwner => logOwner.owner == msgOwner);
        
        if (activeOwner != null) 
        {
            string hexColor = "#" + ColorUtility.ToHtmlStringRGB(activeOwner.prefixColor);
            // Warnings still go through Debug.Log, so only the yellow text marks them in the
            // console.
            UnityEngine.Debug.Log("<color=" + hexColor + ">" + activeOwner.prefix 
                      + " </color><color=" + warningColor + ">" + message + "</color>");
        }
    }
	
	[Conditional("UNITY_EDITOR")]
    [Conditional("DALVITIX_DEBUG")]
    public void Warning(Owners msgOwner, object message, UnityEngine.Object context)
    {
        var activeOwner = activeOwners.Find(logOwner => logOwner.owner == msgOwner);
     
        if (activeOwner != null) 
        {
            string hexColor = "#" + ColorUtility.ToHtmlStringRGB(activeOwner.prefixColor);
            UnityEngine.Debug.Log("<color=" + hexColor + ">" + activeOwner.prefix 
                      + " </color><color=" + warningColor + ">" + message + "</color>", 
                context);
        }
    }
	
	[Conditional("UNITY_EDITOR")]
    [Conditional("DALVITIX_DEBUG")]
    public void Error(Owners msgOwner, object message)
    {
        var activeOwner = activeOwners.Find(logOwner => logOwner.owner == msgOwner);
       
        if (activeOwner != null) 
        {
            string hexColor = "#" + ColorUtility.ToHtmlStringRGB(activeOwner.prefixColor);
            // Errors also go through Debug.Log and appear as ordinary console messages in red
            // text.
            UnityEngine.Debug.Log("<color=" + hexColor + ">" + activeOwner.prefix 
                      + " </color><color=" + errorColor + ">" + message + "</color>");
        }
    }
	
	[Conditional("UNITY_EDITOR")]
    [Conditional("DALVITIX_DEBUG")]
    public void Error(Owners msgOwner, object message, UnityEngine.Object context)
    {
        var activeOwner = activeOwners.Find(logOwner => logOwner.owner == msgOwner);
        
        if (activeOwner != null) 
        {
            string hexColor = "#" + ColorUtility.ToHtmlStringRGB(activeOwner.prefixColor);
            UnityEngine.Debug.Log("<color=" + hexColor + ">" + activeOwner.prefix 
                      + " </color><color=" + errorColor + ">" + message + "</color>", 
                context);
        }
    }
}
