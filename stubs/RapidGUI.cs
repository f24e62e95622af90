// Stand-in for RapidGUI (an IMGUI helper library for Unity, not served as a package). It is not
// RapidGUI: it holds only the members this project calls, drawn through the UnityEngine stand-in.
using System;
using UnityEngine;

namespace RapidGUI {
    public static class RGUI {
        // GUI.enabled is and-ed with the value inside, and restored after.
        public class EnabledScope : IDisposable {
            private readonly bool i_enabled = GUI.enabled;

            public EnabledScope(bool _enabled) {
                GUI.enabled = i_enabled && _enabled;
            }

            public void Dispose() => GUI.enabled = i_enabled;
        }

        // the lines drawn inside are indented.
        public class IndentScope : IDisposable {
            private readonly int i_first = GUILayout.lines.Count;

            public IndentScope(float _width) {
            }

            public void Dispose() {
                for(int i = i_first; i < GUILayout.lines.Count; i++) {
                    GUILayout.lines[i] = "    " + GUILayout.lines[i];
                }
            }
        }

        // an enum field: a button per value; the clicked one is returned.
        public static T Field<T>(T _value, string _label) where T : struct, Enum {
            using(new GUILayout.HorizontalScope()) {
                GUILayout.Label($"{_label}: {_value}");
                foreach(var v in Enum.GetValues<T>()) {
                    if(GUILayout.Button(v.ToString())) {
                        _value = v;
                    }
                }
            }
            return _value;
        }

        // a button per option; the clicked one is returned, else the current.
        public static string SelectionPopup(string _current, string[] _options) {
            foreach(var option in _options) {
                if(GUILayout.Button(option)) {
                    _current = option;
                }
            }
            return _current;
        }
    }
}
