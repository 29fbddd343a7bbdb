// Engine stand-in: the base of every engine object: names, copies, destruction and "destroyed equals null".
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.StandIn;

namespace UnityEngine
{
    /// <summary>Base class of everything the engine holds. A destroyed object compares equal to null.</summary>
    public class Object
    {
        private string m_Name;
        [NonSerialized] internal bool m_Destroyed;

        /// <summary>The object's name; a component shares its game object's.</summary>
        public string name
        {
            get
            {
                Component c = this as Component;
                if (c != null && c.m_GameObject is GameObject go) return go.name;
                return m_Name ?? string.Empty;
            }
            set
            {
                Component c = this as Component;
                if (c != null && c.m_GameObject is GameObject go) go.name = value;
                else m_Name = value;
            }
        }

        public override string ToString() => name + " (" + GetType().FullName + ")";
        public override bool Equals(object other) => other is Object o ? this == o : (other == null && IsNull(this));
        public override int GetHashCode() => base.GetHashCode();

        internal static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_Destroyed;

        public static implicit operator bool(Object exists) => !IsNull(exists);

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = IsNull(x), yNull = IsNull(y);
            if (xNull || yNull) return xNull && yNull;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        // ---- Copies ----

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Clone(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Clone(original, parent, true, position, rotation);

        private static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            var map = new Dictionary<Object, Object>();
            if (source == null)
            {
                Object copy = NewOfType(original.GetType());
                CopyFields(original, copy, map, 0);
                copy.m_Name = original.name + "(Clone)";
                return copy;
            }

            GameObject clone = source.CloneTree(map);
            foreach (KeyValuePair<Object, Object> pair in map)
                if (!(pair.Key is GameObject) && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, map, 0);
            clone.name = source.name + "(Clone)";

            Transform t = clone.transform, st = source.transform;
            bool keepLocal = parent != null && !worldSpace && position == null;
            t.SetLocal(keepLocal ? st.localPosition : st.position, keepLocal ? st.localRotation : st.rotation, st.localScale);
            clone.AttachToScene(parent == null ? SceneManagement.SceneManager.ActiveHandle : parent.gameObject.m_Scene);
            if (parent != null) t.SetParent(parent, !keepLocal);
            if (position != null)
            {
                t.position = position.Value;
                t.rotation = rotation.Value;
            }
            clone.RefreshTree();
            return map[original];
        }

        internal static Object NewOfType(Type type) => (Object)Activator.CreateInstance(type, true);

        /// <summary>Copies an object's state as the engine's serializer does: an engine type's state (not its
        /// [NonSerialized] life-cycle fields nor events), and a script's serialized fields (public or
        /// [SerializeField]); its other fields keep what a new instance gets. References to objects inside
        /// the copied tree point at their copies.</summary>
        internal static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth)
        {
            for (Type type = from.GetType(); type != null && type != typeof(Object); type = type.BaseType)
            {
                bool engineType = type.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (engineType)
                    {
                        if (!f.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(f.FieldType)) f.SetValue(to, CopyEngineValue(f.GetValue(from), map));
                    }
                    else if (IsSerialized(f)) f.SetValue(to, CopyValue(f.GetValue(from), map, depth));
                }
            }
        }

        private static bool IsSerialized(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsNotSerialized) return false;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) return false;
            return IsSerializableType(f.FieldType);
        }

        private static bool IsSerializableType(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            return t.IsSerializable && !t.IsGenericType && !typeof(Delegate).IsAssignableFrom(t) && !t.IsInterface && !t.IsAbstract;
        }

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            return value is Object o && map.TryGetValue(o, out Object copy) ? copy : value;
        }

        /// <summary>An engine field's value: its own array or list, references remapped.</summary>
        private static object CopyEngineValue(object value, Dictionary<Object, Object> map)
        {
            if (value is Array array && array.Rank == 1)
            {
                Array copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list) copy.Add(Remap(item, map));
                return copy;
            }
            return Remap(value, map);
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            // A null field of a serializable class type stays null in the copy; Unity's serializer
            // gives the copy a new default instance.
            if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum) return value;
            if (value is Object) return Remap(value, map);
            if (value is Array array)
            {
                Array copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(CopyValue(copy.GetValue(i), map, depth), i);
                return copy;
            }
            if (value is IList list)
            {
                IList copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list) copy.Add(CopyValue(item, map, depth));
                return copy;
            }
            Type type = value.GetType();
            if (type.Assembly == typeof(Object).Assembly && type.IsValueType) return value;
            if (depth >= 7) return null;
            object nested = type.IsValueType ? Activator.CreateInstance(type) : Activator.CreateInstance(type, true);
            CopyFields(value, nested, map, depth + 1);
            return nested;
        }

        // ---- Destruction ----

        /// <summary>Destroys the object at the end of this frame, or after t seconds.</summary>
        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            EngineLoop.ScheduleDestroy(obj, Time.time + Math.Max(0f, t));
        }

        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj)) return;
            EngineLoop.DestroyNow(obj);
        }

        /// <summary>Keeps a root game object (and its tree) when a scene is loaded.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (IsNull(go)) return;
            if (go.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            go.AttachToScene(SceneManagement.SceneManager.DontDestroyHandle);
        }

        /// <summary>Every live object of type T in the loaded scenes whose game object is active.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = new List<T>();
            foreach (GameObject go in EngineLoop.SceneObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (go is T self) found.Add(self);
                foreach (Component c in go.m_Components)
                    if (c is T t && !c.m_Destroyed) found.Add(t);
            }
            return found.ToArray();
        }
    }
}
