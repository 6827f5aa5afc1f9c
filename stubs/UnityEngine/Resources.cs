// Stand-in for the Unity engine: Resources (a folder "Resources" next to the running assembly) and AssetBundle.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

        static string FindFile(string path)
        {
            string full = Path.Combine(Root, path.Replace('/', Path.DirectorySeparatorChar));
            string dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) return null;
            string name = Path.GetFileName(full);
            return Directory.GetFiles(dir).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == name);
        }

        static Object FromFile(string file, Type type)
        {
            if (file == null) return null;
            if (loaded.TryGetValue(file, out var o) && o) return type.IsInstanceOfType(o) ? o : null;
            byte[] bytes = File.ReadAllBytes(file);
            if (type.IsAssignableFrom(typeof(TextAsset))) o = new TextAsset(bytes);
            else if (type.IsAssignableFrom(typeof(Texture2D)))
            {
                var t = new Texture2D(2, 2);
                if (!t.LoadImage(bytes)) return null;
                o = t;
            }
            else return null;
            o.name = Path.GetFileNameWithoutExtension(file);
            loaded[file] = o;
            return o;
        }

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        public static Object Load(string path, Type systemTypeInstance) { return FromFile(FindFile(path), systemTypeInstance); }
        public static T[] LoadAll<T>(string path) where T : Object
        {
            string dir = Path.Combine(Root, path.Replace('/', Path.DirectorySeparatorChar));
            if (!Directory.Exists(dir)) return new T[0];
            return Directory.GetFiles(dir).Select(f => FromFile(f, typeof(T))).OfType<T>().ToArray();
        }
        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return new ResourceRequest { asset = Load<T>(path) }; }
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get { return allAssets.FirstOrDefault(); } }
        public Object[] allAssets { get; internal set; } = new Object[0];
    }

    public sealed class AssetBundle : Object
    {
        static readonly List<AssetBundle> all = new List<AssetBundle>();
        readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path)) return null;
            var b = new AssetBundle { name = Path.GetFileName(path) };
            all.Add(b);
            // Its assets, one a line: "Type field=value ...", a ScriptableObject of that type with those fields (strings, colors);
            // "GameObject name", a prefab of the bundle, built as registered for it (RegisterPrefab: what the editor put in the bundle).
            foreach (string line in File.ReadAllLines(path))
            {
                string[] parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 2 && parts[0] == "GameObject" && prefabs.TryGetValue(b.name + "/" + parts[1], out var build))
                {
                    b.assets[parts[1]] = build();
                    continue;
                }
                Type type = parts.Length == 0 ? null : AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(parts[0])).FirstOrDefault(t => t != null && typeof(ScriptableObject).IsAssignableFrom(t));
                if (type == null) continue;
                var asset = ScriptableObject.CreateInstance(type);
                asset.name = parts[0];
                foreach (string field in parts.Skip(1))
                {
                    var f = type.GetField(field.Split('=')[0]);
                    f?.SetValue(asset, Value(field.Split('=')[1], f.FieldType));
                }
                b.assets[asset.name] = asset;
            }
            return b;
        }
        // A field's value as the bundle file writes it: a string as it is, a color as "r,g,b,a", an array's elements apart by ';'.
        static object Value(string text, Type type)
        {
            if (type.IsArray)
            {
                string[] items = text.Split(';');
                var array = Array.CreateInstance(type.GetElementType(), items.Length);
                for (int i = 0; i < items.Length; i++) array.SetValue(Value(items[i], type.GetElementType()), i);
                return array;
            }
            if (type != typeof(Color)) return text;
            float[] c = text.Split(',').Select(v => float.Parse(v, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
            return new Color(c[0], c[1], c[2], c[3]);
        }
        static readonly Dictionary<string, Func<GameObject>> prefabs = new Dictionary<string, Func<GameObject>>();
        public static void RegisterPrefab(string bundleName, string assetName, Func<GameObject> build) { prefabs[bundleName + "/" + assetName] = build; }
        public Object LoadAsset(string name, Type type) { return assets.TryGetValue(name, out var o) && type.IsInstanceOfType(o) ? o : null; }
        public T LoadAsset<T>(string name) where T : Object { return (T)LoadAsset(name, typeof(T)); }
        public Object[] LoadAllAssets() { return assets.Values.ToArray(); }
        public AssetBundleRequest LoadAllAssetsAsync() { return new AssetBundleRequest { allAssets = LoadAllAssets() }; }
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects) foreach (var o in assets.Values) Engine.DestroyNow(o);
            Engine.DestroyNow(this);
            all.Remove(this);
        }
        public static void UnloadAllAssetBundles(bool unloadAllObjects)
        {
            foreach (var b in all.ToArray()) b.Unload(unloadAllObjects);
        }
    }
}
