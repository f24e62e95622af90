/*
 * Builds the absolute paths of the Lua scripts in the data folder beside the program and tells
 * whether each file exists. Rule, Stage, Theme and Walker hand these paths to Cres.DoFile, which
 * logs and returns false when the file is missing.
 */
using System.IO;
using Sc;

namespace MazeWalker.LuaScript {
    /// <summary>
    /// The script files under the data folder: Rules/(rule)/Rule.lua,
    /// Rules/(rule)/Stages/(stage).lua, Themes/(theme)/theme.lua and Walkers/(walker).lua.
    /// </summary>
    public static class FileLister {
        /// <summary>
        /// Names go into the path as given. For rule "maze" and stage "s1", StageFile gives
        /// (BaseDirectory)/data/Rules/maze/Stages/s1.lua, so a stage is looked up only under the
        /// configured rule's folder.
        /// </summary>
        public static string RuleFile(string _rulename)                     { return Dir.MakePath($"Rules/{_rulename}/Rule.lua"); }
        public static string StageFile(string _rulename, string _stagename) { return Dir.MakePath($"Rules/{_rulename}/Stages/{_stagename}.lua"); }
        public static string ThemeFile(string _themename)                   { return Dir.MakePath($"Themes/{_themename}/theme.lua"); }
        public static string WalkerFile(string _walkername)                 { return Dir.MakePath($"Walkers/{_walkername}.lua"); }

        // import.
        public static bool IsExistRule(string _rulename)                     { return File.Exists(RuleFile(_rulename)); }
        // import.
        public static bool IsExistStage(string _rulename, string _stagename) { return File.Exists(StageFile(_rulename, _stagename)); }
        // import.
        public static bool IsExistTheme(string _themename)                   { return File.Exists(ThemeFile(_themename)); }
        // import.
        public static bool IsExistWalker(string _walkername)                 { return File.Exists(WalkerFile(_walkername)); }
    }
}
