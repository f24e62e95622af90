using XLua;

namespace Sc {
    /// <summary>
    /// A view of one table of a LuaVM, re-read into its xTable at each Update.
    /// </summary>
    public class LuaTableView {
        private LuaVM  i_vm;
        private string i_path;
        private xTable i_xt;
        public  xTable xt { get { return i_xt; } }


        public static LuaTableView Create(LuaVM _vm, string _path) {
            var v = new LuaTableView { i_vm = _vm, i_path = _path, i_xt = xTable.Create(_path, null) };
            v.i_xt.rgui.folder.Open();
            return v;
        }

        // import: false when the table is missing.
        public bool Update() {
            LuaTable lt = null;
            var ret = (i_vm.cres != null) && i_vm.cres.Get<LuaTable>(i_path, out lt, false);
            i_xt.Read(lt);
            return ret;
        }
    }
}
