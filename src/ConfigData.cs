using Sc;

namespace MazeWalker {
    // データ定義: config.yaml
    // rulename     : Rule.lua
    // themename    : Themes/?/theme.lua
    // stage.name   : Themes/?/Stages/*.lua
    // stage.seed   : Random number to make stage.
    // walkername   : Walkers/?.lua
    public class ConfigData {
        public string rulename;
        public string themename;
        /// <summary>
        /// A struct: changing Config.data.stage.seed works only because data returns the class
        /// instance and stage is reached as a field.
        /// </summary>
        public Stage  stage;
        public string walkername;

        public Option option;

        public class Option {
            public SoundOption sound;
        }

        public struct Stage {
            public string name;
            public int    seed;
            /// <summary>
            /// When true, QuestInit overwrites seed with a new random value at every quest start.
            /// </summary>
            public bool   is_random_seed;
        }
    }
}
