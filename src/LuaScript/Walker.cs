using XLua;
using MazeWalker.VM;

namespace MazeWalker.LuaScript {
    /// <summary>
    /// The walker script, run in LocalVM: its global function Action returns (act [, obj]).
    /// </summary>
    public static class Walker {
        public const string C_ScriptFunction_Action = "Action";

        private static bool s_is_active = false;
        public  static bool is_active { get { return s_is_active; } }


        // import: an empty name is manual play; else LocalVM made anew and the walker run.
        public static bool Start(string _walkername) {
            s_is_active = false;
            if(string.IsNullOrEmpty(_walkername)) {
                return true;
            }
            s_is_active = LocalVM.SI.Init() && LocalVM.SI.cres.DoFile(FileLister.WalkerFile(_walkername));
            return s_is_active;
        }

        // import: the walker's next action; false when inactive, failed or no act given.
        public static bool Action(out string _act, out string _obj) {
            _act = null;
            _obj = null;
            var cres = LocalVM.SI.cres;
            if(   !s_is_active
               || !WorldVM.SI.cres.Get<LuaTable>("walker", out var walker, true)
               || !cres.Set("walker", Copy(walker, cres.lua))
               || !cres.Set("cs.map", WalkerMap.Create(LocalVM.SI))
               || !cres.Call(out var retv, C_ScriptFunction_Action)
            ){
                return false;
            }
            _act = (1 <= retv.Length) ? retv[0] as string : null;
            _obj = (2 <= retv.Length) ? retv[1] as string : null;
            return (_act != null);
        }


        // a copy of the table in another Lua state.
        private static LuaTable Copy(LuaTable _src, LuaEnv _dst) {
            var ret = _dst.NewTable();
            _src.ForEach<object, object>((_key, _val) => ret.Set(_key, (_val is LuaTable t) ? Copy(t, _dst) : _val));
            return ret;
        }
    }
}
