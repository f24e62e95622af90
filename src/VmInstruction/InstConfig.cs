using XLua;

namespace MazeWalker.VmInstruction {
    /// <summary>
    /// The scripts' read-only view of Config.data (global `config`).
    /// </summary>
    [LuaCallCSharp]
    public class InstConfig {
        public string stagename { get { return Config.data.stage.name; } }
        public int    seed      { get { return Config.data.stage.seed; } }

        public static InstConfig Create() {
            return new InstConfig();
        }
    }
}
