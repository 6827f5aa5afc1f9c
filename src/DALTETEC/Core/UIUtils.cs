/*
 * Adds up the per-character widths that the Text's font reports at the Text's font size, giving
 * the width of a single line.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DALTETEC.Core
{
    public class UIUtils
    {
        public static float GetSizeOfText(Text text)
        {
            float size = 0f;
            CharacterInfo cInfo;
            char c;
            foreach (char s in text.text)
            {
                c = s;
                text.font.GetCharacterInfo(c, out cInfo, text.fontSize);
                size += cInfo.width;
            }
            return size;
        }
    }
}
