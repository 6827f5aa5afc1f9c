using UnityEngine;

// Unity rich-text markup for log lines: a tag and the text wrapped in it.
public static class RichTextTag
{
	public static string Color(Color color)
	{
		Color32 c = color;
		return string.Format("color=#{0:X2}{1:X2}{2:X2}{3:X2}", c.r, c.g, c.b, c.a);
	}

	public static string AddRichTextTags(string text, params string[] tags)
	{
		foreach (string tag in tags)
			text = "<" + tag + ">" + text + "</" + tag.Split('=')[0] + ">";
		return text;
	}
}
