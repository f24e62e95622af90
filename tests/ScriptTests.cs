/*
 * Checks the lower layers under the jobs: Cres reads, writes and calls into the Lua state, the
 * rule and stage loaders, and the walker script run through Walker. The failures tested here come
 * back as false, null or default values rather than exceptions. Each test boots through Game
 * first, and a test that changes Config or writes a walker file restores it in finally.
 */
using System.IO;
using Xunit;
using XLua;
using Sc;
using MazeWalker.VM;
using MazeWalker.LuaScript;

namespace MazeWalker.Tests {
    // The rules and error paths under the jobs: the Lua state, the loaders and the walker script.
    public class ScriptTests {
        [Fact]
        public void Cres_gives_default_or_false_for_missing_values_and_failing_calls() {
            Game.Boot();
            var cres = WorldVM.SI.cres;
            cres.DoString("t = { n = 7, s = 'x', f = function() error('broken') end, g = function(a) return a, 'ok' end }");
            Assert.Equal(7, cres.Get<int>("t.n", true));
            // A value of the wrong type reads as the type's default (here 0), and a path through a
            // missing table gives false with null.
            Assert.Equal(0, cres.Get<int>("t.s", true));
            Assert.False(cres.Get<string>("t.none.x", out var s, false));
            Assert.Null(s);
            Assert.False(cres.Set("t.none.x", 1));
            // A chunk that is not valid Lua, a call that raises an error and a call to a missing
            // function all return false.
            Assert.False(cres.DoString("this is not lua"));
            Assert.False(cres.Call(out var retv, "t.f"));
            Assert.Empty(retv);
            Assert.False(cres.Call(out retv, "t.none"));
            Assert.True(cres.Call(out retv, "t.g", cres.Get<LuaTable>("t", false)));
            // The table passed in comes back as a LuaTable, and the Lua integer 7 inside it reads
            // as the long 7L.
            Assert.Equal(7L, ((LuaTable)retv[0]).Get<string, object>("n"));
            Assert.Equal("ok", retv[1]);

            cres.DoString("t.seq = { 'a', 'b' }; t.mixed = { 'a', x = 1 }; t.gap = { [2] = 'b' }");
            // Index keys are returned only for tables keyed 1 to n with no other keys; a mixed
            // table or a gap gives null.
            Assert.Equal(new[] { 1, 2 }, Cres.GetIndexKeys(cres.Get<LuaTable>("t.seq", false)));
            Assert.Null(Cres.GetIndexKeys(cres.Get<LuaTable>("t.mixed", false)));
            Assert.Null(Cres.GetIndexKeys(cres.Get<LuaTable>("t.gap", false)));
        }

        [Fact]
        public void Rule_and_stage_load_only_what_exists_and_a_seed_makes_one_maze() {
            Game.Boot();
            Game.StartQuest();
            var maze = Game.Rows("stage.maze.map");
            // The same stage and seed rebuild the same rows, seed 6 builds different ones, and an
            // unknown stage name fails.
            Assert.True(Stage.Generate("Stage1", Config.data.stage.seed));
            Assert.Equal(maze, Game.Rows("stage.maze.map"));
            Assert.True(Stage.Generate("Stage1", 6));
            Assert.NotEqual(maze, Game.Rows("stage.maze.map"));
            Assert.False(Stage.Generate("Nothing", 5));

            var rulename = Config.data.rulename;
            Config.data.rulename = "Nothing";
            // With an unknown rule name the load fails; the name is put back at once for the tests
            // that follow.
            Assert.False(Rule.Load());
            Config.data.rulename = rulename;
        }

        [Fact]
        public void Walker_script_hands_back_act_and_object_and_fails_on_error_or_no_act() {
            Game.Boot();
            Game.StartQuest();
            var path = FileLister.WalkerFile("Test");
            try {
                File.WriteAllText(path, "function Action() return 'UseItem', walker.inventory.key and 'key' or 'none' end");
                WorldVM.SI.cres.DoString("walker.inventory.key = 1");
                Assert.True(Walker.Start("Test"));
                Assert.True(Walker.Action(out var act, out var obj));
                // The script reads walker.inventory from Lua, so setting key there beforehand
                // makes Action answer with the object 'key'.
                Assert.Equal(("UseItem", "key"), (act, obj));

                var inventory = LocalVM.SI.cres.Get<Inventory>("cs.inventory", false);
                // Inside LocalVM the inventory is read-only: Add and Consume both return 0 and the
                // count stays at 1.
                Assert.True(inventory.is_readonly);
                Assert.Equal(0, inventory.Add("key", 1));
                Assert.Equal(0, inventory.Consume("key", 1));
                Assert.Equal(1, inventory.GetItemCount("key"));

                File.WriteAllText(path, "function Action() return nil end");
                Assert.True(Walker.Start("Test"));
                // A script that returns nil, and one that raises an error, both make Action fail
                // even though Start succeeds.
                Assert.False(Walker.Action(out act, out obj));
                File.WriteAllText(path, "function Action() error('broken') end");
                Assert.True(Walker.Start("Test"));
                Assert.False(Walker.Action(out act, out obj));

                // An empty name starts successfully but leaves no active walker, so Action fails;
                // an unknown name fails at Start.
                Assert.True(Walker.Start(""));
                Assert.False(Walker.is_active);
                Assert.False(Walker.Action(out act, out obj));
                Assert.False(Walker.Start("Nothing"));
            }
            finally {
                File.Delete(path);
            }
        }

        [Fact]
        public void Script_mode_needs_a_walker_script() {
            var walkername = Config.data.walkername;
            try {
                Config.data.walkername = "";
                Game.Boot();
                var text = Game.StartQuest();
                // With no walker name configured, Script shows only in parentheses, and clicking
                // it leaves the mode at Manual.
                Assert.Contains("(Script)", text);
                Assert.Contains("Mode: Manual  (Manual)  (Script)", Game.Click("Script"));
            }
            finally {
                Config.data.walkername = walkername;
            }
        }
    }
}
