// Replacement for XLua (a Lua binding for Unity). It is not XLua: it holds only the members this
// project calls and hands the work on to the NuGet package NLua. A Lua table that reaches C# comes
// as an XLua.LuaTable, which is an NLua table itself, so one passed back into Lua is the same
// table again. Numbers convert to the asked type; Lua integers come as long.
using System;
using System.Collections.Generic;
using System.Linq;

namespace XLua {
    public enum GenFlag {
        No,
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface)]
    public class LuaCallCSharpAttribute : Attribute {
        public LuaCallCSharpAttribute(GenFlag _flag = GenFlag.No) {
        }
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field)]
    public class BlackListAttribute : Attribute {
    }

    public class LuaEnv : IDisposable {
        internal readonly NLua.Lua i_lua = new NLua.Lua();

        private LuaTable i_global;

        // one reference to _G, kept: every dotted path starts from it.
        public LuaTable Global => i_global ??= (LuaTable)ToCs(i_lua.GetTable("_G"));

        public LuaTable NewTable() {
            i_lua.State.NewTable();
            return Ref();
        }

        // runs a chunk; a Lua error is thrown.
        public object[] DoString(string _chunk, string _chunkname = "chunk") {
            return i_lua.DoString(_chunk, _chunkname).Select(ToCs).ToArray();
        }

        public void Dispose() => i_lua.Dispose();

        // an NLua value as this library hands it to C#.
        internal object ToCs(object _v) {
            switch(_v) {
                case LuaTable _:
                    return _v;
                case NLua.LuaTable t:
                    i_lua.Push(t);
                    return Ref();
                case NLua.LuaFunction f:
                    return new LuaFunction(this, f);
            }
            return _v;
        }

        // a C# value as NLua takes it.
        internal static object ToLua(object _v) => (_v is LuaFunction f) ? f.i_func : _v;

        // the value converted to T: numbers to the asked number type.
        internal bool To<T>(object _v, out T _ret) {
            _v = ToCs(_v);
            _ret = default(T);
            if(_v is T t) {
                _ret = t;
                return true;
            }
            if(!(_v is long || _v is double) || !typeof(T).IsPrimitive || typeof(T) == typeof(bool)) {
                return false;
            }
            _ret = (T)Convert.ChangeType(_v, typeof(T));
            return true;
        }

        // the table on top of the stack, as a new reference.
        private LuaTable Ref() => new LuaTable(i_lua.State.Ref(KeraLua.LuaRegistry.Index), this);
    }

    public class LuaTable : NLua.LuaTable {
        private readonly LuaEnv i_env;

        internal LuaTable(int _reference, LuaEnv _env) : base(_reference, _env.i_lua) {
            i_env = _env;
        }

        // the length operator of Lua.
        public int Length {
            get {
                i_env.i_lua.Push(this);
                var n = (int)i_env.i_lua.State.RawLen(-1);
                i_env.i_lua.State.Pop(1);
                return n;
            }
        }

        public TValue Get<TKey, TValue>(TKey _key) {
            TryGet<TKey, TValue>(_key, out var ret);
            return ret;
        }

        // false when the key is missing or its value is not a TValue.
        public bool TryGet<TKey, TValue>(TKey _key, out TValue _val) {
            return i_env.To(this[(object)_key], out _val);
        }

        public void Set<TKey, TValue>(TKey _key, TValue _val) {
            this[(object)_key] = LuaEnv.ToLua(_val);
        }

        // each entry whose key and value are a TKey and a TValue.
        public void ForEach<TKey, TValue>(Action<TKey, TValue> _action) {
            foreach(var key in Keys.Cast<object>().ToArray()) {
                if(i_env.To<TKey>(key, out var k) && TryGet<object, TValue>(key, out var v)) {
                    _action(k, v);
                }
            }
        }
    }

    public class LuaFunction {
        private readonly LuaEnv i_env;
        internal readonly NLua.LuaFunction i_func;

        internal LuaFunction(LuaEnv _env, NLua.LuaFunction _func) {
            i_env = _env;
            i_func = _func;
        }

        // a Lua error is thrown.
        public object[] Call(params object[] _args) {
            return (i_func.Call(_args.Select(LuaEnv.ToLua).ToArray()) ?? new object[0]).Select(i_env.ToCs).ToArray();
        }

        public override string ToString() => "function";
    }
}
