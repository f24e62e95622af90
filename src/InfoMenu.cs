/*
 * Keeps three static groups of Lua table views (env, world and local). Callers fill the groups
 * through the exposed lists, and each Update method refreshes one whole group and reports whether
 * every view in it succeeded.
 */
using Sc;
using System.Collections.Generic;
using System.Linq;

namespace MazeWalker
{
    public static class InfoMenu
    {
        private static LogWriter i_log = null;

        static InfoMenu() { i_log = LogWriter.Create( null, "Info" ); }

        private static List<LuaTableView> i_env_view_list = new List<LuaTableView>();
        private static List<LuaTableView> i_world_view_list = new List<LuaTableView>();
        private static List<LuaTableView> i_local_view_list = new List<LuaTableView>();

        public static List<LuaTableView> env_view_list { get { return i_env_view_list; } }
        public static List<LuaTableView> world_view_list { get { return i_world_view_list; } }
        public static List<LuaTableView> local_view_list { get { return i_local_view_list; } }

        /// <summary>
        /// Count walks the whole Select, so every view's Update runs even after one fails. The
        /// result is true only when no view returned false, and an empty list gives true.
        /// </summary>
        public static bool UpdateEnvMenu() { return ( i_env_view_list.Select( x => x.Update() ).Count( x => !x ) == 0 ); }
        public static bool UpdateWorldMenu() { return ( i_world_view_list.Select( x => x.Update() ).Count( x => !x ) == 0 ); }
        public static bool UpdateLocalMenu() { return ( i_local_view_list.Select( x => x.Update() ).Count( x => !x ) == 0 ); }
    }
}
