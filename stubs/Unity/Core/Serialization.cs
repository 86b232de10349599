// Stand-in for the Unity engine: serialized fields (blank placeholders for what a scene would fill) and Instantiate's copy.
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
        private const int MaxDepth = 3;
        private static int depth;
        private static readonly Dictionary<Type, FieldInfo[]> serializedFields = new Dictionary<Type, FieldInfo[]>();
        private static readonly Dictionary<Type, FieldInfo[]> allFields = new Dictionary<Type, FieldInfo[]>();
        private static readonly Dictionary<Type, Type> concreteTypes = new Dictionary<Type, Type>();

        private static bool IsEngineBase(Type t)
        {
            return t == null || t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour)
                || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject);
        }

        internal static bool IsEngineType(Type t)
        {
            return t.Assembly == typeof(Object).Assembly;
        }

        internal static FieldInfo[] AllFields(Type type)
        {
            lock (allFields)
            {
                if (!allFields.TryGetValue(type, out FieldInfo[] fields))
                {
                    List<FieldInfo> list = new List<FieldInfo>();
                    for (Type t = type; !IsEngineBase(t); t = t.BaseType)
                    {
                        list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                            .Where(f => !f.IsInitOnly));
                    }
                    fields = list.ToArray();
                    allFields[type] = fields;
                }
                return fields;
            }
        }

        internal static FieldInfo[] SerializedFields(Type type)
        {
            lock (serializedFields)
            {
                if (!serializedFields.TryGetValue(type, out FieldInfo[] fields))
                {
                    // A public field counts here whatever its type, unlike Unity, which serializes
                    // a public field only if its type is one it supports (a public Dictionary
                    // field, for one, is not serialized there); Cloner.CopyFields then copies
                    // every field this list returns.
                    fields = AllFields(type).Where(f => (f.IsPublic && !f.IsDefined(typeof(NonSerializedAttribute), false)) || f.IsDefined(typeof(SerializeField), true)).ToArray();
                    serializedFields[type] = fields;
                }
                return fields;
            }
        }

        private static Type Concrete(Type type)
        {
            if (!type.IsAbstract && !type.IsInterface)
            {
                return type;
            }
            lock (concreteTypes)
            {
                if (!concreteTypes.TryGetValue(type, out Type found))
                {
                    found = AppDomain.CurrentDomain.GetAssemblies()
                        .SelectMany(a =>
                        {
                            try
                            {
                                return a.GetTypes();
                            }
                            catch (ReflectionTypeLoadException e)
                            {
                                return e.Types.Where(t => t != null);
                            }
                        })
                        .Where(t => type.IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface && !t.ContainsGenericParameters)
                        .OrderBy(t => t.FullName, StringComparer.Ordinal)
                        .FirstOrDefault();
                    concreteTypes[type] = found;
                }
                return found;
            }
        }

        private static bool IsList(Type t)
        {
            return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        }

        private static bool IsSerializableClass(Type t)
        {
            return t.IsClass && !t.IsAbstract && t != typeof(string) && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t)
                && !typeof(Object).IsAssignableFrom(t) && !t.ContainsGenericParameters && t.GetConstructor(Type.EmptyTypes) != null;
        }

        private static bool IsSerializableStruct(Type t)
        {
            return t.IsValueType && !t.IsPrimitive && !t.IsEnum && t.IsDefined(typeof(SerializableAttribute), false) && !IsEngineType(t) && t.Assembly != typeof(object).Assembly;
        }

        public static void FillPlaceholders(object target)
        {
            Component owner = target as Component;
            // Each field of one owner gets its own object (alt1Button and alt2Button are two buttons)
            HashSet<Object> used = new HashSet<Object>(SerializedFields(target.GetType()).Select(f => f.GetValue(target)).OfType<Object>().Where(o => o));
            depth++;
            try
            {
                foreach (FieldInfo field in SerializedFields(target.GetType()))
                {
                    object value = field.GetValue(target);
                    if (owner != null && IsSerializableStruct(field.FieldType))
                    {
                        // A serialized struct's arrays of objects, keyed "Component.field.field" in the scene arrays
                        foreach (FieldInfo inner in SerializedFields(field.FieldType).Where(f => f.FieldType.IsArray && f.GetValue(value) == null))
                        {
                            Type element = inner.FieldType.GetElementType();
                            int length = 0;
                            if (typeof(Object).IsAssignableFrom(element))
                            {
                                EngineHost.SceneArrays.TryGetValue(owner.GetType().Name + "." + field.Name + "." + inner.Name, out length);
                            }
                            Array array = Array.CreateInstance(element, length);
                            for (int i = 0; i < length; i++)
                            {
                                Object made = MakePlaceholder(element, field.Name, owner, used);
                                array.SetValue(made, i);
                                used.Add(made);
                            }
                            inner.SetValue(value, array);
                        }
                        field.SetValue(target, value);
                        continue;
                    }
                    if (value != null && !(value is Object o && !o))
                    {
                        continue;
                    }
                    if (owner != null && EngineHost.SceneValues.TryGetValue(owner.GetType().Name + "." + field.Name, out object sceneValue))
                    {
                        field.SetValue(target, sceneValue);
                        continue;
                    }
                    Type ft = field.FieldType;
                    if (ft.IsArray)
                    {
                        int length = 0;
                        string[] texts = null;
                        if (owner != null && typeof(Object).IsAssignableFrom(ft.GetElementType()))
                        {
                            EngineHost.SceneArrays.TryGetValue(owner.GetType().Name + "." + field.Name, out length);
                            if (EngineHost.SceneTexts.TryGetValue(owner.GetType().Name + "." + field.Name, out texts))
                            {
                                length = texts.Length;
                            }
                        }
                        Array array = Array.CreateInstance(ft.GetElementType(), length);
                        for (int i = 0; i < length; i++)
                        {
                            Object element = texts != null && ft.GetElementType() == typeof(TextAsset)
                                ? new TextAsset(texts[i]) { name = field.Name }
                                : MakePlaceholder(ft.GetElementType(), field.Name, owner, used);
                            array.SetValue(element, i);
                            used.Add(element);
                            UI.Text label = texts != null ? (element as Component)?.GetComponentInChildren<UI.Text>(true) : null;
                            if (label != null)
                            {
                                label.text = texts[i];
                            }
                        }
                        field.SetValue(target, array);
                    }
                    else if (IsList(ft))
                    {
                        field.SetValue(target, Activator.CreateInstance(ft));
                    }
                    else if (typeof(Object).IsAssignableFrom(ft))
                    {
                        // An empty reference field gets an object made here or found in the scene,
                        // whereas Unity leaves a serialized reference field that no scene data
                        // assigns equal to null.
                        if (depth <= MaxDepth)
                        {
                            Object made = MakePlaceholder(ft, field.Name, owner, used);
                            field.SetValue(target, made);
                            if (made != null)
                            {
                                used.Add(made);
                            }
                        }
                    }
                    else if (IsSerializableClass(ft))
                    {
                        field.SetValue(target, Activator.CreateInstance(ft));
                    }
                }
            }
            finally
            {
                depth--;
            }
        }

        private static bool IsWidget(Type type)
        {
            string ns = type.Namespace ?? "";
            return ns == "TMPro" || ns == "UnityEngine.UI" || ns.StartsWith("UnityEngine.UI.", StringComparison.Ordinal);
        }

        private static Object MakePlaceholder(Type type, string name, Component owner, HashSet<Object> used)
        {
            if (type == typeof(Object))
            {
                return null;
            }
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                // A scene may name the field's component type (one derived from the declared type) among its prefab's components.
                Type[] named = null;
                bool hasNamed = owner != null && EngineHost.Prefabs.TryGetValue(owner.GetType().Name + "." + name, out named);
                Type concrete = type == typeof(GameObject) ? type
                    : (hasNamed ? named.FirstOrDefault(t => t != type && type.IsAssignableFrom(t) && !t.IsAbstract) : null) ?? Concrete(type);
                if (concrete == null)
                {
                    return null;
                }
                if (owner != null && !typeof(Transform).IsAssignableFrom(concrete))
                {
                    // The scene's one object of that type: on the owner, above it, or elsewhere under the same root.
                    Component existing = null;
                    Type lookup = hasNamed && named.Contains(concrete) ? concrete : type;
                    // A scene root's own widgets (a panel's background) are not the ones its fields name.
                    for (Transform t = owner.transform; t != null && existing == null && !(t.parent == null && IsWidget(concrete)); t = t.parent)
                    {
                        existing = t.gameObject.GetComponents(lookup).FirstOrDefault(c => c != owner && !used.Contains(c));
                    }
                    // A scene's widgets (buttons, fields, texts, images) are each their own object.
                    if (!IsWidget(concrete))
                    {
                        existing = existing ?? owner.transform.root.gameObject.GetComponentsInChildren(lookup, true).FirstOrDefault(c => c != owner && !used.Contains(c));
                    }
                    if (existing != null)
                    {
                        return existing;
                    }
                }
                Transform parent = owner != null && owner.gameObject != null ? owner.transform : null;
                if (parent != null && type != typeof(GameObject) && IsWidget(concrete))
                {
                    // A scene lays out each control in a row of its own: hiding a control's parent hides that row, not the panel.
                    GameObject row = new GameObject(name + "Row");
                    row.transform.SetParent(parent, false);
                    parent = row.transform;
                }
                string key = owner != null ? owner.GetType().Name + "." + name : null;
                GameObject go = new GameObject(key != null && EngineHost.SceneNames.TryGetValue(key, out string sceneName) ? sceneName : name);
                if (parent != null)
                {
                    go.transform.SetParent(parent, false);
                }
                if (key != null && EngineHost.ScenePositions.TryGetValue(key, out Vector3 position))
                {
                    go.transform.localPosition = position;
                }
                if (type == typeof(GameObject))
                {
                    if (owner != null && EngineHost.Prefabs.TryGetValue(owner.GetType().Name + "." + name, out Type[] prefab))
                    {
                        go.AddComponents(prefab);
                    }
                    AddPrefabChildren(go, owner, name);
                    return go;
                }
                if (typeof(Transform).IsAssignableFrom(concrete))
                {
                    return go.transform;
                }
                Component component = go.AddComponent(concrete);
                if (component is UI.Button)
                {
                    // A scene's button carries its label on a child object: hiding the label leaves the button shown.
                    GameObject label = new GameObject("Text");
                    label.transform.SetParent(go.transform, false);
                    label.AddComponent<UI.Text>();
                    if (key != null && EngineHost.SceneListeners.TryGetValue(key, out string method))
                    {
                        ((UI.Button)component).onClick.AddListener(() => owner.SendEngineMessage(method));
                    }
                }
                if (hasNamed)
                {
                    go.AddComponents(named.Where(t => t != concrete).ToArray());
                }
                AddPrefabChildren(go, owner, name);
                return component;
            }
            return CreateAsset(type, name);
        }

        // Entries keyed "Component.field/Child" are child objects of that field's object, with their components.
        private static void AddPrefabChildren(GameObject go, Component owner, string name)
        {
            if (owner == null)
            {
                return;
            }
            string prefix = owner.GetType().Name + "." + name + "/";
            foreach (KeyValuePair<string, Type[]> entry in EngineHost.Prefabs.Where(e => e.Key.StartsWith(prefix, StringComparison.Ordinal)).ToArray())
            {
                GameObject child = new GameObject(entry.Key.Substring(prefix.Length));
                child.transform.SetParent(go.transform, false);
                child.AddComponents(entry.Value);
            }
        }

        public static Object CreateAsset(Type type, string name)
        {
            Type concrete = Concrete(type);
            if (concrete == null)
            {
                return null;
            }
            Object asset;
            if (typeof(ScriptableObject).IsAssignableFrom(concrete))
            {
                asset = ScriptableObject.CreateInstance(concrete);
            }
            else if (concrete.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                asset = (Object)Activator.CreateInstance(concrete, true);
            }
            else
            {
                asset = (Object)RuntimeHelpers.GetUninitializedObject(concrete);
                asset.AssignNewId();
            }
            asset.name = name;
            depth++;
            try
            {
                if (depth <= MaxDepth)
                {
                    FillPlaceholders(asset);
                }
            }
            finally
            {
                depth--;
            }
            return asset;
        }
    }

    internal static class Cloner
    {
        public static Object Clone(Object original, Transform parent, bool worldPositionStays, Tuple<Vector3, Quaternion> placement)
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject sourceGo = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceGo == null)
            {
                Object asset = original.CloneAsset();
                asset.name = original.name + "(Clone)";
                return asset;
            }
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            List<(Component, Component)> pairs = new List<(Component, Component)>();
            GameObject copy = CopyHierarchy(sourceGo, map, pairs);
            foreach (var (src, dst) in pairs)
            {
                CopyFields(src, dst, map);
            }
            copy.name = sourceGo.name + "(Clone)";
            if (parent != null)
            {
                copy.transform.AttachSilently(parent);
            }
            if (placement != null)
            {
                copy.transform.position = placement.Item1;
                copy.transform.rotation = placement.Item2;
            }
            else if (parent != null && worldPositionStays)
            {
                copy.transform.position = sourceGo.transform.position;
                copy.transform.rotation = sourceGo.transform.rotation;
            }
            if (copy.activeInHierarchy)
            {
                copy.PropagateActive(true);
            }
            return (Object)map[original];
        }

        private static GameObject CopyHierarchy(GameObject src, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            GameObject dst = new GameObject(src.name);
            dst.tag = src.tag;
            dst.layer = src.layer;
            dst.SetActiveSilently(src.activeSelf);
            map[src] = dst;
            map[src.transform] = dst.transform;
            Transform st = src.transform;
            Transform dt = dst.transform;
            dt.localPosition = st.localPosition;
            dt.localRotation = st.localRotation;
            dt.localScale = st.localScale;
            if (st is RectTransform sr && dt is RectTransform dr)
            {
                dr.anchorMin = sr.anchorMin;
                dr.anchorMax = sr.anchorMax;
                dr.pivot = sr.pivot;
                dr.sizeDelta = sr.sizeDelta;
            }
            foreach (Component c in src.components.ToArray())
            {
                if (c is Transform)
                {
                    continue;
                }
                Component copy = dst.AddComponentForCopy(c.GetType());
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (Transform child in st.ChildList.ToArray())
            {
                GameObject childCopy = CopyHierarchy(child.gameObject, map, pairs);
                childCopy.transform.AttachSilently(dt);
            }
            return dst;
        }

        private static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            FieldInfo[] serialized = Serialization.SerializedFields(src.GetType());
            foreach (FieldInfo field in Serialization.AllFields(src.GetType()))
            {
                if (!Serialization.IsEngineType(field.DeclaringType) && Array.IndexOf(serialized, field) < 0)
                {
                    continue;
                }
                object value = field.GetValue(src);
                if (value is Delegate)
                {
                    continue;
                }
                if (value != null && !(value is Object) && value.GetType().IsClass && Serialization.IsEngineType(value.GetType()))
                {
                    if (field.GetValue(dst) == null && value.GetType().GetConstructor(Type.EmptyTypes) != null)
                    {
                        field.SetValue(dst, Activator.CreateInstance(value.GetType()));
                    }
                    continue;
                }
                field.SetValue(dst, CopyValue(value, map, 0));
            }
            if (src is Behaviour sb && dst is Behaviour db)
            {
                db.enabled = sb.enabled;
            }
        }

        private static object CopyValue(object value, Dictionary<object, object> map, int level)
        {
            switch (value)
            {
                // A null field stays null in the copy, unlike Unity, which serializes a field of a
                // [Serializable] class type by value and so gives the copy a new instance even
                // where the original's field is null.
                case null:
                    return null;
                case string _:
                    return value;
                case Object o:
                    return map.TryGetValue(o, out object mapped) ? mapped : o;
                case Array array:
                    Array newArray = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++)
                    {
                        newArray.SetValue(CopyValue(array.GetValue(i), map, level + 1), i);
                    }
                    return newArray;
            }
            Type type = value.GetType();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    list.Add(CopyValue(item, map, level + 1));
                }
                return list;
            }
            // From nesting level 5 down, a [Serializable] object is not copied and the copy shares
            // the original's instance, whereas Unity copies serialized class nesting by value to a
            // deeper limit of ten levels.
            if (type.IsClass && type.IsDefined(typeof(SerializableAttribute), false) && level < 5 && !typeof(Delegate).IsAssignableFrom(type) && !Serialization.IsEngineType(type)
                && type.Assembly != typeof(object).Assembly)
            {
                object copy = RuntimeHelpers.GetUninitializedObject(type);
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    // Every instance field is copied, private and [NonSerialized] ones included,
                    // into an object made without running a constructor, whereas Unity's copy
                    // carries only serialized fields and leaves the others as the class's
                    // constructor and field initializers set them.
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        f.SetValue(copy, CopyValue(f.GetValue(value), map, level + 1));
                    }
                }
                return copy;
            }
            // Any other class value, such as a Dictionary held in a public field, is shared by
            // reference between original and copy, unlike Unity, which does not serialize such a
            // field and so leaves the copy's field at its initial value.
            return value;
        }
    }
}
