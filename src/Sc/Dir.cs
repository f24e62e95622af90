using System;
using System.IO;

namespace Sc {
    public static class Dir {
        // the path under the data folder that ships beside the program.
        public static string MakePath(string _relative) {
            return Path.Combine(AppContext.BaseDirectory, "data", _relative);
        }
    }
}
