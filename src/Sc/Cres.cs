using System;
using System.IO;
using System.Linq;
using XLua;

namespace Sc {
    /// <summary>
    /// One Lua state, whose values are reached by dotted paths such as "stage.walker.pos.x".
    /// </summary>
    public class Cres {
        private LogWriter i_log;
        private LuaEnv    i_lua;
        public  LuaEnv    lua { get { return i_lua; } }


        public static Cres Create(string _name) {
            var v = new Cres();
            v.i_log = LogWriter.Create(v, _name);
            v.i_lua = new LuaEnv();
            return v;
        }


        // import: the value at the path, or default(T) when missing or not a T.
        public T Get<T>(string _path, bool _is_log) {
            Get<T>(_path, out var v, _is_log);
            return v;
        }
        // import: whether the value at the path is there as a T; _is_log logs a missing one.
        public bool Get<T>(string _path, out T _val, bool _is_log) {
            _val = default(T);
            var (table, key) = Parent(_path);
            if((table != null) && table.TryGet(key, out _val)) {
                return true;
            }
            if(_is_log) {
                i_log.Warning("Get", "not found, or not " + typeof(T).Name + ". path=" + _path, false);
            }
            return false;
        }

        // import: false when the table that holds the path's last key is missing.
        public bool Set(string _path, object _val) {
            var (table, key) = Parent(_path);
            if(table == null) {
                return i_log.Error("Set", "table not found. path=" + _path);
            }
            table.Set(key, _val);
            return true;
        }

        // import.
        public bool DoString(string _code) {
            return Run(() => i_lua.DoString(_code), "DoString");
        }
        // import: runs a script file.
        public bool DoFile(string _path) {
            if(!File.Exists(_path)) {
                return i_log.Error("DoFile", "not found. path=" + _path);
            }
            return Run(() => i_lua.DoString(File.ReadAllText(_path), Path.GetFileName(_path)), "DoFile");
        }

        // import: calls the function at the path; false when it is missing or raises.
        public bool Call(out object[] _retv, string _path, params object[] _args) {
            object[] retv = new object[0];
            var ret = Get<LuaFunction>(_path, out var func, true) && Run(() => retv = func.Call(_args), "Call " + _path);
            _retv = retv;
            return ret;
        }

        // import: the keys 1..n of a plain sequence, else null.
        public static int[] GetIndexKeys(LuaTable _lt) {
            if(_lt == null) {
                return null;
            }
            int n = _lt.Length;
            var keys = _lt.Keys.Cast<object>().ToArray();
            if((keys.Length != n) || !keys.All(k => (k is long i) && (1 <= i) && (i <= n))) {
                return null;
            }
            return Enumerable.Range(1, n).ToArray();
        }


        // the table that holds the path's last key, and that key.
        private (LuaTable, string) Parent(string _path) {
            var keys = _path.Split('.');
            var table = i_lua.Global;
            for(int i = 0; (i < keys.Length - 1) && (table != null); i++) {
                table = table.Get<string, LuaTable>(keys[i]);
            }
            return (table, keys[keys.Length - 1]);
        }

        // runs Lua; a Lua error is logged and gives false.
        private bool Run(Action _action, string _fname) {
            try {
                _action();
                return true;
            }
            catch(Exception e) {
                return i_log.Error(_fname, e.Message + ((e.InnerException != null) ? " " + e.InnerException.Message : ""));
            }
        }
    }
}
