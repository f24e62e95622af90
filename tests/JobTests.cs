/*
 * Drives the program through Game's frame loop and checks, job by job, the phases entered, the Lua
 * values held by WorldVM and the GUI text of the last frame. Most tests begin with Game.Boot,
 * which empties the sprite bank, re-enters Boot and clears Game.states, so the phase order the
 * assertions compare is only that of the current test. Config and the phase machine are static, so
 * tests that change Config names or files put the saved values back in finally blocks.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;
using XLua;
using Sc;
using MazeWalker.VM;
using MazeWalker.LuaScript;

namespace MazeWalker.Tests {
    // One test a job of the program (JOBS.md), driven through frames and clicks where a player acts.
    public class JobTests {
        // the shortest way through the shipped stage (seed 5) by hand.
        const string C_ManualClear = "LFFRFFFFFFRFFRFFFFPLLFFFFLFFFFUFFLFFLFFRFFFFRFFRFF";

        [Fact]
        public void Boot_loads_the_configured_rule_and_theme_and_reaches_Playable() {
            // Boot runs frames until the phase machine waits, so the returned text is the GUI of
            // that last frame; a label in brackets, as in [Quest Start], is the form Game.Offer
            // reads as an enabled button.
            var text = Game.Boot();
            Assert.Equal(Phase.State.Playable, Phase.state);
            Assert.Contains("item_table.key.mapchip: k", text);
            Assert.Contains("[Quest Start]", text);
            // Game.Boot empties the sprite bank before re-entering Boot, so this sprite has to
            // come from the boot itself.
            Assert.NotNull(uSpriteObjBank.Get("background"));
        }

        [Fact]
        public void Quest_start_builds_the_seeded_stage_and_waits_for_the_walker() {
            Game.Boot();
            // Boot's own states are dropped here so that Take(5) below starts at the quest's first
            // state.
            Game.states.Clear();
            var text = Game.StartQuest();
            // The quest must enter these five states in this order; Take(5) ignores whatever
            // follows RoundInput.
            Assert.Equal(new[] { Phase.State.QuestInit, Phase.State.QuestStart, Phase.State.RoundSetup, Phase.State.RoundJudge, Phase.State.RoundInput }, Game.states.Take(5));
            // Row 8 is a 1-based Lua index into the maze built from the configured stage and seed;
            // a change to either changes this row.
            Assert.Equal("#.....D.#", WorldVM.SI.cres.Get<LuaTable>("stage.maze.map", false).Get<int, string>(8));
            Assert.True(Walker.is_active);
            Assert.True(WalkerMenu.xt.rgui.folder.isOpen);
            Assert.Contains("[Turn Left]  [Move Forward]  [Turn Right]", text);
        }

        [Fact]
        public void Manual_play_clears_the_stage_from_the_walker_panel() {
            Game.Boot();
            Game.StartQuest();
            // The walker panel in manual mode offers no backward move.
            Assert.DoesNotContain("Move Backward", Game.text);
            // Other: an offered action chosen, then sent with no object.
            Game.Click("TurnLeft");
            // This label differs from the one above only by its trailing space, so the two clicks
            // reach two different buttons.
            Game.Click("TurnLeft ");
            // The action sent this way carries an empty string as its object, not null.
            Assert.Equal(("TurnLeft", ""), (Quest.walker_action_act, Quest.walker_action_obj));
            // The leading L of the route is dropped because the TurnLeft sent through Other
            // already made that turn; every other letter is clicked through Game.Play.
            Game.Play(C_ManualClear.Substring(1));
            // TakeLast(2) checks both the end of the quest and the return to Playable afterwards.
            Assert.Equal(new[] { Phase.State.QuestClear, Phase.State.Playable }, Game.states.TakeLast(2));
            // Once the stage is cleared, Turn Left shows in parentheses instead of the bracket
            // form of an enabled button.
            Assert.Contains("(Turn Left)", Game.text);
        }

        [Fact]
        public void Script_play_steps_and_runs_the_walker_script_to_the_goal() {
            Game.Boot();
            Game.StartQuest();
            Game.Click("Script");
            Game.Click("Step ❯");
            // A single Step plays exactly one round, and its action is the walker script's first
            // answer.
            Assert.Equal((1, "TurnLeft"), (WorldVM.SI.cres.Get<int>("stage.round", false), Quest.walker_action_act));
            // Stop during a run holds the round: later frames wait in round input.
            Game.Offer("Run ▶");
            // Offer clicks on every frame until the label shows as an enabled button and gives up
            // with a TimeoutException after 100 frames.
            Game.Offer("Stop ■");
            // The round read just after Stop is the reference: Game.Run then drives frames until
            // the machine waits, and the round must not have moved.
            var round = WorldVM.SI.cres.Get<int>("stage.round", false);
            Game.Run();
            Assert.Equal((round, Phase.State.RoundInput), (WorldVM.SI.cres.Get<int>("stage.round", false), Phase.state));
            // A run left on in manual mode ends with play: the next quest's script waits for Run.
            Game.Offer("Run ▶");
            Game.Offer("Manual");
            Game.Click("Quest Stop");
            Game.StartQuest();
            round = WorldVM.SI.cres.Get<int>("stage.round", false);
            Game.Click("Script");
            // Switching to Script on the new quest leaves the round and the phase unchanged, so
            // the script is not running on its own.
            Assert.Equal((round, Phase.State.RoundInput), (WorldVM.SI.cres.Get<int>("stage.round", false), Phase.state));
            Game.Click("Run ▶");
            Assert.Equal(new[] { Phase.State.QuestClear, Phase.State.Playable }, Game.states.TakeLast(2));
            // This round count belongs to the full scripted run of the configured walker script on
            // the seeded stage; a change to either of them changes it.
            Assert.Equal(78, WorldVM.SI.cres.Get<int>("stage.round", false));
        }

        [Fact]
        public void Quest_ends_in_failure_at_the_round_limit_by_stop_and_in_error() {
            Game.Boot();
            Game.StartQuest();
            // 300 left turns never move the walker, so the quest runs into its round limit and has
            // to end in QuestFailure.
            Game.Play(new string('L', 300));
            Assert.Equal(new[] { Phase.State.QuestFailure, Phase.State.Playable }, Game.states.TakeLast(2));

            Game.StartQuest();
            Game.Click("Quest Stop");
            Assert.Equal(new[] { Phase.State.QuestStop, Phase.State.Playable }, Game.states.TakeLast(2));

            Game.StartQuest();
            // Redefining stage.RoundJudge in Lua takes effect at once, so the next round, started
            // by the click below, ends in Error.
            WorldVM.SI.cres.DoString("function stage.RoundJudge() return false end");
            Game.Click("Turn Left");
            Assert.Equal(Phase.State.Error, Phase.state);

            // The phase sits in Error at this point, so a fresh Boot is needed before another
            // quest can start.
            Game.Boot();
            Game.StartQuest();
            // A Lua error raised inside RoundNext must also lead to Error rather than escape as an
            // exception.
            WorldVM.SI.cres.DoString("function stage.RoundNext() error('broken') end");
            Game.Click("Turn Left");
            Assert.Equal(Phase.State.Error, Phase.state);
        }

        [Fact]
        public void Reload_of_rule_and_theme_falls_back_when_missing() {
            Game.Boot();
            var rulename = Config.data.rulename;
            var themename = Config.data.themename;
            try {
                Phase.Change(Phase.State.LoadRule);
                Game.Run();
                // Loading the rule on its own stops at NoTheme; the theme has to be loaded after
                // it to get back to Playable.
                Assert.Equal(Phase.State.NoTheme, Phase.state);
                Phase.Change(Phase.State.LoadTheme);
                Game.Run();
                Assert.Equal(Phase.State.Playable, Phase.state);
                Assert.NotNull(uSpriteObjBank.Get("background"));

                // An unknown theme name leaves the machine waiting in NoTheme, and an unknown rule
                // name below leaves it in NoRule.
                Config.data.themename = "Missing";
                Phase.Change(Phase.State.LoadTheme);
                Game.Run();
                Assert.Equal(Phase.State.NoTheme, Phase.state);

                Config.data.rulename = "Missing";
                Phase.Change(Phase.State.LoadRule);
                Game.Run();
                Assert.Equal(Phase.State.NoRule, Phase.state);
            }
            finally {
                // Restoring the names does not move the phase; a test that runs later needs Boot
                // to leave NoRule.
                Config.data.rulename = rulename;
                Config.data.themename = themename;
            }
        }

        [Fact]
        public void Config_setters_keep_only_existing_names_and_Save_writes_what_Load_reads() {
            // The config file on disk is read first and written back in finally, so Save below
            // leaves no lasting change to the file.
            var saved = File.ReadAllText(Dir.MakePath("config/config.yaml"));
            try {
                Config.SetRulename("Nothing");
                // An unknown name empties the field instead of keeping the earlier value; the same
                // holds for the stage and theme names.
                Assert.Equal("", Config.data.rulename);
                Config.SetRulename("Maze");
                Config.SetStagename("Nothing");
                Assert.Equal("", Config.data.stage.name);
                Config.SetStagename("Stage1");
                Config.SetThemename("Nothing");
                Config.SetWalkername("LeftHand");
                Config.data.stage.seed = 42;
                Config.Save();

                // Setting the private static s_instance field to null makes the next Config.data
                // access build a new instance, and the tuple below shows that it reads back what
                // Save wrote.
                typeof(Config).GetField("s_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
                Assert.Equal(("Maze", "Stage1", 42, "", "LeftHand"), (Config.data.rulename, Config.data.stage.name, Config.data.stage.seed, Config.data.themename, Config.data.walkername));
            }
            finally {
                File.WriteAllText(Dir.MakePath("config/config.yaml"), saved);
                // Cleared again after the file is restored, so later tests do not keep the test
                // values in memory.
                typeof(Config).GetField("s_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            }
        }

        [Fact]
        public void Info_views_reread_their_tables_at_each_update() {
            Game.Boot();
            Game.StartQuest();
            WorldVM.SI.cres.DoString("walker.note = 'seen'");
            // The world view picks up a value written in Lua after the quest started, and
            // UpdateWorldMenu reports the change with true.
            Assert.True(InfoMenu.UpdateWorldMenu());
            Assert.Equal("seen", InfoMenu.world_view_list[0].xt.dic["note"].val);
            // The local view reports no change until Walker.Action has run; after that it shows
            // the note as well.
            Assert.False(InfoMenu.UpdateLocalMenu());
            Assert.True(Walker.Action(out _, out _));
            Assert.True(InfoMenu.UpdateLocalMenu());
            Assert.Equal("seen", InfoMenu.local_view_list[0].xt.dic["note"].val);
            WorldVM.SI.cres.DoString("rule = nil");
            // With rule set to nil, the env view update returns false and leaves an empty
            // dictionary.
            Assert.False(InfoMenu.UpdateEnvMenu());
            Assert.Empty(InfoMenu.env_view_list[0].xt.dic);
        }

        [Fact]
        public void Walker_library_moves_turns_marks_and_keeps_the_inventory() {
            Game.Boot();
            Game.StartQuest();
            var walker = WorldVM.SI.cres.Get<World_libcs_Walker>("cs.walker", false);
            // The same cell gets two answers: IsValidWalkerPos rejects it, while SetPos takes it
            // and moves the walker there.
            Assert.False(walker.IsValidWalkerPos(0, 0, 0));
            Assert.True(walker.SetPos(0, 0, 0));
            Assert.Equal((0, 0), (walker.x, walker.y));
            walker.SetPos(1, 1, 1);
            // From (1,1) in direction 1, a move of 3 fails and leaves the walker in place, while a
            // move of 2 takes x from 1 to 3.
            Assert.False(walker.MoveForward(3));
            Assert.Equal((1, 1), (walker.x, walker.y));
            Assert.True(walker.MoveForward(2));
            Assert.Equal((3, 1), (walker.x, walker.y));
            walker.TurnLeft();
            walker.TurnLeft();
            // The turns step the direction modulo 4: starting at 1, two left turns give 0 and then
            // 3, and one right turn takes 3 back to 0.
            Assert.Equal(3, walker.d);
            walker.TurnRight();
            Assert.Equal(0, walker.d);
            walker.TurnLeft();
            // Only a single character is accepted as a mapchip; here "k" is written into the maze
            // at the walker's cell (3,1).
            Assert.False(walker.SetMapchip("ab"));
            Assert.True(walker.SetMapchip("k"));
            Assert.Equal("k", WorldVM.SI.GetMazemap().Get(3, 1));
            Assert.True(walker.UpdateWalkermap());
            // The walker map is the 3x3 block around the walker with @ in the middle, while the
            // chip under the walker is kept apart in current_mapchip.
            Assert.Equal(new[] { "#.#", ".@#", "###" }, Game.Rows("walker.map"));
            Assert.Equal("k", walker.current_mapchip);

            var inv = walker.inventory;
            // The test expects Add("key", -2) to return 2 and to leave key as the only entry, with
            // a count of 1.
            Assert.Equal(2, inv.Add("key", -2));
            Assert.True(inv.IsExist("key"));
            Assert.Equal(new[] { "key" }, inv.GetList());
            Assert.Equal("key", inv.GetNameListTable().Get<int, string>(1));
            Assert.Equal(1, inv.count);
            // Consuming more than is held returns 0 and removes the entry, so both the item count
            // and the entry count fall to 0.
            Assert.Equal(0, inv.Consume("key", 5));
            Assert.Equal(0, inv.GetItemCount("key"));
            Assert.Equal(0, inv.count);
        }

        [Fact]
        public void Item_library_finds_items_by_name_and_mapchip() {
            Game.Boot();
            Game.StartQuest();
            var items = WorldVM.SI.cres.Get<ItemTable>("cs.items", false);
            Assert.True(items.IsItem("k"));
            // IsItem is true only for a mapchip that belongs to an item, so ".", a plain floor
            // chip, and "kk", two characters, are both rejected.
            Assert.False(items.IsItem("."));
            Assert.False(items.IsItem("kk"));
            Assert.Null(items.GetItemByName("sword"));
            Assert.Null(items.GetItemByMapchip(""));
            var key = items.GetItemByMapchip("k");
            Assert.Equal(("key", "k", ".", "D"), (key.name, key.mapchip, key.pickuped_mapchip, key.usable_mapchips));
            Assert.True(key.IsUsable("D"));
            Assert.False(key.IsUsable("#"));
            WorldVM.SI.cres.DoString("rule.item_table.key.pickup = 'xy'");
            // After the key's pickup field is set to a two-character string, the key is no longer
            // found by name.
            Assert.Null(items.GetItemByName("key"));
        }

        [Fact]
        public void Maps_check_their_sizes_chips_and_positions() {
            Game.Boot();
            var cres = WorldVM.SI.cres;
            cres.DoString("t = {}");
            // Widths and heights are checked: a width of 2, a height of 65, a maze width of 65 and
            // a two-character wall are all rejected, while a width of 64 is accepted.
            Assert.Null(Map.CreateBlankMap(cres, "t.m", 2, 3, "."));
            Assert.Null(Map.CreateBlankMap(cres, "t.m", 3, 65, "."));
            Assert.Null(Map.CreateBlankMazemap(cres, "t.m", 65, 3, ".", "#"));
            Assert.Null(Map.CreateBlankMazemap(cres, "t.m", 5, 5, ".", "##"));
            Assert.NotNull(Map.CreateBlankMap(cres, "t.m", 64, 3, "."));
            var map = Map.CreateBlankMazemap(cres, "t.m", 5, 3, ".", "#");
            // The maze form draws a wall border around the blank inside, five wide and three high.
            Assert.Equal(new[] { "#####", "#...#", "#####" }, Game.Rows("t.m"));
            Assert.True(map.Set(2, 1, "x"));
            Assert.False(map.Set(5, 1, "x"));
            Assert.False(map.Set(1, 1, "xy"));
            // A cell outside the map reads as "?", and Set fails both outside the map (x 5 on a
            // width of 5) and for a two-character chip.
            Assert.Equal("?", map.Get(-1, 0));
            Assert.True(map.Replace("x", "y"));
            Assert.True(map.IsContain("y"));
            Assert.False(map.IsContain("x"));
            // Map.Create reads the Lua table again, so the "y" seen here shows that Set and
            // Replace wrote into Lua; row 1 reads '#', 'y', '.' and '#' at x 0, 2, 3 and 4.
            Assert.Equal("#y.#", Map.Create(cres, "t.m").Get(0, 1) + Map.Create(cres, "t.m").Get(2, 1) + map.Get(3, 1) + map.Get(4, 1));
            Assert.True(map.IsInside(4, 2) && !map.IsInside(5, 2));
            // Column 4 is inside the map but fails IsInsideOuter, so that check leaves out the
            // border column.
            Assert.True(map.IsInsideOuter(3, 1) && !map.IsInsideOuter(4, 1));
            Assert.Null(Map.Create(cres, "t.m.1"));

            cres.DoString("t.g = { ' ab', 'x12', 'y34' }; t.odd = { 'ab', 'abc' }; t.hole = { [1] = 'ab', [3] = 'ab' }");
            var grid = StringArrayMap.Create(cres.Get<LuaTable>("t.g", false));
            // The first row holds the column names and the first character of each row is that
            // row's name, so row y and column a give '3' from "y34".
            Assert.Equal("3", grid.GetByTableRC("y", "a"));
            Assert.Equal("?", grid.GetByTableRC("z", "a"));
            grid.SetUnknownChar("*");
            // The corner space is not a column name, so it reads as the unknown character, which
            // is "*" after SetUnknownChar.
            Assert.Equal("*", grid.GetByTableRC("x", " "));
            // Positions are in raw string coordinates, a 0-based character index and row index, so
            // '3' in "y34" is at (1,2); a two-character mark gives (-1,-1).
            Assert.Equal((1, 2), grid.GetMarkPos("3"));
            Assert.Equal((-1, -1), grid.GetMarkPos("34"));
            // Rows of different lengths, a table with a missing index and a plane of width 0 all
            // give null.
            Assert.Null(StringArrayMap.Create(cres.Get<LuaTable>("t.odd", false)));
            Assert.Null(StringArrayMap.Create(cres.Get<LuaTable>("t.hole", false)));
            Assert.Null(StringArrayMap.CreatePlane(0, 1, "."));

            // The indexer takes a row name and a column name, so ['x','b'] reads '2' from "x12";
            // an unknown row gives C_MapChip_Error.
            Assert.Equal('2', MapchipConverter.Create(cres, "t.g")['x', 'b']);
            Assert.Equal(MapchipConverter.C_MapChip_Error, MapchipConverter.Create(cres, "t.g")['z', 'b']);
            Assert.Null(MapchipConverter.Create(cres, "t.odd"));
            Assert.Null(MapchipConverter.Create(cres, "t.none"));
        }

        [Fact]
        public void Walker_map_reads_cells_relative_to_the_walker() {
            Game.Boot();
            Game.StartQuest();
            WorldVM.SI.cres.DoString("walker.map = { 'k3.', '#@D', '...' }; walker.current_mapchip = 'G'");
            var map = WalkerMap.Create(WorldVM.SI);
            // Cells are taken relative to the walker, with +y meaning the row above, so (0,1)
            // reads '3' from the top row; (0,0) reads current_mapchip instead of '@'.
            Assert.Equal(("G", "3", "#", "D", "."), (map.Get(0, 0), map.Get(0, 1), map.Get(-1, 0), map.Get(1, 0), map.Get(0, -1)));
            Assert.True(map.CanEnter(0, -1));
            // '.' can be entered and 'D' cannot, 'k' at (-1,1) can be picked up, and '3' counts as
            // a prowler while '.' does not.
            Assert.False(map.CanEnter(1, 0));
            Assert.True(map.CanPickup(-1, 1));
            Assert.True(map.IsProwler(0, 1));
            Assert.False(map.IsProwler(1, 1));
            Assert.False(map.is_readonly);
            WorldVM.SI.cres.DoString("walker.map = { '...' }");
            // A walker map of a single row is not accepted.
            Assert.Null(WalkerMap.Create(WorldVM.SI));
        }

        [Fact]
        public void Sprite_bank_keeps_names_unique_per_group_and_the_theme_clears_it() {
            Game.Boot();
            // The theme has already registered "background" in the default group, so cs.sprite
            // cannot add a second sprite under that name.
            Assert.False(WorldVM.SI.cres.Get<World_libcs_Sprite>("cs.sprite", false).Add("background"));
            // Names must be unique only within a group: the first "background" in "fx" is
            // accepted, the second is refused.
            Assert.True(uSpriteObjBank.RegistAt("fx", new UnityEngine.GameObject("background").AddComponent<uSpriteObj>()));
            Assert.False(uSpriteObjBank.RegistAt("fx", new UnityEngine.GameObject("background").AddComponent<uSpriteObj>()));
            Assert.Contains(UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects(), o => o.name == uSpriteObjBank.C_RootGameObjectName);
            Assert.Null(uSpriteObjBank.GetFrom("nothing", "background"));
            Assert.Null(uSpriteObjBank.Get("nothing"));
            // Removing a name that is not there changes nothing, and the fx sprite is still found
            // afterwards.
            uSpriteObjBank.RemoveAt("fx", "nothing");
            Assert.NotNull(uSpriteObjBank.GetFrom("fx", "background"));
            // Inactivating the theme empties every group, both "fx" and the default one.
            Assert.True(Theme.Inactivate());
            Assert.Null(uSpriteObjBank.GetFrom("fx", "background"));
            Assert.Null(uSpriteObjBank.Get("background"));
        }

        [Fact]
        public void Phase_moves_and_flags_follow_the_state_order() {
            // This test does not boot; it sets the static phase directly, and NoRule also counts
            // as having no theme.
            Phase.Change(Phase.State.NoRule);
            Assert.True(Phase.is_norule && Phase.is_notheme && !Phase.is_playable);
            // Two Next calls from NoRule land on NoTheme, so exactly one state lies between them.
            Phase.Next();
            Phase.Next();
            Assert.Equal(Phase.State.NoTheme, Phase.state);
            Assert.True(!Phase.is_norule && Phase.is_notheme);
            Phase.Change(Phase.State.RoundNext);
            Assert.True(Phase.is_inplay && Phase.is_playable && !Phase.is_round_input);
            Phase.Next();
            // After RoundNext comes RoundSetup, and two more steps, through RoundJudge, reach
            // round input.
            Assert.Equal(Phase.State.RoundSetup, Phase.state);
            Phase.Next();
            Phase.Next();
            Assert.True(Phase.is_round_input);
            Phase.QuestClear();
            Assert.False(Phase.is_inplay);
            Phase.Next();
            Assert.Equal(Phase.State.Playable, Phase.state);
            Phase.QuestStart();
            // QuestStart enters QuestInit, which does not count as in play yet.
            Assert.Equal(Phase.State.QuestInit, Phase.state);
            Assert.False(Phase.is_inplay);
            Phase.ErrorOccurred();
            Phase.Next();
            // ErrorOccurred takes effect on the next Next call, and Error is not playable.
            Assert.True(Phase.state == Phase.State.Error && !Phase.is_playable);

            WalkerActionHistory.Reset();
            // This history was created before the Set calls and still shows them, so it reads the
            // shared state on every access.
            var history = WalkerActionHistory.Create();
            Assert.Equal("", history.last_move_action);
            WalkerActionHistory.Set("TurnLeft", null);
            WalkerActionHistory.Set("UseItem", "key");
            // prev_action and prev_object hold the most recent Set, while last_move_action keeps
            // TurnLeft, because UseItem does not count as a move.
            Assert.Equal(("UseItem", "key", "TurnLeft"), (history.prev_action, history.prev_object, history.last_move_action));
        }
    }
}
