using System;
using UnityEngine;

namespace Soccer
{
    public class SkillData
    {
        public int ID;
        public int QuantityId;
        public SkillTypes Type;
        public string Icon;
        public string TitleTag;
        public Color SkillColor;
        public OtherProductData productData;

        private int[] levelValueList;

        public SkillData(int id, SkillTypes type, string maxValuePerLevel, string icon, string title, string desc, Color skillColor, OtherProductData otherProductData)
        {
            ID = id;
            Type = type;
            Icon = icon;
            TitleTag = title;
            SkillColor = skillColor;
            productData = otherProductData;

            string[] values = string.IsNullOrEmpty(maxValuePerLevel) ? new string[0] : maxValuePerLevel.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            levelValueList = new int[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                levelValueList[i] = int.Parse(values[i].Trim());
            }
        }

        public int MaxLevel
        {
            get { return levelValueList.Length; }
        }

        public int[] UpgradeCosts
        {
            get { return productData != null && productData.priceList != null ? productData.priceList : new int[] { 0 }; }
        }

        public Sprite SkillIcon
        {
            get { return Manager<UIData>.Get().GetSkillIcon(Icon); }
        }

        public string SkillTitle
        {
            get { return LocalizationManager.Instance.GetLocaleString(TitleTag); }
        }

        public int[] getLevelValueList()
        {
            return levelValueList;
        }
    }
}
