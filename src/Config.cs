/*
 * Loads a YAML settings file into one shared ConfigData the first time `data` is read, and `Save`
 * writes that same object back to the same path. Each setter checks the name with FileLister
 * before storing it and stores an empty string if the name is not found. `SetStagename` checks the
 * stage against the rule name already stored, so set the rule before the stage.
 */
using System.IO;
using UnityEngine;
using YamlDotNet.Serialization;
using Sc;
using MazeWalker.LuaScript;

namespace MazeWalker {
    // rulename, themename, stage-name, walkername, seed, etc...
    public static class Config {
        /// <summary>
        /// Relative path, passed through Sc.Dir.MakePath on every load and every save.
        /// </summary>
        private const string C_Filename = @"config/config.yaml";


        // config-datas.
        private static ConfigData s_instance = null;
        /// <summary>
        /// Returns the cached instance once Load has stored one. The first read opens and parses
        /// the file, and any exception from StreamReader or the deserializer reaches the caller of
        /// `data`.
        /// </summary>
        public static ConfigData data {
            get {
                if(s_instance != null) {
                    return s_instance;
                }
                return Load();
            }
        }


        // load from file.
        private static ConfigData Load() {
            using(var text = new System.IO.StreamReader(Sc.Dir.MakePath(C_Filename))) {
                var deserializer = new Deserializer();
                s_instance = deserializer.Deserialize<ConfigData>(text);
            }
            return s_instance;
        }

        // save to file.
        public static void Save() {
            using(var text = new System.IO.StreamWriter(Sc.Dir.MakePath(C_Filename))) {
                var serializer = new Serializer();
                // Writes whatever s_instance holds at that moment, including changes made through
                // the setters or directly on `data`.
                serializer.Serialize(text, s_instance);
            }
            s_log.Message("saved");
        }


        // set rulename.
        public static void SetRulename(string _rulename) {
            if(!FileLister.IsExistRule(_rulename)) {
                _rulename = "";
            }
            Config.data.rulename = _rulename;
        }

        // set themename.
        public static void SetThemename(string _themename) {
            if(!FileLister.IsExistTheme(_themename)) {
                _themename = "";
            }
            Config.data.themename = _themename;
        }

        // set stagename.
        public static void SetStagename(string _stagename) {
            // Uses the stored rule name, so `SetRulename` must come first. If the rule name was
            // blanked, the stage check runs against an empty rule.
            if(!FileLister.IsExistStage(Config.data.rulename, _stagename)) {
                _stagename = "";
            }
            Config.data.stage.name = _stagename;
        }

        // set walkername.
        public static void SetWalkername(string _walkername) {
            if(!FileLister.IsExistWalker(_walkername)) {
                _walkername = "";
            }
            Config.data.walkername = _walkername;
        }


        /// <summary>
        /// Static logger tagged "Config". `Save` uses it to report success.
        /// </summary>
        static LogWriter s_log = LogWriter.Create(null, "Config");
    }
}
