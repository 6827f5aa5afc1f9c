// The game's general helpers: hierarchy search and cleanup, animations, canvases, pointer over a UI control, dates and unix time, md5, random picks.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class GameUtils
{
	private const string DateFormat = "yyyy-MM-dd HH:mm:ss";
	private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	public static Transform FindChildRecursive(Transform parent, string name)
	{
		for (int i = 0; i < parent.childCount; i++)
		{
			Transform child = parent.GetChild(i);
			if (child.name == name)
				return child;
			Transform found = FindChildRecursive(child, name);
			if (found != null)
				return found;
		}
		return null;
	}

	public static void DestroyChildren(Transform parent, bool immediate = false)
	{
		for (int i = parent.childCount - 1; i >= 0; i--)
			DestroyObject(parent.GetChild(i).gameObject, immediate);
	}

	public static void DestroyChildrenRecursive(Transform parent, bool immediate = false)
	{
		for (int i = parent.childCount - 1; i >= 0; i--)
		{
			Transform child = parent.GetChild(i);
			DestroyChildrenRecursive(child, immediate);
			DestroyObject(child.gameObject, immediate);
		}
	}

	private static void DestroyObject(GameObject go, bool immediate)
	{
		if (immediate)
			UnityEngine.Object.DestroyImmediate(go);
		else
			UnityEngine.Object.Destroy(go);
	}

	public static void Reset(Animation animation)
	{
		if (animation == null)
			return;
		animation.Rewind();
		animation.Sample();
		animation.Stop();
	}

	public static bool IsPlaying(Animator animator, string stateName)
	{
		return animator.GetCurrentAnimatorStateInfo(0).IsName(stateName);
	}

	public static Canvas GetCanvas(Transform transform)
	{
		Canvas canvas = null;
		for (Transform current = transform; current != null; current = current.parent)
		{
			Canvas found = current.GetComponent<Canvas>();
			if (found != null)
				canvas = found;
		}
		return canvas;
	}

	public static bool IsPointerOverUIObject(Vector2 position)
	{
		if (EventSystem.current == null)
			return false;
		foreach (Selectable selectable in UnityEngine.Object.FindObjectsOfType<Selectable>())
		{
			RectTransform rect = selectable.transform as RectTransform;
			if (rect == null || !selectable.isActiveAndEnabled)
				continue;
			Canvas canvas = GetCanvas(rect);
			if (RectTransformUtility.RectangleContainsScreenPoint(rect, position, canvas != null ? canvas.worldCamera : null))
				return true;
		}
		return false;
	}

	public static string GetSubstringBeforeLastOcurrenceOf(string text, string token)
	{
		if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(token))
			return text;
		int index = text.LastIndexOf(token, StringComparison.Ordinal);
		return index >= 0 ? text.Substring(0, index) : text;
	}

	public static double GetCurrentUnixTimestamp()
	{
		return ConvertToUnixTimestamp(DateTime.UtcNow);
	}

	public static double ConvertToUnixTimestamp(DateTime date)
	{
		return (date.ToUniversalTime() - UnixEpoch).TotalSeconds;
	}

	public static DateTime? GetDateTimeFromUnixTimestamp(int timestamp)
	{
		try
		{
			return UnixEpoch.AddSeconds(timestamp);
		}
		catch (ArgumentOutOfRangeException)
		{
			return null;
		}
	}

	public static string DateTimeToDateStr(DateTime date)
	{
		return date.ToString(DateFormat, CultureInfo.InvariantCulture);
	}

	public static DateTime DateStrToDateTime(string date)
	{
		DateTime result;
		if (DateTime.TryParseExact(date, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
			return result;
		return DateTime.Parse(date, CultureInfo.InvariantCulture);
	}

	public static string Md5Sum(string text)
	{
		using (MD5 md5 = MD5.Create())
		{
			byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text));
			StringBuilder result = new StringBuilder(hash.Length * 2);
			foreach (byte b in hash)
				result.Append(b.ToString("x2"));
			return result.ToString();
		}
	}

	public static void Shuffle<T>(List<T> list)
	{
		for (int i = list.Count - 1; i > 0; i--)
		{
			int j = UnityEngine.Random.Range(0, i + 1);
			T value = list[i];
			list[i] = list[j];
			list[j] = value;
		}
	}

	public static T Random<T>(T excluded) where T : struct
	{
		List<T> values = new List<T>((T[])Enum.GetValues(typeof(T)));
		if (values.Count > 1)
			values.Remove(excluded);
		return values[UnityEngine.Random.Range(0, values.Count)];
	}
}
