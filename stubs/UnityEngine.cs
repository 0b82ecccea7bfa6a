// Stand-in for the Unity engine: only the members that the plug-in and the start call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    public class Object {
        public virtual string name { get; set; }
    }

    public class Component : Object {
        public GameObject gameObject;

        public Transform transform => gameObject.transform;

        public override string name => gameObject.name;
    }

    public class MonoBehaviour : Component {
    }

    public class Transform : Component, IEnumerable {
        internal readonly List<Transform> m_children = new List<Transform>();

        public IEnumerator GetEnumerator() {
            return m_children.GetEnumerator();
        }

        /// <summary>
        /// Only a direct child with exactly this name is matched here, while Unity's Find also
        /// follows slash-separated paths into deeper children.
        /// </summary>
        public Transform Find(string name) {
            return m_children.Find(x => x.name == name);
        }
    }

    public class GameObject : Object {
        private readonly List<Component> m_components = new List<Component>();

        public GameObject(string name) {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; }

        public bool activeSelf { get; private set; } = true;

        /// <summary>
        /// Only the flag changes here; Unity also calls OnEnable or OnDisable on the object's
        /// behaviours.
        /// </summary>
        public void SetActive(bool value) {
            activeSelf = value;
        }

        public Component AddComponent(Type type) {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            m_components.Add(component);
            return component;
        }

        public T AddComponent<T>() where T : Component {
            return (T)AddComponent(typeof(T));
        }

        public T GetComponent<T>() {
            return m_components.OfType<T>().FirstOrDefault();
        }

        // Calls the method, private too, on each component, as the engine calls Awake, Start and the rest.
        public void SendMessage(string methodName) {
            // Components without the method are skipped silently here, while Unity by default logs
            // an error when no component receives the message.
            foreach (var component in m_components.ToList()) {
                component.GetType()
                    .GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    ?.Invoke(component, null);
            }
        }
    }

    public static class Debug {
        public static void Log(object message) {
            Console.WriteLine(message);
        }
    }

    // Reads a bundle's text form: a line a GameObject, indented one space a level under its parent;
    // the first word its name ("-" first: inactive), the others its component types.
    public class AssetBundle {
        private readonly Dictionary<string, GameObject> m_assets = new Dictionary<string, GameObject>();

        public static AssetBundle LoadFromStream(Stream stream) {
            var bundle = new AssetBundle();
            var parents = new Dictionary<int, Transform>();
            using (var reader = new StreamReader(stream)) {
                string line;
                while ((line = reader.ReadLine()) != null) {
                    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    var depth = line.Length - line.TrimStart(' ').Length;
                    var name = words[0].TrimStart('-');
                    var go = new GameObject(depth == 0 ? Path.GetFileNameWithoutExtension(name) : name);
                    go.SetActive(!words[0].StartsWith("-"));
                    foreach (var type in words.Skip(1)) {
                        go.AddComponent(Type.GetType(type));
                    }
                    if (depth == 0) {
                        bundle.m_assets[name] = go;
                    } else {
                        parents[depth - 1].m_children.Add(go.transform);
                    }
                    parents[depth] = go.transform;
                }
            }
            return bundle;
        }

        public T LoadAsset<T>(string name) where T : Object {
            return m_assets.GetValueOrDefault(name) as T;
        }
    }
}
