namespace Sc {
    /// <summary>
    /// A Lua state for scripts, made anew by Init: the state, then InitFunc, then the ini file.
    /// </summary>
    public class LuaVM {
        private string    i_name;
        private string    i_inifile;
        private Cres      i_cres;
        private LogWriter i_log;
        public  Cres      cres { get { return i_cres; } }
        // the scripts' log-writer.
        public  LogWriter log { get { return i_log; } }


        public LuaVM(string _name, string _logname, string _inifile) {
            i_name = _name;
            i_inifile = _inifile;
            i_log = LogWriter.Create(this, _logname);
        }


        // import: (re)creates the Lua state; false when a step fails.
        public bool Init() {
            i_cres?.lua.Dispose();
            // set first, so InitFunc may read the property.
            i_cres = Cres.Create(i_name);
            return InitFunc(i_cres) && i_cres.DoFile(Dir.MakePath(i_inifile));
        }

        // the globals that the scripts get.
        protected virtual bool InitFunc(Cres _cres) {
            return true;
        }
    }
}
