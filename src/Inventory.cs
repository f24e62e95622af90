/*
 * Exposes the Lua table `walker.inventory` in one LuaVM to scripts, using the LuaCallCSharp
 * attribute, as item counts keyed by item name. Counts live only in Lua. Reads go through
 * `cres.Get`, and writes run generated Lua assignment strings through `DoString`. `i_list` is a
 * scratch copy that `MakeList` rebuilds on every `count` or `GetList` call. An instance bound to
 * `LocalVM.SI` is read-only: `Add` and `Consume` log a warning and return 0 without touching Lua.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using XLua;
using Sc;
using MazeWalker.VM;

namespace MazeWalker {
    [LuaCallCSharp(GenFlag.No)]
    public class Inventory {
        private LuaVM                               i_vm;
        private bool                                i_is_readonly;
        private Dictionary<string, int>             i_list;

        public  bool is_readonly                    { get { return i_is_readonly; } }
        public  int  count                          { get { return MakeList(); } }


        public static Inventory Create(LuaVM _vm) {
            var v = new Inventory();
            if(!v.Init(_vm)) {
                return null;
            }
            return v;
        }
        private bool Init(LuaVM _vm) {
            i_vm = _vm;
            // Read-only mode is fixed at creation by comparing the VM with `LocalVM.SI`.
            i_is_readonly = (LocalVM.SI == i_vm);
            i_list = new Dictionary<string, int>();

            return true;
        }

        
        // import.
        public bool IsExist(string _name) {
            return 0 < GetItemCount(_name);
        }
        // import.
        public int GetItemCount(string _name) {
            return i_vm.cres.Get<int>(Path(_name), false);
        }
        // import.
        public string[] GetList() {
            MakeList();
            return i_list.Keys.ToArray();
        }
        // import.
        public LuaTable GetNameListTable() {
            var ret = i_vm.cres.lua.NewTable();
            var list = GetList();
            for(int i=0; i<list.Length; i++) {
                // Lua arrays start at 1, so element i goes to key i+1. For example, names
                // {"key","torch"} become t[1]="key" and t[2]="torch".
                ret.Set<int, string>(i + 1, list[i]);
            }
            return ret;
        }

        // import.
        public int Add(string _name, int _vol) {
            if(IsNotAvailable(nameof(Add))) {
                return 0;
            }
            // Mathf.Abs fixes the direction by method: with a count of 2, Add("key", -3) still
            // gives 5.
            var v = GetItemCount(_name) + Mathf.Abs(_vol);
            i_vm.cres.DoString(string.Format("{0} = {1}", Path(_name), v));
            return v;
        }
        // import.
        public int Consume(string _name, int _vol) {
            if(IsNotAvailable(nameof(Consume))) {
                return 0;
            }
            // Clamps at zero. For example, a count of 2 with Consume of 5 gives v=0, so the else
            // branch assigns null to the entry instead of writing 0.
            var v = GetItemCount(_name) - Mathf.Abs(_vol);
            if(v < 0) {
                v = 0;
            }
            if(0 < v) {
                i_vm.cres.DoString(string.Format("{0} = {1}", Path(_name), v));
            }
            else {
                i_vm.cres.DoString(Path(_name) + " = null");
            }
            return v;
        }


        // check available for local-vm.
        private bool IsNotAvailable(string _fname) {
            // Short-circuits, so the warning is logged only for a read-only instance. In that case
            // the result is whatever Warning returns.
            return (is_readonly && i_vm.log.Warning("Inventory." + _fname, "not available in LocalVM.", true));
        }
        // make path:"walker.inventory.xxx".
        private string Path(string _itemname) {
            return "walker.inventory." + _itemname;
        }
        
        // make list and get count.
        private int MakeList() {
            i_list.Clear();

            // make list.
            if(!i_vm.cres.Get<LuaTable>("walker.inventory", out var lt, true)) {
                return 0;
            }
            lt.ForEach<string, int>(
                (string _key, int _num) =>
                {
                    // Skips null keys, empty keys and keys starting with two underscores (for
                    // example "__index"), so they never appear in the list or the count.
                    if((_key == null) || (_key.Length < 1) || (2 <= _key.Length && (_key[0] == '_' && _key[1] == '_'))) {
                        return;
                    }
                    try {
                        i_list[_key] = _num;
                    }
                    catch {
                    }
                }
            );
            // Counts only the kept entries, so `count` can be lower than the number of keys in the
            // Lua table.
            return i_list.Count();
        }
    }
}
