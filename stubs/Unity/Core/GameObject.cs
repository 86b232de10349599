// Stand-in for the Unity engine: GameObject.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal int sceneHandle;
        private bool activeSelfField = true;
        private readonly Transform transformField;

        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool isStatic { get; set; }

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, 0)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, 0)
        {
            foreach (Type type in components)
            {
                AddComponent(type);
            }
        }

        internal GameObject(string name, int sceneHandle)
        {
            this.name = name;
            // Every object gets a RectTransform here, even one made outside any UI, whereas Unity
            // gives a plain GameObject an ordinary Transform and only UI objects a RectTransform.
            transformField = new RectTransform();
            transformField.owner = this;
            transformField.awoken = true;
            this.components.Add(transformField);
            this.sceneHandle = sceneHandle != 0 ? sceneHandle : SceneManager.ActiveHandle;
            EngineHost.Register(this);
        }

        public Transform transform
        {
            get { return transformField; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public Scene scene
        {
            get { return new Scene(transform.root.gameObject.sceneHandle); }
        }

        public bool activeSelf
        {
            get { return activeSelfField; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || !activeSelfField)
                {
                    return false;
                }
                Transform parent = transformField.parent;
                return parent == null || parent.gameObject.activeInHierarchy;
            }
        }

        public bool CompareTag(string tag)
        {
            return this.tag == tag;
        }

        public void SetActive(bool value)
        {
            // On a destroyed object this stub returns silently, whereas in Unity calling SetActive
            // on a destroyed GameObject throws MissingReferenceException.
            if (value == activeSelfField || destroyed)
            {
                return;
            }
            bool before = activeInHierarchy;
            activeSelfField = value;
            bool after = activeInHierarchy;
            if (before != after)
            {
                PropagateActive(after);
            }
        }

        internal void SetActiveSilently(bool value)
        {
            activeSelfField = value;
        }

        internal void PropagateActive(bool active)
        {
            foreach (Component c in components.ToArray())
            {
                if (active)
                {
                    c.Activate();
                }
                else
                {
                    c.Deactivate();
                }
            }
            foreach (Transform child in transformField.ChildList.ToArray())
            {
                if (child.gameObject.activeSelf)
                {
                    child.gameObject.PropagateActive(active);
                }
            }
        }

        internal void MoveToScene(int handle)
        {
            sceneHandle = handle;
            foreach (Transform child in transformField.ChildList)
            {
                child.gameObject.MoveToScene(handle);
            }
        }

        internal override void DestroyNow()
        {
            if (destroyed || destroying)
            {
                return;
            }
            destroying = true;
            foreach (Transform child in transformField.ChildList.ToArray())
            {
                child.gameObject.DestroyNow();
            }
            foreach (Component c in components.ToArray())
            {
                if (!(c is Transform))
                {
                    c.DestroyNow();
                }
            }
            transformField.DetachFromParent();
            transformField.destroyed = true;
            destroyed = true;
            EngineHost.Unregister(this);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            return AddComponents(new[] { componentType })[0];
        }

        internal Component[] AddComponents(Type[] componentTypes)
        {
            List<Component> added = new List<Component>();
            Component[] result = componentTypes.Select(t => CreateComponent(t, added)).ToArray();
            foreach (Component component in added)
            {
                Serialization.FillPlaceholders(component);
            }
            foreach (Component component in added)
            {
                if (activeInHierarchy)
                {
                    component.Activate();
                }
            }
            return result;
        }

        private Component CreateComponent(Type componentType, List<Component> added)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                return transformField;
            }
            foreach (RequireComponent require in componentType.GetCustomAttributes<RequireComponent>(true))
            {
                foreach (Type needed in new[] { require.m_Type0, require.m_Type1, require.m_Type2 })
                {
                    if (needed != null && !needed.IsAbstract && GetComponent(needed) == null)
                    {
                        CreateComponent(needed, added);
                    }
                }
            }
            Component component = AddComponentForCopy(componentType);
            added.Add(component);
            return component;
        }

        internal Component AddComponentForCopy(Type componentType)
        {
            Component component = (Component)Activator.CreateInstance(componentType, true);
            component.owner = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T t)
                {
                    return t;
                }
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            return components.FirstOrDefault(type.IsInstanceOfType);
        }

        public Component GetComponent(string type)
        {
            return components.FirstOrDefault(c => c.GetType().Name == type || c.GetType().FullName == type);
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>()
        {
            return components.OfType<T>().ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            results.AddRange(components.OfType<T>());
        }

        public Component[] GetComponents(Type type)
        {
            return components.Where(type.IsInstanceOfType).ToArray();
        }

        private IEnumerable<GameObject> SelfAndDescendants(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                yield break;
            }
            yield return this;
            foreach (Transform child in transformField.ChildList.ToArray())
            {
                foreach (GameObject go in child.gameObject.SelfAndDescendants(includeInactive))
                {
                    yield return go;
                }
            }
        }

        private IEnumerable<GameObject> SelfAndAncestors(bool includeInactive)
        {
            for (Transform t = transformField; t != null; t = t.parent)
            {
                if (includeInactive || t.gameObject.activeInHierarchy)
                {
                    yield return t.gameObject;
                }
            }
        }

        // The object itself, then the descendants that are active below it (all of them with includeInactive).
        private IEnumerable<GameObject> SelfAndActiveBelow(bool includeInactive)
        {
            yield return this;
            foreach (Transform child in transformField.ChildList.ToArray())
            {
                if (includeInactive || child.gameObject.activeSelf)
                {
                    foreach (GameObject go in child.gameObject.SelfAndActiveBelow(includeInactive))
                    {
                        yield return go;
                    }
                }
            }
        }

        // As in the engine, the object it is called on is searched even when it is inactive, and so are its children
        // that are active below it (a button's label is found while the button's panel is hidden).
        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            foreach (GameObject go in SelfAndActiveBelow(includeInactive))
            {
                T found = go.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default(T);
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public Component GetComponentInChildren(Type type, bool includeInactive = false)
        {
            return SelfAndActiveBelow(includeInactive).Select(go => go.GetComponent(type)).FirstOrDefault(c => c != null);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return SelfAndDescendants(includeInactive).SelectMany(go => go.components.OfType<T>()).ToArray();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponentsInChildren<T>(includeInactive));
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            return SelfAndDescendants(includeInactive).SelectMany(go => go.components.Where(type.IsInstanceOfType)).ToArray();
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            foreach (GameObject go in SelfAndAncestors(includeInactive))
            {
                T found = go.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default(T);
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            return SelfAndAncestors(includeInactive).SelectMany(go => go.components.OfType<T>()).ToArray();
        }

        /// <summary>
        /// A component that has no such method is silently skipped here, and so is a message that
        /// no component answers, whereas Unity's default SendMessage options log an error when
        /// nothing receives the message.
        /// </summary>
        public void SendMessage(string methodName)
        {
            foreach (Component c in components.ToArray())
            {
                MethodInfo info = Component.FindMessage(c.GetType(), methodName);
                info?.Invoke(c, null);
            }
        }

        public static GameObject Find(string name)
        {
            foreach (GameObject go in EngineHost.AllGameObjects())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                if (go.name == name || (name.Contains('/') && go.transform.PathEndsWith(name)))
                {
                    return go;
                }
            }
            return null;
        }

        public static GameObject FindWithTag(string tag)
        {
            return FindGameObjectWithTag(tag);
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            return FindGameObjectsWithTag(tag).FirstOrDefault();
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return EngineHost.AllGameObjects().Where(go => go.activeInHierarchy && go.tag == tag).ToArray();
        }
    }
}
