using XLua;
using Sc;
using MazeWalker.VM;

namespace MazeWalker.LuaScript {
    /// <summary>
    /// The theme (table `theme`), run in WorldVM: Init and Inactivate.
    /// </summary>
    public static class Theme {
        // import: runs the configured theme.
        public static bool Load() {
            return WorldVM.SI.cres.DoFile(FileLister.ThemeFile(Config.data.themename));
        }

        // import.
        public static bool Init() {
            return Rule.CallWorld("theme.Init");
        }

        // import: theme.Inactivate when a theme is loaded; the sprites are cleared in any case.
        public static bool Inactivate() {
            var ret = !WorldVM.SI.cres.Get<LuaTable>("theme", out _, false) || Rule.CallWorld("theme.Inactivate");
            uSpriteObjBank.RemoveAll();
            return ret;
        }
    }
}
