using XLua;

namespace MazeWalker.VM{
// Unity plays sound effects and music and draws the assist marks: no shipped script calls them.
[LuaCallCSharp]
public class World_libcs_SE
{
	public static World_libcs_SE Create() { return new World_libcs_SE(); }
}

[LuaCallCSharp]
public class World_libcs_BGM
{
	public static World_libcs_BGM Create() { return new World_libcs_BGM(); }
}

[LuaCallCSharp]
public class World_libcs_Assist
{
	public static World_libcs_Assist Create() { return new World_libcs_Assist(); }
}
}
