// Stand-in for the Unity engine: Resources, JsonUtility and scene management.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    /// <summary>Looks a path up in the host's prefabs, then the data files under Resources/, then
    /// gives a blank placeholder named by the path for art; a prefab nothing registered is null.</summary>
    public static class Resources
    {
        internal static Dictionary<string, Func<GameObject>> prefabBuilders = new Dictionary<string, Func<GameObject>>();
        internal static Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        internal static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

        /// <summary>Builds objects as assets: kept out of the scene, with no lifecycle.</summary>
        static GameObject AsAsset(Func<GameObject> build)
        {
            bool was = World.buildingAsset;
            World.buildingAsset = true;
            try { return build(); }
            finally { World.buildingAsset = was; }
        }

        static GameObject Prefab(string path)
        {
            if (loaded.TryGetValue("prefab:" + path, out Object o)) return (GameObject)o;
            if (!prefabBuilders.TryGetValue(path, out Func<GameObject> build)) return null;
            GameObject go = AsAsset(build);
            go.name = path.Substring(path.LastIndexOf('/') + 1);
            loaded["prefab:" + path] = go;
            return go;
        }

        static Object Data(string path, Type type)
        {
            string key = "data:" + path + ":" + type.Name;
            if (loaded.TryGetValue(key, out Object o)) return o;
            string file = Path.Combine(Root, path);
            Object result = null;
            if (type.IsAssignableFrom(typeof(TextAsset)) && File.Exists(file + ".txt"))
                result = new TextAsset(File.ReadAllText(file + ".txt"));
            else if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract && File.Exists(file + ".json"))
            {
                string json = File.ReadAllText(file + ".json");
                ScriptableObject so = ScriptableObject.CreateInstance(type);
                JsonUtility.FromJsonOverwrite(json, so);
                LinkAssets((JsonObject)JsonNode.Parse(json), so);
                result = so;
            }
            if (result != null)
            {
                if (string.IsNullOrEmpty(result.name)) result.name = Path.GetFileName(path);
                loaded[key] = result;
            }
            return result;
        }

        /// <summary>An asset file names the assets it refers to (sprites, clips, prefabs) by their
        /// Resources path, where the engine's files hold a reference: a string, or a list of them.</summary>
        static void LinkAssets(JsonObject o, object asset)
        {
            foreach (FieldInfo fi in Serialization.Fields(asset.GetType()))
            {
                if (!o.TryGetPropertyValue(fi.Name, out JsonNode n) || n == null) continue;
                Type t = fi.FieldType;
                Type et = t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
                if (typeof(Object).IsAssignableFrom(t) && n.GetValueKind() == JsonValueKind.String)
                    fi.SetValue(asset, Load(n.GetValue<string>(), t));
                else if (et != null && typeof(Object).IsAssignableFrom(et) && n is JsonArray arr)
                {
                    IList list = t.IsArray ? Array.CreateInstance(et, arr.Count) : (IList)Activator.CreateInstance(t);
                    for (int i = 0; i < arr.Count; i++)
                    {
                        Object e = arr[i] != null && arr[i].GetValueKind() == JsonValueKind.String ? Load(arr[i].GetValue<string>(), et) : null;
                        if (t.IsArray) list[i] = e; else list.Add(e);
                    }
                    fi.SetValue(asset, list);
                }
            }
        }

        static bool IsArt(Type t)
        {
            return t == typeof(Sprite) || t == typeof(AudioClip) || t == typeof(Material) || typeof(Texture).IsAssignableFrom(t)
                || t == typeof(AnimationClip) || t.Name == "TMP_FontAsset" || t.Name == "Shader";
        }

        static Object Placeholder(string path, Type type)
        {
            string key = "art:" + path + ":" + type.Name;
            if (loaded.TryGetValue(key, out Object o)) return o;
            Object result = (Object)Activator.CreateInstance(type, true);
            result.name = Path.GetFileName(path);
            return loaded[key] = result;
        }

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static Object Load(string path, Type systemTypeInstance)
        {
            GameObject prefab = Prefab(path);
            if (prefab != null)
            {
                if (systemTypeInstance.IsAssignableFrom(typeof(GameObject))) return prefab;
                if (typeof(Component).IsAssignableFrom(systemTypeInstance)) return prefab.GetComponent(systemTypeInstance);
            }
            Object data = Data(path, systemTypeInstance);
            if (data != null) return data;
            // An art type with nothing at the path gives a blank placeholder named after the path,
            // cached per path and type. Unity's Resources.Load gives null for a path with no
            // asset.
            if (IsArt(systemTypeInstance)) return Placeholder(path, systemTypeInstance);
            return null;
        }

        public static T[] LoadAll<T>(string path) where T : Object { return LoadAll(path, typeof(T)).Cast<T>().ToArray(); }
        public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }
        public static Object[] LoadAll(string path, Type type)
        {
            string prefix = path.TrimEnd('/') + "/";
            List<Object> found = new List<Object>();
            foreach (string p in prefabBuilders.Keys.Where(k => k.StartsWith(prefix) || k == path).OrderBy(k => k, StringComparer.Ordinal))
            {
                Object o = Load(p, type);
                if (o != null && type.IsInstanceOfType(o)) found.Add(o);
            }
            string dir = Path.Combine(Root, path);
            if (Directory.Exists(dir))
            {
                foreach (string f in Directory.GetFiles(dir, "*.*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                {
                    string rel = Path.GetRelativePath(Root, f).Replace('\\', '/');
                    rel = rel.Substring(0, rel.Length - Path.GetExtension(rel).Length);
                    Object o = Data(rel, type);
                    if (o != null && type.IsInstanceOfType(o)) found.Add(o);
                }
            }
            // When nothing is found for an art type, one placeholder is returned here instead of
            // the empty array Unity returns.
            if (found.Count == 0 && IsArt(type)) found.Add(Placeholder(path, type));
            Array arr = Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; i++) arr.SetValue(found[i], i);
            return (Object[])arr;
        }

    }

    /// <summary>Public and [SerializeField] fields as JSON, with Vector2, Vector3 and Color as
    /// objects of their fields.</summary>
    public static class JsonUtility
    {
        public static string ToJson(object obj) { return ToJson(obj, false); }
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            return Write(obj, 0).ToJsonString(new JsonSerializerOptions { WriteIndented = prettyPrint });
        }

        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            // A ScriptableObject type gets a new instance here. Unity's JsonUtility.FromJson
            // refuses types derived from UnityEngine.Object and throws an ArgumentException, so
            // FromJsonOverwrite is the way to fill one there.
            object obj = typeof(ScriptableObject).IsAssignableFrom(type) ? ScriptableObject.CreateInstance(type) : Serialization.New(type);
            FromJsonOverwrite(json, obj);
            return obj;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            JsonNode node = JsonNode.Parse(json);
            if (!(node is JsonObject o)) throw new ArgumentException("JSON must represent an object type.");
            ReadInto(o, objectToOverwrite);
        }

        static JsonNode Write(object v, int depth)
        {
            if (v == null) return null;
            Type t = v.GetType();
            if (v is string s) return JsonValue.Create(s);
            if (v is bool b) return JsonValue.Create(b);
            if (t.IsEnum) return JsonValue.Create(Convert.ToInt32(v));
            if (v is float f) return JsonValue.Create(f);
            if (v is double d) return JsonValue.Create(d);
            if (t.IsPrimitive) return JsonValue.Create(Convert.ToInt64(v));
            if (v is Object uo) return new JsonObject { ["instanceID"] = uo.GetInstanceID() };
            if (v is IList list)
            {
                JsonArray arr = new JsonArray();
                foreach (object e in list) arr.Add(Write(e, depth + 1));
                return arr;
            }
            JsonObject obj = new JsonObject();
            if (depth > 10) return obj;
            foreach (FieldInfo fi in Serialization.Fields(t))
                if (!(t.Assembly == typeof(Object).Assembly && !fi.IsPublic)) obj[fi.Name] = Write(fi.GetValue(v), depth + 1);
            return obj;
        }

        static void ReadInto(JsonObject o, object target)
        {
            foreach (FieldInfo fi in Serialization.Fields(target.GetType()))
            {
                if (!o.TryGetPropertyValue(fi.Name, out JsonNode n) || typeof(Object).IsAssignableFrom(fi.FieldType)) continue;
                object existing = fi.GetValue(target);
                object value = Read(n, fi.FieldType, existing);
                fi.SetValue(target, value);
            }
        }

        static object Read(JsonNode n, Type t, object existing)
        {
            if (n == null) return t.IsValueType ? Activator.CreateInstance(t) : (t == typeof(string) ? "" : existing);
            if (t == typeof(string)) return n.GetValueKind() == JsonValueKind.String ? n.GetValue<string>() : n.ToJsonString();
            if (t == typeof(bool)) return n.GetValueKind() == JsonValueKind.True || n.GetValueKind() == JsonValueKind.Number && n.GetValue<double>() != 0;
            if (t.IsEnum) return Enum.ToObject(t, Convert.ToInt64(n.GetValue<double>()));
            if (t.IsPrimitive) return Convert.ChangeType(n.GetValue<double>(), t);
            if (typeof(Object).IsAssignableFrom(t)) return existing;
            if (t.IsArray || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                JsonArray arr = n as JsonArray ?? new JsonArray();
                IList list = t.IsArray ? Array.CreateInstance(et, arr.Count) : (IList)Activator.CreateInstance(t);
                for (int i = 0; i < arr.Count; i++)
                {
                    object e = Read(arr[i], et, null);
                    if (t.IsArray) list[i] = e; else list.Add(e);
                }
                return list;
            }
            object obj = existing ?? Serialization.New(t);
            if (n is JsonObject jo) ReadInto(jo, obj);
            return obj;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    internal class AsyncOperationScene : AsyncOperation
    {
        internal string scene;
        internal void Finish() { progress = 1; isDone = true; }
    }

    public static class SceneManager
    {
        internal static Scene active;

        public static Scene GetActiveScene() { return active; }
        public static void LoadScene(string sceneName) { World.pendingScene = sceneName; }
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            // The operation reports 0.9 from the start and moves to 1 only when Finish runs.
            // Unity's progress climbs from 0 as the scene loads.
            AsyncOperationScene op = new AsyncOperationScene { scene = sceneName, progress = 0.9f };
            World.pendingAsync.Add(op);
            return op;
        }
    }
}
