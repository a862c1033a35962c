// Stand-in for the Unity engine: the serializer's rules, as Instantiate and JsonUtility use them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Serialization
    {
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly Dictionary<Type, FieldInfo[]> cache = new Dictionary<Type, FieldInfo[]>();

        static bool IsEngine(Type t) { return t.Assembly == typeof(Object).Assembly; }

        /// <summary>The fields the serializer keeps: the engine's own state, and the scripts' public
        /// or [SerializeField] fields of a type it can hold.</summary>
        internal static FieldInfo[] Fields(Type type)
        {
            if (cache.TryGetValue(type, out FieldInfo[] fields)) return fields;
            List<FieldInfo> list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(All | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute))) continue;
                    if (IsEngine(t)) { list.Add(f); continue; }
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField))) continue;
                    if (Holdable(f.FieldType)) list.Add(f);
                }
            }
            return cache[type] = list.ToArray();
        }

        internal static bool Holdable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && Holdable(t.GetElementType());
            // Only the element type is checked, so a list or array whose elements are themselves
            // lists or arrays counts as holdable here. Unity's serializer keeps no nested lists or
            // jagged arrays and drops such fields.
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Holdable(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t.IsGenericType && !IsEngine(t)) return false;
            return t.IsDefined(typeof(SerializableAttribute)) || IsEngine(t);
        }

        static bool NeverNull(Type t)
        {
            if (t.IsArray || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return true;
            return t.IsClass && t != typeof(string) && !typeof(Object).IsAssignableFrom(t) && !t.IsAbstract
                && (t.IsDefined(typeof(SerializableAttribute)) || IsEngine(t) && t.GetConstructor(Type.EmptyTypes) != null);
        }

        internal static object New(Type t)
        {
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (t.GetConstructor(All, null, Type.EmptyTypes, null) != null) return Activator.CreateInstance(t, true);
            return RuntimeHelpers.GetUninitializedObject(t);
        }

        /// <summary>Leaves no serialized field of a class, list or array type null.</summary>
        internal static void FillNulls(object obj, int depth = 0)
        {
            if (obj == null || depth > 7) return;
            Type type = obj.GetType();
            if (IsEngine(type)) return;
            foreach (FieldInfo f in Fields(type))
            {
                if (!NeverNull(f.FieldType)) continue;
                object v = f.GetValue(obj);
                if (v == null) { v = New(f.FieldType); f.SetValue(obj, v); }
                if (!f.FieldType.IsArray && !(v is IList)) FillNulls(v, depth + 1);
            }
        }

        /// <summary>Copies a value as the serializer would: engine objects inside the copied set are
        /// remapped, others shared; [Serializable] objects, lists and arrays are copied.</summary>
        internal static object CopyValue(object v, Dictionary<Object, Object> map, int depth = 0)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out Object m) ? m : o;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is Delegate || depth > 10) return v;
            if (v is Array a)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(t);
                foreach (object e in (IList)v) list.Add(CopyValue(e, map, depth + 1));
                return list;
            }
            if (!t.IsValueType && !t.IsDefined(typeof(SerializableAttribute)) && !IsEngine(t)) return v;
            // A [Serializable] object is copied as its runtime type, so a derived instance stays
            // derived. Unity serializes by the field's declared type, so its copy comes back as
            // that type.
            object result = t.IsValueType ? v : New(t);
            if (!t.IsValueType || Fields(t).Any(f => !f.FieldType.IsPrimitive && !f.FieldType.IsEnum))
                CopyFields(v, result, map, depth + 1);
            return result;
        }

        internal static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth = 0)
        {
            foreach (FieldInfo f in Fields(from.GetType()))
                f.SetValue(to, CopyValue(f.GetValue(from), map, depth));
        }
    }

    internal static class Copy
    {
        internal static Object Instantiate(Object original, Vector3? position, Quaternion? rotation, Transform parent, bool worldSpace)
        {
            if ((object)original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                Object copy = (Object)Serialization.New(original.GetType());
                Serialization.CopyFields(original, copy, new Dictionary<Object, Object>());
                copy.name = original.name + "(Clone)";
                return copy;
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            List<GameObject> sources = World.Subtree(source).ToList();
            List<GameObject> clones = new List<GameObject>();
            foreach (GameObject s in sources)
            {
                GameObject c = new GameObject(true) { name = s.name, tag = s.tag, layer = s.layer, activeSelf = s.activeSelf };
                map[s] = c;
                clones.Add(c);
                foreach (Component sc in s.components)
                {
                    if (sc.destroyed) continue;
                    Component cc = (Component)Activator.CreateInstance(sc.GetType(), true);
                    cc.go = c;
                    c.components.Add(cc);
                    map[sc] = cc;
                    if (sc is Transform) c.transform = (Transform)cc;
                }
            }
            for (int i = 0; i < sources.Count; i++)
            {
                foreach (Component sc in sources[i].components)
                {
                    if (sc.destroyed) continue;
                    Component cc = (Component)map[sc];
                    Serialization.CopyFields(sc, cc, map);
                    if (sc is Transform st)
                    {
                        Transform ct = (Transform)cc;
                        ct.children = st.children.Where(x => !x.destroyed).Select(x => (Transform)map[x]).ToList();
                    }
                    Serialization.FillNulls(cc);
                }
            }
            GameObject root = clones[0];
            root.name = source.name + "(Clone)";
            Transform rt = root.transform;
            rt.m_Parent = null;
            World.objects.AddRange(clones);
            if (parent != null) rt.SetParent(parent, false);
            // With a parent and world space but no position, only the world position is kept, by
            // setting the local position. Rotation and scale stay as copied, while Unity keeps the
            // original's world rotation and scale as well.
            if (position.HasValue) { rt.position = position.Value; rt.rotation = rotation.Value; }
            else if (parent != null && worldSpace) { rt.localPosition = parent.InverseTransformPoint(source.transform.position); }
            if (!World.loading) Lifecycle.Awaken(clones.Where(g => g.activeInHierarchy).ToList());
            return map[original];
        }
    }
}
