using UnityEngine;

namespace DALTETEC.Core
{
    public interface IPersistentData
    {
        string GetString(string key, string defaultValue);
        void SetString(string key, string value);
        void DeleteKey(string key);
        void Save();
    }

    public static class PersistentData
    {
        public static IPersistentData Implementation = new PlayerPrefsPersistentData();

        private class PlayerPrefsPersistentData : IPersistentData
        {
            public string GetString(string key, string defaultValue)
            {
                return PlayerPrefs.GetString(key, defaultValue);
            }

            public void SetString(string key, string value)
            {
                PlayerPrefs.SetString(key, value);
            }

            public void DeleteKey(string key)
            {
                PlayerPrefs.DeleteKey(key);
            }

            public void Save()
            {
                PlayerPrefs.Save();
            }
        }
    }
}
