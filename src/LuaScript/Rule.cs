using MazeWalker.VM;

namespace MazeWalker.LuaScript {
    /// <summary>
    /// The rule (table `rule`): the mapchip convert table, the item table and QuestInit.
    /// </summary>
    public static class Rule {
        // import: WorldVM's Lua state made anew, then the configured rule run.
        public static bool Load() {
            return WorldVM.SI.Init() && WorldVM.SI.cres.DoFile(FileLister.RuleFile(Config.data.rulename));
        }

        // import: rule.QuestInit sets the `walker` table.
        public static bool QuestInit() {
            return CallWorld("rule.QuestInit");
        }


        // calls a function of WorldVM; true when it runs and returns true.
        internal static bool CallWorld(string _path) {
            return WorldVM.SI.cres.Call(out var retv, _path) && new PhaseProc.RetInfo(retv).is_success;
        }
    }
}
