// Stand-in for the Unity engine's GameObject: components, activation (with OnEnable/OnDisable), Find by name/path,
// component lookups in children/parents and SendMessage.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform transformRef;
        internal bool activeSelfFlag = true;
        internal bool isPrefabRoot;
        internal bool dontDestroy;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            objectName = name ?? string.Empty;
            EngineHost.AttachTransform(this, new Transform(), null);
        }

        // Used by cloning: the transform is attached by the caller.
        internal GameObject(bool bare)
        {
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public Transform transform
        {
            get { return transformRef; }
        }

        /// <summary>
        /// Any string is accepted as a tag here, unlike Unity, which throws when the tag is not
        /// defined in the project.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool activeSelf
        {
            get { return activeSelfFlag; }
        }

        public bool activeInHierarchy
        {
            get
            {
                // Prefab parts (like Unity's prefab assets) are never active in a hierarchy.
                for (Transform t = transformRef; t != null; t = t.parentRef)
                {
                    if (!t.gameObjectRef.activeSelfFlag || (t.parentRef == null && t.gameObjectRef.isPrefabRoot))
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        // Unity 4.x shortcut kept for the game's code.
        public Renderer renderer
        {
            get { return GetComponent<Renderer>(); }
        }

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value)
            {
                return;
            }
            bool before = activeInHierarchy;
            activeSelfFlag = value;
            bool after = activeInHierarchy;
            if (before != after)
            {
                EngineHost.ActiveChanged(this, after);
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            return EngineHost.AddComponent(this, componentType);
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T && !c.destroyed)
                {
                    return (T)(object)c;
                }
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c) && !c.destroyed)
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> result = new List<T>();
            Collect(this, result, false, false);
            return result.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            List<T> result = new List<T>();
            Collect(this, result, true, includeInactive);
            return result.Count > 0 ? result[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> result = new List<T>();
            Collect(this, result, true, includeInactive);
            return result.ToArray();
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transformRef; t != null; t = t.parentRef)
            {
                GameObject go = t.gameObjectRef;
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                T found = go.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default(T);
        }

        static void Collect<T>(GameObject go, List<T> result, bool recurse, bool includeInactive)
        {
            if (!includeInactive && recurse && !go.activeInHierarchy)
            {
                return;
            }
            foreach (Component c in go.components)
            {
                if (c is T && !c.destroyed)
                {
                    result.Add((T)(object)c);
                }
            }
            if (!recurse)
            {
                return;
            }
            foreach (Transform child in go.transformRef.children)
            {
                Collect(child.gameObjectRef, result, true, includeInactive);
            }
        }

        // Calls the named method (no parameter or one parameter) on every MonoBehaviour of this object.
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.DontRequireReceiver)
        {
            // The default option here is DontRequireReceiver, unlike Unity, whose default is
            // RequireReceiver, so in Unity a message that no component handles logs an error
            // unless the caller opts out.
            bool received = false;
            if (activeInHierarchy)
            {
                foreach (Component c in components.ToArray())
                {
                    if (c is MonoBehaviour && !c.destroyed && EngineHost.InvokeByName(c, methodName, value))
                    {
                        received = true;
                    }
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        public static GameObject Find(string name)
        {
            return EngineHost.FindGameObject(name);
        }
    }
}
