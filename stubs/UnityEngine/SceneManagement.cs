// Stand-in for the Unity engine: scene loading by name (the host registers what each scene builds).
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        internal string sceneName;
        public string name { get { return sceneName; } }
    }

    public static class SceneManager
    {
        internal static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static Scene active = new Scene { sceneName = "" };

        internal static void Reset() { active = new Scene { sceneName = "" }; }

        public static Scene GetActiveScene() { return active; }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            Engine.AfterFrame(() => { LoadNow(sceneName, mode); return true; });
        }
        static void LoadNow(string sceneName, LoadSceneMode mode)
        {
            if (!scenes.TryGetValue(sceneName, out var build))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            if (mode == LoadSceneMode.Single)
            {
                Engine.DestroyAll(false);
                active = new Scene { sceneName = sceneName };
            }
            build();
        }
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode)
        {
            var names = new List<string>(scenes.Keys);
            if (sceneBuildIndex < 0 || sceneBuildIndex >= names.Count) { Debug.LogError("Scene with build index " + sceneBuildIndex + " couldn't be loaded"); return; }
            LoadScene(names[sceneBuildIndex], mode);
        }
        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            bool loaded = false;
            op.doneCheck = () => loaded;
            Engine.AfterFrame(() =>
            {
                if (!op.allowSceneActivation) return false;
                LoadNow(sceneName, mode);
                loaded = true;
                return true;
            });
            op.progressCheck = () => loaded ? 1f : 0.9f;
            return op;
        }
    }
}
