// Unity's part, on the console: a GameObject with PhaseProc and MenuProc, Start once, then per
// frame Update and OnGUI. The GUI text is printed when it changed; when the phase machine waits
// and the text stays the same, one line of standard input is the next click (a button's label,
// newlines read as spaces). The program ends at the end of the input.
using System;
using System.Linq;
using UnityEngine;
using MazeWalker;

var waiting = new[] { Phase.State.Playable, Phase.State.RoundInput, Phase.State.NoRule, Phase.State.NoTheme, Phase.State.Error };
var game = new GameObject("Game");
game.AddComponent<PhaseProc>();
game.AddComponent<MenuProc>();
ConsolePlayer.Start(game);

string shown = null;
string click = null;
while(true) {
    var text = ConsolePlayer.Frame(game, click);
    click = null;
    if(text != shown) {
        Console.WriteLine(text);
        Console.WriteLine(new string('-', 40));
        shown = text;
    }
    else if(waiting.Contains(Phase.state)) {
        click = Console.ReadLine();
        if(click == null) {
            break;
        }
        Console.WriteLine("> " + click);
    }
}
