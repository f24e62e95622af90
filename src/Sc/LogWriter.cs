using UnityEngine;

namespace Sc {
    /// <summary>
    /// Named log output, written through UnityEngine.Debug. Scripts reach one as `log`.
    /// </summary>
    public class LogWriter {
        private string i_name;


        // name falls back to the owner's type name.
        public static LogWriter Create(object _owner, string _name = null) {
            var v = new LogWriter();
            v.i_name = _name ?? _owner?.GetType().Name ?? "";
            return v;
        }


        // import.
        public void Message(string _msg) {
            Debug.Log(Format(_msg));
        }
        // import.
        public void Warning(string _msg) {
            Debug.LogWarning(Format("warning: " + _msg));
        }
        // import: returns _ret.
        public bool Warning(string _fname, string _msg, bool _ret) {
            Warning(_fname + ": " + _msg);
            return _ret;
        }
        // import: returns _ret.
        public bool Error(string _fname, string _msg, bool _ret) {
            Debug.LogError(Format("error: " + _fname + ": " + _msg));
            return _ret;
        }
        // import: returns false.
        public bool Error(string _fname, string _msg) {
            return Error(_fname, _msg, false);
        }
        // import.
        public void xxxDEBUGxxx(string _msg) {
            Debug.Log(Format("debug: " + _msg));
        }


        private string Format(string _msg) {
            return "[" + i_name + "] " + _msg;
        }
    }
}
