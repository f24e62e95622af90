using MazeWalker.VM;

namespace MazeWalker.LuaScript {
    /// <summary>
    /// A stage of the current rule (table `stage`), run in WorldVM.
    /// </summary>
    public static class Stage {
        // import: runs the stage and calls stage.Generate with Lua's random seeded by _seed.
        public static bool Generate(string _name, int _seed) {
            var cres = WorldVM.SI.cres;
            return cres.DoFile(FileLister.StageFile(Config.data.rulename, _name))
                && cres.DoString($"math.randomseed({_seed})")
                && Rule.CallWorld("stage.Generate");
        }
    }
}
