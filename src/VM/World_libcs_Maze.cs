/*
 * Lets Lua scripts make a blank maze map from width, height, floor and wall, or get the current
 * one; each call is handed straight to WorldVM.
 */
using XLua;

namespace MazeWalker.VM{
[LuaCallCSharp]
public class World_libcs_Maze
{
	private WorldVM i_vm;

	public static World_libcs_Maze Create(WorldVM _vm)
	{
		return new World_libcs_Maze{ i_vm = _vm };
	}

	public Map CreateBlankMazemap(int _w, int _h, string _floor, string _wall)
	{
		return i_vm.CreateBlankMazemap(_w, _h, _floor, _wall);
	}

	public Map GetMazemap()
	{
		return i_vm.GetMazemap();
	}
}
}
