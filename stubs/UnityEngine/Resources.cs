// Stand-in for UnityEngine.Resources: loads Resources/<path>.json beside the program (stubs/, see README).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    // A ScriptableObject asset: { "type"?: "TypeName", "name"?: ..., field: value, ... }.
    // A prefab (GameObject): { "name", "position"?, "rotation"?, "localScale"?, "components": [ { "type", field: value } ],
    // "children": [ same shape ] }. A field holding an asset names its path; other art missing on disk comes back blank.
    public static class Resources
    {
        static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();
        static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (typeof(Component).IsAssignableFrom(systemTypeInstance))
                return (Load(path, typeof(GameObject)) as GameObject)?.GetComponent(systemTypeInstance);
            if (s_Cache.TryGetValue(path, out var cached)) return cached;
            var file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json");
            if (!File.Exists(file))
            {
                if (typeof(GameObject).IsAssignableFrom(systemTypeInstance) || typeof(ScriptableObject).IsAssignableFrom(systemTypeInstance)
                    || systemTypeInstance.IsAbstract)
                    return null;
                // A missing file gives a blank, cached object of the requested type here, where
                // Unity's Resources.Load returns null.
                var blank = (Object)Activator.CreateInstance(systemTypeInstance, true);
                blank.name = Path.GetFileName(path);
                return s_Cache[path] = blank;
            }
            using var doc = JsonDocument.Parse(File.ReadAllText(file), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true });
            var json = doc.RootElement;
            if (typeof(GameObject).IsAssignableFrom(systemTypeInstance))
            {
                var go = new GameObject(Path.GetFileName(path)) { m_IsAsset = true };
                s_Cache[path] = go;
                FillGameObject(go, json);
                return go;
            }
            var type = json.TryGetProperty("type", out var t) ? FindType(t.GetString()) : systemTypeInstance;
            var obj = (Object)Activator.CreateInstance(type, true);
            obj.name = Path.GetFileName(path);
            s_Cache[path] = obj;
            Fill(obj, json);
            if (obj is ScriptableObject) Object.CallAwake(obj);
            return obj;
        }

        static void FillGameObject(GameObject go, JsonElement json)
        {
            var tr = go.transform;
            foreach (var p in json.EnumerateObject())
            {
                switch (p.Name)
                {
                    case "name": go.name = p.Value.GetString(); break;
                    case "position": tr.localPosition = (Vector3)Convert(p.Value, typeof(Vector3)); break;
                    case "rotation": tr.localRotation = (Quaternion)Convert(p.Value, typeof(Quaternion)); break;
                    case "localScale": tr.localScale = (Vector3)Convert(p.Value, typeof(Vector3)); break;
                    case "tag": go.tag = p.Value.GetString(); break;
                    case "active": go.SetActive(p.Value.GetBoolean()); break;
                    case "components":
                        foreach (var c in p.Value.EnumerateArray())
                            Fill(go.AddComponent(FindType(c.GetProperty("type").GetString())), c);
                        break;
                    case "children":
                        foreach (var c in p.Value.EnumerateArray())
                        {
                            var child = new GameObject("GameObject") { m_IsAsset = true };
                            child.transform.SetParent(tr, false);
                            FillGameObject(child, c);
                        }
                        break;
                    default: throw new InvalidOperationException($"Resources: unknown prefab key '{p.Name}'");
                }
            }
        }

        // Sets fields by name (public or [SerializeField]); "type" selects the type, "name" sets Object.name.
        static void Fill(object target, JsonElement json)
        {
            var type = target.GetType();
            foreach (var p in json.EnumerateObject())
            {
                if (p.Name == "type") continue;
                if (p.Name == "name" && target is Object o && !(target is Component)) { o.name = p.Value.GetString(); continue; }
                FieldInfo f = null;
                for (var t = type; t != null && f == null; t = t.BaseType)
                {
                    f = t.GetField(p.Name, Fields | BindingFlags.DeclaredOnly);
                    // Public fields marked [NonSerialized] are still accepted here, though Unity
                    // does not serialize them.
                    if (f != null && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) f = null;
                }
                // An unknown key throws here, while Unity's deserializer ignores data for fields
                // it does not find.
                if (f == null) throw new InvalidOperationException($"Resources: {type.FullName} has no serialized field '{p.Name}'");
                f.SetValue(target, Convert(p.Value, f.FieldType));
            }
        }

        static readonly string[] s_Xyzw = { "x", "y", "z", "w" }, s_Rgba = { "r", "g", "b", "a" };

        static object Convert(JsonElement v, Type type)
        {
            if (v.ValueKind == JsonValueKind.Null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (typeof(Object).IsAssignableFrom(type))
            {
                if (v.ValueKind == JsonValueKind.Object && typeof(ScriptableObject).IsAssignableFrom(type))
                {
                    var so = Activator.CreateInstance(v.TryGetProperty("type", out var tn) ? FindType(tn.GetString()) : type, true);
                    Fill(so, v);
                    Object.CallAwake(so);
                    return so;
                }
                return Load(v.GetString(), type);
            }
            if (type == typeof(string)) return v.GetString();
            if (type == typeof(bool)) return v.GetBoolean();
            if (type.IsEnum)
                return v.ValueKind == JsonValueKind.String ? Enum.Parse(type, v.GetString(), true) : Enum.ToObject(type, v.GetInt64());
            if (type.IsPrimitive || type == typeof(decimal)) return System.Convert.ChangeType(v.GetDouble(), type);
            if (v.ValueKind == JsonValueKind.Array)
            {
                if (type.IsArray || type.IsGenericType)
                {
                    var elem = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                    var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elem));
                    foreach (var e in v.EnumerateArray()) list.Add(Convert(e, elem));
                    if (!type.IsArray) return list;
                    var arr = Array.CreateInstance(elem, list.Count);
                    list.CopyTo(arr, 0);
                    return arr;
                }
                // A vector, quaternion or colour given as [x, y, z(, w)].
                var names = type.GetField("x") != null ? s_Xyzw : type.GetField("r") != null ? s_Rgba : null;
                if (names == null && type.GetField("value") is FieldInfo vf)
                {
                    var boxed = Activator.CreateInstance(type);
                    vf.SetValue(boxed, Convert(v, vf.FieldType));
                    return boxed;
                }
                var vec = type == typeof(Color) ? Color.black : Activator.CreateInstance(type);
                int i = 0;
                foreach (var e in v.EnumerateArray())
                {
                    var f = type.GetField(names[i++]);
                    f.SetValue(vec, Convert(e, f.FieldType));
                }
                return vec;
            }
            if (type.GetField("x") == null && type.GetField("value") is FieldInfo qf && qf.FieldType.GetField("x") != null)
            {
                var boxed = Activator.CreateInstance(type);
                qf.SetValue(boxed, Convert(v, qf.FieldType));
                return boxed;
            }
            var obj = type == typeof(Color) ? Color.black : Activator.CreateInstance(type, true);
            Fill(obj, v);
            return obj;
        }

        // Finds a type by full name, else by short name, across the loaded assemblies.
        static Type FindType(string name)
        {
            if (s_Types.TryGetValue(name, out var found)) return found;
            Type byShortName = null;
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = asm.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types; }
                foreach (var t in types)
                {
                    if (t == null) continue;
                    if (t.FullName == name) return s_Types[name] = t;
                    if (t.Name == name && byShortName == null) byShortName = t;
                }
            }
            return s_Types[name] = byShortName ?? throw new InvalidOperationException($"Resources: no type named '{name}'");
        }
    }
}
