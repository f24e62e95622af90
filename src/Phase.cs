/*
 * Holds the global game phase as a UniRx reactive property that other code can observe through
 * `rx`, and derives four boolean flags from it. The static constructor subscribes handlers that
 * run on each distinct change: they reset `situation.count` to -1 and recompute each flag from the
 * enum's declared order. PhaseProc increments `count` once per frame before dispatching, so the
 * first frame of a new phase sees 0. `Next` follows a fixed transition table, while the quest and
 * error methods jump straight to a given state.
 */
using System.Collections.Generic;
using UniRx;
using Sc;
using MazeWalker.VM;
using MazeWalker.LuaScript;

namespace MazeWalker {
    // phase manager.
    static public class Phase {
        /// <summary>
        /// The flags compare states with &lt;= and &gt;=, so inserting or reordering members
        /// changes which states count as norule, notheme, playable or in-play.
        /// </summary>
        public enum State {
            Boot,
            NoRule,
            LoadRule,
            NoTheme,
            LoadTheme,
            Playable,
            QuestInit,
            QuestStart,
            RoundSetup,
            RoundJudge,
            RoundInput,
            RoundAction,
            RoundNext,
            QuestStop,
            QuestClear,
            QuestFailure,
            Error,
        }

        [System.Serializable]
        public class PhaseStateReactiveProperty : ReactiveProperty<Phase.State> {
            public PhaseStateReactiveProperty(Phase.State _st) : base(_st) {
            }
        }

        /// <summary>
        /// `count` is the number of frames spent in the current phase, starting at 0, and
        /// `delta_time` is the last frame time. PhaseProc passes this object to every stage Lua
        /// function.
        /// </summary>
        public class PhaseSituation {
            public int  count      { get; set; }
            public float delta_time { get; set; }
            public bool is_first {
                get { return count == 0; }
            }

            public PhaseSituation() {
                count = 0;
                delta_time = 0;
            }
        }


        // current phase.
        private static PhaseStateReactiveProperty i_rx = new PhaseStateReactiveProperty(Phase.State.Boot);
        private static PhaseSituation i_situation = new PhaseSituation();
        public  static Phase.State     state          { get { return i_rx.Value; } }
        public  static PhaseStateReactiveProperty rx  { get { return i_rx; } }
        public  static PhaseSituation situation { get { return i_situation; } }

        // useful states.
        private static xBool i_is_norule;
        private static xBool i_is_notheme;
        private static xBool i_is_playable;
        private static xBool i_is_inplay;
        public  static bool is_norule { get { return i_is_norule.is_true; } }
        public  static bool is_notheme { get { return i_is_notheme.is_true; } }
        public  static bool is_playable { get { return i_is_playable.is_true; } }
        public  static bool is_inplay { get { return i_is_inplay.is_true; } }
        public  static bool is_round_input { get { return state == State.RoundInput; } }


        // constructor.
        static Phase() {
            i_rx.DistinctUntilChanged().Subscribe(
                _ =>
                {
                    // Setting -1 lets PhaseProc's increment bring it to 0 on the new phase's first
                    // frame. Because of DistinctUntilChanged, assigning the current state again
                    // does not reset the count.
                    i_situation.count = -1;
                }
            );

            i_is_norule = xBool.Create("is_norule", false);
            i_rx.DistinctUntilChanged().Subscribe(
                _ =>
                {
                    // True only for Boot and NoRule.
                    i_is_norule.val = (_ <= State.NoRule);
                }
            );

            i_is_notheme = xBool.Create("is_notheme", false);
            i_rx.DistinctUntilChanged().Subscribe(
                _ =>
                {
                    // True for Boot through NoTheme, which includes NoRule and LoadRule.
                    i_is_notheme.val = (_ <= State.NoTheme);
                }
            );

            i_is_playable = xBool.Create("is_playable", false);
            i_rx.DistinctUntilChanged().Subscribe(
                _ =>
                {
                    // True from Playable through QuestFailure, so it covers the whole quest and
                    // round loop but not Error or any loading state.
                    i_is_playable.val = ((State.Playable <= _) && (_ <= State.QuestFailure));
                }
            );

            i_is_inplay = xBool.Create("is_inplay", false);
            i_rx.DistinctUntilChanged().Subscribe(
                _ =>
                {
                    // True only for the four round states RoundSetup, RoundJudge, RoundInput and
                    // RoundAction.
                    i_is_inplay.val = ((State.RoundSetup <= _) && (_ <= State.RoundNext));
                }
            );
        }


        // import.
        public static void Change(State _s) {
            i_rx.Value = _s;
        }
        // import.
        public static void Next() {
            // The table is rebuilt on every call. Rounds loop from RoundNext back to RoundSetup,
            // each quest end state returns to Playable, and Error maps to itself, so Next never
            // leaves Error.
            Dictionary<Phase.State, Phase.State> next_list = new Dictionary<Phase.State, Phase.State>
            {
                { State.Boot,          State.NoRule },
                { State.NoRule,        State.LoadRule },
                { State.LoadRule,      State.NoTheme },
                { State.NoTheme,       State.LoadTheme },
                { State.LoadTheme,     State.Playable },
                { State.Playable,      State.QuestInit },
                { State.QuestInit,     State.QuestStart },
                { State.QuestStart,    State.RoundSetup },
                { State.RoundSetup,    State.RoundJudge },
                { State.RoundJudge,    State.RoundInput },
                { State.RoundInput,    State.RoundAction },
                { State.RoundAction,   State.RoundNext },
                { State.RoundNext,     State.RoundSetup },
                { State.QuestStop,     State.Playable },
                { State.QuestClear,    State.Playable },
                { State.QuestFailure,  State.Playable },
                { State.Error,         State.Error },
            };
            i_rx.Value = next_list[i_rx.Value];
        }

        // import.
        public static void QuestStart() {
            // Enters QuestInit rather than QuestStart, so seed, stage and walker setup run before
            // the Lua QuestStart function.
            i_rx.Value = State.QuestInit;
        }
        // import.
        public static void QuestStop() {
            i_rx.Value = State.QuestStop;
        }
        // import.
        public static void QuestClear() {
            i_rx.Value = State.QuestClear;
        }
        // import.
        public static void QuestFailure() {
            i_rx.Value = State.QuestFailure;
        }

        // import.
        public static void ErrorOccurred() {
            i_rx.Value = State.Error;
        }
    }
}
