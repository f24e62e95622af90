using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using XLua;

namespace Sc {
    /// <summary>
    /// A named table of values read from a Lua table, in its order; a nested table's entries are
    /// keyed "key.sub". rgui draws it as a folder of "key: value" labels.
    /// </summary>
    public class xTable {
        public class Item {
            public object val;
        }

        public class RGui {
            public class Folder {
                public bool isOpen { get; private set; }
                public void Open() { isOpen = true; }
            }

            private xTable i_xt;
            public string style;
            public Action postGenerateGuiItems;
            public Folder folder { get; } = new Folder();

            public RGui(xTable _xt) {
                i_xt = _xt;
            }

            // the title, then when open the entries and last postGenerateGuiItems.
            public void DoGUI() {
                GUILayout.Label("== " + i_xt.name);
                if(!folder.isOpen) {
                    return;
                }
                var keys = i_xt.is_sorted ? i_xt.dic.Keys.OrderBy(k => k, StringComparer.Ordinal) : i_xt.dic.Keys.AsEnumerable();
                foreach(var key in keys) {
                    GUILayout.Label(key + ": " + i_xt.dic[key].val);
                }
                postGenerateGuiItems?.Invoke();
            }
        }

        public string name { get; private set; }
        public Dictionary<string, Item> dic { get; } = new Dictionary<string, Item>();
        public bool is_sorted = true;
        public RGui rgui { get; private set; }


        // a null table gives an empty table, or null when _is_null_if_no_table.
        public static xTable Create(string _name, LuaTable _lt, bool _is_null_if_no_table = false) {
            if((_lt == null) && _is_null_if_no_table) {
                return null;
            }
            var v = new xTable { name = _name };
            v.rgui = new RGui(v);
            v.Read(_lt);
            return v;
        }

        // import: the entries anew from the table.
        public void Read(LuaTable _lt) {
            dic.Clear();
            Add("", _lt);
        }


        private void Add(string _prefix, LuaTable _lt) {
            _lt?.ForEach<object, object>((_key, _val) =>
            {
                if(_val is LuaTable t) {
                    Add(_prefix + _key + ".", t);
                }
                else {
                    dic[_prefix + _key] = new Item { val = _val };
                }
            });
        }
    }
}
