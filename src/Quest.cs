/*
 * Keeps the walker's available actions and the last chosen action for the round loop.
 * UpdateWalkerActions rebuilds a dictionary from the WorldVM Lua table `walker.actions`, mapping
 * each action name to the string entries of its object list. GetActions and GetObjects read from
 * that dictionary. SendAction records the choice in static fields that PhaseProc passes to
 * stage.RoundAction, adds it to the history and advances the phase. Step asks Walker for an action
 * and sends it, or drops back to Playable.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using XLua;
using Sc;
using MazeWalker.VM;
using MazeWalker.LuaScript;

namespace MazeWalker {
    public static class Quest {
        // last walker-action:"talk"...
        public static string walker_action_act;
        // last walker-action:"vb"...
        public static string walker_action_obj;


        private static LogWriter i_log = LogWriter.Create(null, "Quest");
        
        private static Dictionary<string, string[]> i_dic_walker_actions = new Dictionary<string, string[]>();


        // import.
        public static bool UpdateWalkerActions() {
            // local-function:remake dictionary.
            void RemakeDic(string _act, object _obj) {
                // Null or empty action names are left out of the dictionary.
                if((_act == null) || (_act.Length < 1)) {
                    return;
                }

                var tbl = _obj as LuaTable;
                if(tbl != null) {
                    var strlist = new List<string>();
                    // Reads indices 1 to Length and keeps only strings. For example, {"door", 3,
                    // "box"} becomes ["door","box"].
                    for(int i=0; i<tbl.Length; i++) {
                        var s = tbl.Get<object, object>(i + 1) as string;
                        if(s != null) {
                            strlist.Add(s);
                        }
                    }
                    i_dic_walker_actions.Add(_act, strlist.ToArray());
                }
                else {
                    // A non-table value is stored as null, and GetObjects turns null into an empty
                    // array.
                    i_dic_walker_actions.Add(_act, null);
                }
            }

            // remake dictionary.
            i_dic_walker_actions.Clear();
            // The dictionary is already cleared, so if `walker.actions` cannot be read it stays
            // empty and the method returns false.
            if(!WorldVM.SI.cres.Get<LuaTable>("walker.actions", out var lt, false)) {
                return false;
            }
            lt.ForEach<string, object>(RemakeDic);

            return true;
        }        
        // import.
        public static string[] GetActions() {
            return i_dic_walker_actions.Keys.ToArray();
        }
        // import.
        public static string[] GetObjects(string _action) {
            if(!i_dic_walker_actions.ContainsKey(_action)) {
                return new string[]{};
            }
            var objects = i_dic_walker_actions[_action];

            return (objects != null)? objects: (new string[]{});
        }

        // import.
        public static void SendAction(string _action, string _object = null) {
            // {0,-12} left-aligns the action in 12 characters. For example, "talk" is padded with
            // 8 spaces before ", object=".
            var msg = string.Format("action={0,-12}", _action);
            if(_object != null) {
                msg += ", object=" + _object;
            }
            i_log.Message(msg);
            walker_action_act = _action;
            walker_action_obj = _object;
            WalkerActionHistory.Set(_action, _object);

            // Meant for RoundInput, where Next leads to RoundAction. Called in any other phase, it
            // advances that phase instead.
            Phase.Next();
        }

        // import.
        public static bool Step() {
            // If Walker yields no action, the quest is abandoned by switching straight to Playable
            // and a warning is logged.
            if(!Walker.Action(out var action, out var object_)) {
                Phase.Change(Phase.State.Playable);
                i_log.Warning("Quest interrupted.");
                return false;
            }
            SendAction(action, object_);
            return true;
        }
    }
}
