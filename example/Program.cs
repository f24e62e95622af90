// Unity's part, on the console: a GameObject with PhaseProc and MenuProc, Start once, then per
// frame Update and OnGUI. The GUI text is printed when it changed. Each line of standard input is
// a click (a button's label, newlines read as spaces). A line read while the program is busy (its
// text changes from frame to frame) is offered in each following frame until a frame shows it as
// an enabled button; when the phase machine waits and the text stays the same, a click that nothing
// took is dropped and the next line is read. The program ends at the end of the input.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using UnityEngine;
using MazeWalker;

var waiting = new[] { Phase.State.Playable, Phase.State.RoundInput, Phase.State.NoRule, Phase.State.NoTheme, Phase.State.Error };
var game = new GameObject("Game");
game.AddComponent<PhaseProc>();
game.AddComponent<MenuProc>();
ConsolePlayer.Start(game);

// standard input is read on its own thread, so a line typed or waiting reaches a busy program.
var input = new BlockingCollection<string>();
new Thread(() => {
    for(var line = Console.ReadLine(); line != null; line = Console.ReadLine()) {
        input.Add(line);
    }
    input.CompleteAdding();
}) { IsBackground = true }.Start();

string shown = null;
string click = null;
while(true) {
    var text = ConsolePlayer.Frame(game, click);
    if(click != null && text.Contains($"[{click}]")) {
        click = null;
    }
    if(text != shown) {
        Console.WriteLine(text);
        Console.WriteLine(new string('-', 40));
        shown = text;
        if(click == null && input.TryTake(out click)) {
            Console.WriteLine("> " + click);
        }
    }
    else if(waiting.Contains(Phase.state)) {
        if(!input.TryTake(out click, Timeout.Infinite)) {
            break;
        }
        Console.WriteLine("> " + click);
    }
}
