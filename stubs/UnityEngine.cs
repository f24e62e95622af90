// Stand-in for the Unity engine (UnityEngine, UnityEngine.SceneManagement). It is not Unity: it
// holds only the members this project calls, so that its MonoBehaviours run in a console program.
// Sprites, cameras and sound are not drawn or played. IMGUI is a console front: each OnGUI pass
// collects the drawn controls as text lines, and the host sets one pending click by a label.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    public class Object {
        public virtual string name { get; set; }

        // a destroyed GameObject leaves the scene.
        public static void Destroy(Object _obj) {
            GameObject.s_live.Remove(_obj as GameObject);
        }
    }

    public class GameObject : Object {
        internal static List<GameObject> s_live = new List<GameObject>();
        internal List<Component> i_components = new List<Component>();

        public Transform transform { get; } = new Transform();

        public GameObject(string _name) {
            name = _name;
            s_live.Add(this);
        }

        public T AddComponent<T>() where T : Component, new() {
            var c = new T { gameObject = this };
            i_components.Add(c);
            return c;
        }
    }

    public class Transform {
        public Transform parent { get; set; }
    }

    public class Component : Object {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
    }

    public class MonoBehaviour : Component {
    }

    public static class Time {
        public static float deltaTime = 1f / 60;
    }

    public static class Mathf {
        public static int Abs(int _v) => Math.Abs(_v);
    }

    public static class Debug {
        public static void Log(object _msg) => Console.WriteLine(_msg);
        public static void LogWarning(object _msg) => Console.Error.WriteLine(_msg);
        public static void LogError(object _msg) => Console.Error.WriteLine(_msg);
    }

    public static class GUI {
        public static bool enabled = true;
    }

    public static class GUILayout {
        // the text lines of the current OnGUI pass, and the label of the one pending click.
        public static List<string> lines = new List<string>();
        public static string click;

        public static void Label(string _text) => lines.Add(_text);

        public static void Space(float _pixels) {
        }

        // true once for the enabled button whose label (newlines read as spaces) is the click.
        public static bool Button(string _text) {
            var label = _text.Replace('\n', ' ');
            lines.Add(GUI.enabled ? $"[{label}]" : $"({label})");
            if(!GUI.enabled || label != click) {
                return false;
            }
            click = null;
            return true;
        }

        // the controls drawn inside stand on one line.
        public class HorizontalScope : IDisposable {
            private int i_first = lines.Count;

            public void Dispose() {
                var row = string.Join("  ", lines.Skip(i_first));
                lines.RemoveRange(i_first, lines.Count - i_first);
                lines.Add(row);
            }
        }
    }

    // Unity's part of the frame: Start once, then per frame Update and OnGUI, called by name on
    // each component of a GameObject.
    public static class ConsolePlayer {
        public static void Start(GameObject _go) => Send(_go, "Start");

        // one frame, with the pending click (dropped when nothing takes it); returns the GUI text.
        public static string Frame(GameObject _go, string _click = null) {
            Send(_go, "Update");
            GUI.enabled = true;
            GUILayout.lines.Clear();
            GUILayout.click = _click;
            Send(_go, "OnGUI");
            GUILayout.click = null;
            return string.Join("\n", GUILayout.lines);
        }

        private static void Send(GameObject _go, string _method) {
            foreach(var c in _go.i_components) {
                c.GetType().GetMethod(_method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(c, null);
            }
        }
    }
}

namespace UnityEngine.SceneManagement {
    public struct Scene {
        // the live GameObjects that have no parent.
        public GameObject[] GetRootGameObjects() => GameObject.s_live.Where(o => o.transform.parent == null).ToArray();
    }

    public static class SceneManager {
        public static Scene GetActiveScene() => new Scene();
    }
}
