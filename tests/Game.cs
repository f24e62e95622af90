using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UniRx;
using Xunit;

// The phase machine and the VMs are static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MazeWalker.Tests {
    // The program as Unity joins it, started once: a GameObject with PhaseProc and MenuProc, and per
    // frame Update and OnGUI; clicks go through the stand-in GUI.
    static class Game {
        static readonly Phase.State[] s_waiting = { Phase.State.Playable, Phase.State.RoundInput, Phase.State.NoRule, Phase.State.NoTheme, Phase.State.Error };
        static GameObject s_game;

        // the GUI text of the last frame, and the states entered since the last Boot.
        public static string text;
        public static List<Phase.State> states = new List<Phase.State>();

        // boots anew, up to Playable.
        public static string Boot() {
            if(s_game == null) {
                s_game = new GameObject("Game");
                s_game.AddComponent<PhaseProc>();
                s_game.AddComponent<MenuProc>();
                ConsolePlayer.Start(s_game);
                Phase.rx.Subscribe(states.Add);
            }
            // a program started anew has no sprites yet.
            Sc.uSpriteObjBank.RemoveAll();
            Phase.Change(Phase.State.Boot);
            states.Clear();
            return Run();
        }

        // Quest Start, in manual mode.
        public static string StartQuest() {
            Click("Quest Start");
            return Click("Manual");
        }

        // one frame with the click, then frames until the phase machine waits with the same text.
        public static string Click(string _label) {
            text = ConsolePlayer.Frame(s_game, _label);
            return Run();
        }

        // the click offered frame by frame until a frame shows it as an enabled button, as the start
        // offers a line read while the program is busy.
        public static void Offer(string _label) {
            for(int i = 0; i < 100; i++) {
                text = ConsolePlayer.Frame(s_game, _label);
                if(text.Contains($"[{_label}]")) {
                    return;
                }
            }
            throw new TimeoutException(_label);
        }

        public static string Run() {
            for(int i = 0; i < 20000; i++) {
                var prev = text;
                text = ConsolePlayer.Frame(s_game);
                if((text == prev) && s_waiting.Contains(Phase.state)) {
                    return text;
                }
            }
            throw new TimeoutException(Phase.state.ToString());
        }

        // the rows of a map in WorldVM.
        public static string[] Rows(string _path) {
            var lt = MazeWalker.VM.WorldVM.SI.cres.Get<XLua.LuaTable>(_path, false);
            return Enumerable.Range(1, lt.Length).Select(i => lt.Get<int, string>(i)).ToArray();
        }

        // clicks per letter: L, F, R turn and move, P picks up, U selects the key and uses it.
        public static void Play(string _moves) {
            var labels = new Dictionary<char, string[]> {
                { 'L', new[] { "Turn Left" } }, { 'F', new[] { "Move Forward" } }, { 'R', new[] { "Turn Right" } },
                { 'P', new[] { "Pickup" } }, { 'U', new[] { "key", "UseItem key" } },
            };
            foreach(var label in _moves.SelectMany(c => labels[c])) {
                Click(label);
            }
        }
    }
}
