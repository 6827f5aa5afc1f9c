/*
 * Builds a Unity rich-text message for each of Awake, OnEnable and OnDisable, colored with
 * logColor and naming the GameObject; every call replaces sb with a new builder.
 */
using UnityEngine;
using System.Text;

public class GameObjectTracer : MonoBehaviour {

	public bool logWithErrors;
	public Color logColor = Color.black;

    private StringBuilder sb;

    void Awake()
    {
        sb = new StringBuilder();
        sb.Append("<color=#");
        // ToHtmlStringRGBA returns eight hex digits without a leading '#', which is why '#' is
        // appended just before; Color.black gives 000000FF.
        sb.Append(ColorUtility.ToHtmlStringRGBA(logColor));
        sb.Append(">");
        sb.Append(gameObject.name);
        sb.Append(": Awake()</color>");
    }

    void OnEnable()
    {
        sb = new StringBuilder();
        sb.Append("<color=#");
        sb.Append(ColorUtility.ToHtmlStringRGBA(logColor));
        sb.Append(">");
        sb.Append(gameObject.name);
        sb.Append(": OnEnable()</color>");
    }

    void OnDisable()
    {
        sb = new StringBuilder();
        sb.Append("<color=#");
        sb.Append(ColorUtility.ToHtmlStringRGBA(logColor));
        sb.Append(">");
        sb.Append(gameObject.name);
        sb.Append(": OnDisable()</color>");
    }
}
