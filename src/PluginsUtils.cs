// The game's bridge to the device's native side (clock, locale, ids, version, push notifications), answered by this machine.
using System;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using UnityEngine;

public static class PluginsUtils
{
	private const string UserIdKey = "plugins_user_id";
	private const string BundleIdentifier = "com.norronor.footballstrike";

	public static float GetNativeRealtimeSinceStartup()
	{
		return Time.realtimeSinceStartup;
	}

	public static string GetLocale()
	{
		string name = CultureInfo.CurrentUICulture.Name;
		return string.IsNullOrEmpty(name) ? "en" : name;
	}

	public static string GetUserId()
	{
		string userId = PlayerPrefs.GetString(UserIdKey, string.Empty);
		if (userId.Length == 0)
		{
			userId = Guid.NewGuid().ToString();
			PlayerPrefs.SetString(UserIdKey, userId);
			PlayerPrefs.Save();
		}
		return userId;
	}

	public static bool IsDevelopmentBuild()
	{
		DebuggableAttribute debuggable = typeof(PluginsUtils).Assembly.GetCustomAttribute<DebuggableAttribute>();
		return debuggable != null && debuggable.IsJITOptimizerDisabled;
	}

	public static string GetVersionString()
	{
		return Application.version;
	}

	public static string GetVersionCode()
	{
		string digits = string.Empty;
		foreach (char c in Application.version)
		{
			if (char.IsDigit(c))
				digits += c;
		}
		return digits.Length > 0 ? digits : "0";
	}

	public static string GetBundleIdentifier()
	{
		return BundleIdentifier;
	}

	public static string GetRemoteNotificationToken()
	{
		return string.Empty;
	}

	public static string GetOnStartFromNotificationType()
	{
		return string.Empty;
	}

	public static string GetOnStartFromNotificationMessageId()
	{
		return string.Empty;
	}

	public static bool GetPushNotificationMatchRequest()
	{
		return false;
	}

	public static int GetMatchRequestTier()
	{
		return 0;
	}

	public static string GetMatchRequestOpponentId()
	{
		return string.Empty;
	}

	public static string GetMatchRequestOpponentName()
	{
		return string.Empty;
	}

	public static void ResetPushNotificationMatchRequest()
	{
	}
}
