/*
 * Named single values. xBool and xString keep theirs in memory, and xString pushes each change to
 * subscribers of rx. cvInt and cvString keep no copy: every get and set goes to a Lua state by
 * dotted path.
 */
using UniRx;

namespace Sc {
    // a named bool.
    public class xBool {
        public string name { get; private set; }
        public bool   val  { get; set; }
        public bool   is_true { get { return val; } }
        public bool   is_on   { get { return val; } }
        public bool   is_off  { get { return !val; } }

        public static xBool Create(string _name, bool _val = false) {
            return new xBool { name = _name, val = _val };
        }

        public void On()  { val = true; }
        public void Off() { val = false; }
    }

    // a named string whose changes are observed through rx.
    public class xString {
        public string name { get; private set; }
        public StringReactiveProperty rx { get; } = new StringReactiveProperty("");
        /// <summary>
        /// Every set goes through rx, so subscribers get each value that is set, even one equal to
        /// the last.
        /// </summary>
        public string val { get { return rx.Value; } set { rx.Value = value; } }

        public static xString Create(string _name) {
            return new xString { name = _name };
        }
    }

    // a value in a Lua state, read and written at each access.
    public class cvValue<T> {
        protected Cres   i_cres;
        protected string i_path;
        public T val {
            // A missing or mistyped value is logged and reads as default(T), 0 or null; a set
            // whose parent table is missing is logged and has no effect.
            get { return i_cres.Get<T>(i_path, true); }
            set { i_cres.Set(i_path, value); }
        }
    }

    public class cvInt : cvValue<int> {
        public static cvInt Create(Cres _cres, string _path, string _key) {
            // Path "walker.pos" and key "x" give "walker.pos.x".
            return new cvInt { i_cres = _cres, i_path = _path + "." + _key };
        }
    }

    public class cvString : cvValue<string> {
        public static cvString Create(Cres _cres, string _path) {
            return new cvString { i_cres = _cres, i_path = _path };
        }
    }
}
