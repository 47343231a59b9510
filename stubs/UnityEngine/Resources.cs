// Stand-in for Unity's Resources folder and prefabs (UnityEngine). Assets are files under
// src/Resources, copied beside the build. A prefab is a plain-text layout (*.layout), one line each:
//   component TYPE            a component on the object
//   child NAME TYPE...        a plain child object holding these components
//   field NAME                a [SerializeField] of a component here, filled with a child holding
//                             the field's type
//   field NAME COUNT          an array field, filled with COUNT such children
//   field NAME PATH           filled with a child built from another layout (a nested prefab)
//   field NAME asset PATH     filled with the prefab at PATH itself (for Instantiate)
//   active false              the object is built inactive
// Other files load as TextAsset. Lookups ignore case, as Unity's do.
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Resources
    {
        private static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object => Load(path) as T;

        public static Object Load(string path)
        {
            string file = Directory.EnumerateFiles(Root, "*", SearchOption.AllDirectories).FirstOrDefault(f =>
                string.Equals(Path.ChangeExtension(Path.GetRelativePath(Root, f), null).Replace('\\', '/'), path, StringComparison.OrdinalIgnoreCase));
            if (file == null)
            {
                Debug.LogError("Resources.Load: nothing at " + path);
                return null;
            }
            if (Path.GetExtension(file) == ".layout")
            {
                return new GameObject(Path.GetFileNameWithoutExtension(file), file);
            }
            return new TextAsset { name = path, text = File.ReadAllText(file) };
        }
    }

    internal static class Layout
    {
        internal static GameObject Build(string file, Transform parent)
        {
            GameObject go = Create(file, out bool active);
            go.transform.SetParent(parent);
            go.SetActive(active);
            return go;
        }

        /// <summary>Builds the object inactive, so no script wakes before all fields are set.</summary>
        private static GameObject Create(string file, out bool active)
        {
            GameObject go = new GameObject(Path.GetFileNameWithoutExtension(file)) { activeSelf = false };
            active = true;
            foreach (string[] words in File.ReadAllLines(file).Select(l => l.Split(' ', StringSplitOptions.RemoveEmptyEntries)).Where(w => w.Length > 0 && !w[0].StartsWith("#")))
            {
                switch (words[0])
                {
                    case "component":
                        go.AddComponent(FindType(words[1]));
                        break;
                    case "child":
                        GameObject child = Child(go, words[1]);
                        words.Skip(2).ToList().ForEach(type => child.AddComponent(FindType(type)));
                        break;
                    case "field":
                        SetField(go, words);
                        break;
                    case "active":
                        active = words[1] != "false";
                        break;
                }
            }
            return go;
        }

        private static void SetField(GameObject go, string[] words)
        {
            Component owner = null;
            FieldInfo field = null;
            foreach (Component component in go.m_components)
            {
                for (Type type = component.GetType(); field == null && type != null; type = type.BaseType)
                {
                    field = type.GetField(words[1], BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                }
                if (field != null)
                {
                    owner = component;
                    break;
                }
            }
            Type fieldType = field.FieldType;
            if (fieldType.IsArray)
            {
                Array array = Array.CreateInstance(fieldType.GetElementType(), int.Parse(words[2]));
                for (int i = 0; i < array.Length; i++)
                {
                    array.SetValue(Value(go, fieldType.GetElementType(), words[1] + i, null), i);
                }
                field.SetValue(owner, array);
            }
            else if (words.Length > 3 && words[2] == "asset")
            {
                field.SetValue(owner, Resources.Load(words[3]));
            }
            else
            {
                string layout = words.Length > 2 ? ((GameObject)Resources.Load(words[2])).m_layout : null;
                field.SetValue(owner, Value(go, fieldType, words[1], layout));
            }
        }

        private static object Value(GameObject parent, Type type, string name, string layout)
        {
            GameObject child;
            if (layout != null)
            {
                child = Create(layout, out bool active);
                child.activeSelf = active;
                child.transform.SetParent(parent.transform);
            }
            else
            {
                child = Child(parent, name);
                if (type != typeof(GameObject) && type != typeof(Transform))
                {
                    child.AddComponent(type);
                }
            }
            return type == typeof(GameObject) ? child : (object)child.GetComponent(type);
        }

        private static GameObject Child(GameObject parent, string name)
        {
            GameObject child = new GameObject(name);
            child.transform.SetParent(parent.transform);
            return child;
        }

        private static Type FindType(string name)
        {
            return typeof(Layout).Assembly.GetTypes().First(t => t.FullName == name || t.Name == name);
        }
    }
}
