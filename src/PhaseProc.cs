/*
 * Runs the per-frame work of whatever phase Phase holds: Update bumps the situation counters and
 * calls the Proc_ method mapped to the current state. Loading phases call Rule, Theme and InfoMenu
 * directly. Quest and round phases call a named function of the WorldVM Lua script, passing
 * Phase.situation, and decode its returns with RetInfo. A failed call or a false first return
 * moves to Error; "continue" keeps the phase for another frame; anything else usually advances
 * with Phase.Next. RoundInput does nothing here and waits for Quest.SendAction to advance the
 * phase.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Sc;
using MazeWalker.LuaScript;
using MazeWalker.VM;

namespace MazeWalker {
    /// <summary>
    /// Unity calls Start before the first Update, so i_log is set before any Proc_ method logs.
    /// </summary>
    public class PhaseProc : MonoBehaviour {
        // lua-function"stage.QuestStart",           argument=(phase), ret=(code [,retv])
        public const string C_ScriptFunction_QuestStart   = "stage.QuestStart";
        // lua-function"stage.RoundSetup",           argument=(phase), ret=(code [,retv])
        public const string C_ScriptFunction_RoundSetup   = "stage.RoundSetup";
        // lua-function"stage.RoundJudge",           argument=(phase), ret=(code [,retv])
        public const string C_ScriptFunction_RoundJudge   = "stage.RoundJudge";
        // lua-function"stage.RoundAction",          argument=(phase, act, obj), ret=(code [,retv])
        public const string C_ScriptFunction_RoundAction  = "stage.RoundAction";
        // lua-function"stage.RoundNext",            argument=(phase), ret=(code [,retv])
        public const string C_ScriptFunction_RoundNext    = "stage.RoundNext";
        // lua-function"stage.QuestStop",            argument=(phase), ret=(code [,retv])
        public const string C_ScriptFunction_QuestStop    = "stage.QuestStop";
        // lua-function"stage.QuestClear",           argument=(phase), ret=(code [,retv])
        public const string C_ScriptFunction_QuestClear   = "stage.QuestClear";
        // lua-function"stage.QuestFailure",         argument=(phase), ret=(code [,retv])
        public const string C_ScriptFunction_QuestFailure = "stage.QuestFailure";


        // return-values from lua.
        public class RetInfo {
            /// <summary>
            /// True only when the first Lua return value is the boolean true. Numbers, nil or
            /// strings leave it false.
            /// </summary>
            public bool   code { get; set; }
            public string info { get; set; }

            public bool is_success           { get { return code; } }
            public bool is_failure           { get { return !code; } }

            public bool is_continue { get { return (code && (info == "continue")); } }
            /// <summary>
            /// Also true when the script returned only true, because info then stays null. For
            /// example, (true) and (true,"next") advance, while (true,"clear") is neither next nor
            /// continue.
            /// </summary>
            public bool is_next     { get { return (code && ((info == null) || (info.Length < 1) || (info == "next"))); } }

            /// <summary>
            /// Decodes the raw Lua returns. For example, {true,"clear"} gives code=true and
            /// info="clear", while {1,"next"} gives code=false because 1 is not a bool. An empty
            /// second string is stored as null.
            /// </summary>
            public RetInfo(object[] _retv) {
                this.code = false;
                this.info = null;

                if(1 <= _retv.Length) {
                    var boolv = _retv[0] as bool?;
                    if(boolv == true) {
                        this.code = true;
                    }
                }

                if(2 <= _retv.Length) {
                    var strv = _retv[1] as string;
                    if((strv != null) && (0 < strv.Length)) {
                        this.info = strv;
                    }
                }
            }
        }



        // log-writer.
        LogWriter i_log;


        // initialize.
        private void Start() {
            i_log = LogWriter.Create(this);
        }


        // main.
        private void Update() {
            // The map is rebuilt every frame. Every State member needs an entry, since the indexer
            // throws KeyNotFoundException for a missing key.
            Dictionary<Phase.State, Func<bool>> proc_list = new Dictionary<Phase.State, Func<bool>>
            {
                { Phase.State.Boot,            new Func<bool>(Proc_Boot) },
                { Phase.State.NoRule,          new Func<bool>(Proc_NoRule) },
                { Phase.State.LoadRule,        new Func<bool>(Proc_LoadRule) },
                { Phase.State.NoTheme,         new Func<bool>(Proc_NoTheme) },
                { Phase.State.LoadTheme,       new Func<bool>(Proc_LoadTheme) },
                { Phase.State.Playable,        new Func<bool>(Proc_Playable) },
                { Phase.State.QuestInit,       new Func<bool>(Proc_QuestInit) },
                { Phase.State.QuestStart,      new Func<bool>(Proc_QuestStart) },
                { Phase.State.RoundSetup,      new Func<bool>(Proc_RoundSetup) },
                { Phase.State.RoundJudge,      new Func<bool>(Proc_RoundJudge) },
                { Phase.State.RoundInput,      new Func<bool>(Proc_RoundInput) },
                { Phase.State.RoundAction,     new Func<bool>(Proc_RoundAction) },
                { Phase.State.RoundNext,       new Func<bool>(Proc_RoundNext) },
                { Phase.State.QuestStop,       new Func<bool>(Proc_QuestStop) },
                { Phase.State.QuestClear,      new Func<bool>(Proc_QuestClear) },
                { Phase.State.QuestFailure,    new Func<bool>(Proc_QuestFailure) },
                { Phase.State.Error,           new Func<bool>(Proc_Error) },
            };

            // The increment comes before dispatch, so after a phase change, which resets count to
            // -1, the handler sees 0 on its first frame.
            Phase.situation.count++;
            Phase.situation.delta_time = Time.deltaTime;

            // The handler's bool result is discarded; failures act only through phase changes.
            proc_list[Phase.state].Invoke();
        }


        // phase-process: Boot.
        private bool Proc_Boot() {
            // All Boot work happens on the first frame. If Rule.Load fails the phase stays Boot,
            // and later frames do nothing here because count is no longer 0.
            if(Phase.situation.count == 0) {
                i_log.xxxDEBUGxxx("=== Proc_Boot ===");

                // load default-rule.
                if(!Rule.Load()) {
                    return false;
                }

                // load default-theme.
                Phase.Change(Phase.State.NoTheme);      // NoTheme is skip LoadTheme at first time.
                // Each Phase.Change in this frame resets count to -1. If the theme fails, the
                // phase stays NoTheme and its handler logs on the next frame.
                if(!Theme.Load() || !Theme.Init()) {
                    return false;
                }

                // no quest.
                Phase.Change(Phase.State.Playable);
                // Reached only after rule and theme loaded, with the phase already Playable.
                InfoMenu.UpdateWorldMenu();
            }

            return true;
        }

        // phase-process: NoRule.
        private bool Proc_NoRule() {
            if(Phase.situation.count == 0) {
                i_log.xxxDEBUGxxx(" === Proc_NoRule ===");
            }
            return true;
        }

        // phase-process: LoadRule.
        private bool Proc_LoadRule() {
            if(Phase.situation.count == 0) {
                i_log.xxxDEBUGxxx("=== Proc_LoadRule ===");
            }

            // Tried once: success advances to NoTheme, and failure parks the phase in NoRule,
            // which waits for an outside Phase.Change.
            if(Rule.Load()) {
                InfoMenu.UpdateWorldMenu();
                Phase.Next();                   // change phase NoTheme.
            }

            // failed.
            else {
                Phase.Change(Phase.State.NoRule);
            }

            return true;
        }

        // phase-process: NoTheme.
        private bool Proc_NoTheme() {
            if(Phase.situation.count == 0) {
                i_log.xxxDEBUGxxx("=== Proc_NoTheme ===");
            }
            return true;
        }

        // phase-process: LoadTheme.
        private bool Proc_LoadTheme() {
            if(Phase.situation.count == 0) {
                i_log.xxxDEBUGxxx("=== Proc_LoadTheme ===");
            }

            // Spreads theme loading over four frames, one step per frame: count 0 inactivates, 1
            // loads, 2 initializes, 3 refreshes the menu and moves to Playable. A failing step
            // switches to NoTheme, so the later steps never run.
            switch(Phase.situation.count) {
                case 0: {
                    if(!Theme.Inactivate()) {
                        Phase.Change(Phase.State.NoTheme);
                    }
                }
                break;

                case 1: {
                    if(!Theme.Load()) {
                        Phase.Change(Phase.State.NoTheme);
                    }
                }
                break;

                case 2: {
                    if(!Theme.Init()) {
                        Phase.Change(Phase.State.NoTheme);
                    }
                }
                break;

                case 3: {
                    InfoMenu.UpdateWorldMenu();
                    Phase.Next();
                }
                break;
            }

            return true;
        }

        // phase-process: Playable.
        private bool Proc_Playable() {
            if(Phase.situation.count == 0) {
                i_log.xxxDEBUGxxx("=== Proc_Playable ===");
            }
            return true;
        }

        // phase-process: QuestInit.
        private bool Proc_QuestInit() {
            if(Phase.situation.count == 0) {
                i_log.xxxDEBUGxxx("=== Proc_QuestInit ===");
            }

            // update "Config.data.stage.seed" if "Config.data.stage.is_random_seed".
            if(Config.data.stage.is_random_seed) {
                // A new seed is drawn for each quest start and stored in the shared config data,
                // so the seed used for generation can still be read and saved afterwards.
                Config.data.stage.seed = (new System.Random()).Next();
            }

            // Short-circuit order matters: rule init, then stage generation from the stored name
            // and seed, then the walker start. The first failure skips the rest, refreshes both
            // menus and switches to Error.
            if(   !Rule.QuestInit()
               || !Stage.Generate(Config.data.stage.name, Config.data.stage.seed)
               || !Walker.Start(Config.data.walkername)
            ){
                InfoMenu.UpdateWorldMenu();
                InfoMenu.UpdateLocalMenu();
                return ErrorOccurred();
            }
            // Opens the walker menu folder only if it is closed.
            if(!WalkerMenu.xt.rgui.folder.isOpen) {
                WalkerMenu.xt.rgui.folder.Open();
            }
            Phase.Next();       // = QuestStart.

            return true;
        }

        // phase-process: QuestStart.
        private bool Proc_QuestStart() {
            if(Phase.situation.count == 0) {
                i_log.xxxDEBUGxxx("=== Proc_QuestStart ===");
            }

            // ret:(true/false, info).
            object[] retv;
            // A false result means the Lua call itself failed. Passing Phase.situation lets the
            // script see count, which is 0 on its first call, and delta_time.
            if(!WorldVM.SI.cres.Call(out retv, C_ScriptFunction_QuestStart, Phase.situation)) {
                return ErrorOccurred();
            }

            var ret = new RetInfo(retv);
            if(ret.is_failure) {            // error.
                return ErrorOccurred();
            }
            // On "continue" the function is called again next frame with count one higher.
            // Otherwise the action history is reset and the phase moves to RoundSetup.
            if(!ret.is_continue) {          // end this.
                InfoMenu.UpdateWorldMenu();
                InfoMenu.UpdateLocalMenu();
                WalkerActionHistory.Reset();
                Phase.Next();
            }

            return true;
        }

        // phase-process: RoundSetup.
        private bool Proc_RoundSetup() {
            if(Phase.situation.count == 0) {
                i_log.xxxDEBUGxxx("=== Proc_RoundSetup ===");
            }

            // ret:(true/false, info).
            object[] retv;
            if(!WorldVM.SI.cres.Call(out retv, C_ScriptFunction_RoundSetup, Phase.situation)) {
                return ErrorOccurred();
            }

            var ret = new RetInfo(retv);
            if(ret.is_failure) {            // error.
                return ErrorOccurred();
            }
            if(!ret.is_continue) {          // end this.
                // Refreshes the walker action dictionary from Lua before RoundJudge and
                // RoundInput, so menus and GetObjects reflect this round. Its bool result is
                // ignored.
                Quest.UpdateWalkerActions();
                InfoMenu.UpdateWorldMenu();
                InfoMenu.UpdateLocalMenu();
                Phase.Next();
            }

            return true;
        }

        // phase-process: RoundJudge.
        private bool Proc_RoundJudge() {
            if(Phase.situation.count == 0) {
                i_log.xxxDEBUGxxx("=== Proc_RoundJudge ===");
            }

            // ret:(true/false, (next/continue/clear/failure)).
            object[] retv;
            if(!WorldVM.SI.cres.Call(out retv, C_ScriptFunction_RoundJudge, Phase.situation)) {
                return ErrorOccurred();
            }

            var ret = new RetInfo(retv);
            if(ret.is_failure) {            // error.
                return ErrorOccurred();
            }

            // is_next is tested first, so (true), (true,"") and (true,"next") all go on to
            // RoundInput.
            if(ret.is_next) {
                Phase.Next();
                return true;
            }
            // "continue" leaves the phase unchanged, and so does any unlisted string such as
            // "wait", so RoundJudge runs again next frame. "clear" and "failure" jump to the
            // matching quest end state.
            switch(ret.info) {
                case "continue": {
                }
                break;

                case "clear": {
                    Phase.QuestClear();
                }
                break;

                case "failure": {
                    Phase.QuestFailure();
                }
                break;
            }

            return true;
        }

        // phase-process: RoundInput.
        private bool Proc_RoundInput() {
            if(Phase.situation.count == 0) {
                i_log.xxxDEBUGxxx("=== Proc_RoundInput ===");
            }
            // Advancing from here happens outside this class, when Quest.SendAction calls
            // Phase.Next to reach RoundAction.
            return true;
        }

        // phase-process: RoundAction.
        private bool Proc_RoundAction() {
            if(Phase.situation.count == 0) {
                i_log.xxxDEBUGxxx("=== Proc_RoundAction ===");
            }

            // ret:(code [,retv]).
            object[] retv;
            // The action and object are the ones last stored by Quest.SendAction; the object may
            // be null.
            if(!WorldVM.SI.cres.Call(out retv, C_ScriptFunction_RoundAction, Phase.situation, Quest.walker_action_act, Quest.walker_action_obj)) {
                return ErrorOccurred();
            }

            var ret = new RetInfo(retv);
            if(ret.is_failure) {            // error.
                return ErrorOccurred();
            }
            // Actions are refreshed again after the action runs, then the phase moves to
            // RoundNext.
            if(!ret.is_continue) {          // end this.
                Quest.UpdateWalkerActions();                
                InfoMenu.UpdateWorldMenu();
                InfoMenu.UpdateLocalMenu();
                Phase.Next();
            }

            return true;
        }

        // phase-process: RoundNext.
        private bool Proc_RoundNext() {
            if(Phase.situation.count == 0) {
                i_log.xxxDEBUGxxx("=== Proc_RoundNext ===");
            }

            // ret:(code [,retv]).
            object[] retv;
            if(!WorldVM.SI.cres.Call(out retv, C_ScriptFunction_RoundNext, Phase.situation)) {
                return ErrorOccurred();
            }

            var ret = new RetInfo(retv);
            if(ret.is_failure) {            // error.
                return ErrorOccurred();
            }
            if(!ret.is_continue) {          // end this.
                // Next leads from RoundNext back to RoundSetup and starts another round.
                Phase.Next();
            }

            return true;
        }

        // phase-process: QuestStop.
        private bool Proc_QuestStop() {
            if(Phase.situation.count == 0) {
                i_log.xxxDEBUGxxx("=== Proc_RoundStop ===");
            }

            // ret:(true/false, info).
            object[] retv;
            if(!WorldVM.SI.cres.Call(out retv, C_ScriptFunction_QuestStop, Phase.situation)) {
                return ErrorOccurred();
            }

            var ret = new RetInfo(retv);
            if(ret.is_failure) {            // error.
                return ErrorOccurred();
            }
            if(!ret.is_continue) {          // end this.
                // QuestStop, QuestClear and QuestFailure all lead back to Playable through Next.
                Phase.Next();
            }

            return true;
        }

        // phase-process: QuestClear.
        private bool Proc_QuestClear() {
            if(Phase.situation.count == 0) {
                i_log.xxxDEBUGxxx("=== Proc_RoundClear ===");
            }

            // ret:(true/false, info).
            object[] retv;
            if(!WorldVM.SI.cres.Call(out retv, C_ScriptFunction_QuestClear, Phase.situation)) {
                return ErrorOccurred();
            }

            var ret = new RetInfo(retv);
            if(ret.is_failure) {            // error.
                return ErrorOccurred();
            }
            if(!ret.is_continue) {          // end this.
                Phase.Next();
            }

            return true;
        }

        // phase-process: QuestFailure.
        private bool Proc_QuestFailure() {
            if(Phase.situation.count == 0) {
                i_log.xxxDEBUGxxx("=== Proc_RoundFailure ===");
            }

            // ret:(true/false, info).
            object[] retv;
            if(!WorldVM.SI.cres.Call(out retv, C_ScriptFunction_QuestFailure, Phase.situation)) {
                return ErrorOccurred();
            }

            var ret = new RetInfo(retv);
            if(ret.is_failure) {            // error.
                return ErrorOccurred();
            }
            if(!ret.is_continue) {          // end this.
                Phase.Next();
            }

            return true;
        }

        // Proc_Error.
        private bool Proc_Error() {
            if(Phase.situation.count == 0) {
                i_log.xxxDEBUGxxx("=== Proc_Error ===");
            }
            // Error has no exit here, and Next maps Error to itself. Only Phase.Change or the
            // quest setters leave it.
            return true;
        }


        // if error occurred.
        private bool ErrorOccurred() {
            // Returns false so callers can write `return ErrorOccurred();` in one step.
            Phase.ErrorOccurred();

            return false;
        }

        // return ret-infos.
        private ValueTuple<bool, string> ParseRetv(object[] _retv) {
            // Same decoding rules as the RetInfo constructor, but returned as a (code, info) pair.
            // For example, {true,""} gives (true, null).
            var ret = new ValueTuple<bool, string>(false, null);

            if(1 <= _retv.Length) {
                var boolv = _retv[0] as bool?;
                if(boolv == true) {
                    ret.Item1 = true;
                }
            }

            if(2 <= _retv.Length) {
                var strv = _retv[1] as string;
                if((strv != null) && (0 < strv.Length)) {
                    ret.Item2 = strv;
                }
            }

            return ret;
        }
    }
}
