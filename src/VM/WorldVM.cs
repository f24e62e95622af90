/*
 * Exposes a single shared Lua VM, started from the WorldVM.lua script, through the static SI
 * property. Its map accessors read maps from fixed paths in the script state, and InitFunc
 * publishes the C# helper objects to scripts as the globals config, log and cs.
 */
using Sc;
using XLua;
using MazeWalker.VmInstruction;


namespace MazeWalker.VM{
public class WorldVM : LuaVM
{
	static private WorldVM s_SI = new WorldVM();
	static public WorldVM SI{ get{ return s_SI; } }

	public const string C_Inifile = "config/lua/WorldVM.lua";

	/// <summary>
	/// Lazily creates the table from the shared VM on first read and returns that same instance
	/// afterwards.
	/// </summary>
	public static ItemTable item_table
	{
		get
		{
			if( s_item_table == null )
			{
				return s_item_table = ItemTable.Create(s_SI);
			}
			return s_item_table;
		}
	}
	private static ItemTable s_item_table = null;
	



	private WorldVM()
		: base("WorldVM", "WorldVM(script)", C_Inifile)
	{
	}



	/// <summary>
	/// Builds a maze map of the given width and height at stage.maze.map, filled from the floor and
	/// wall chips.
	/// </summary>
	public Map CreateBlankMazemap(int _w, int _h, string _floor, string _wall)
	{
		return Map.CreateBlankMazemap(cres, "stage.maze.map", _w, _h, _floor, _wall, _name: "Mazemap");
	}
	public Map GetMazemap()
	{
		return Map.Create(cres, "stage.maze.map", _name: "Mazemap");
	}
	public Map GetWalkermap()
	{
		return Map.Create(cres, "walker.map", _name: "Walkermap");
	}
	public Map GetWalkerview()
	{
		return Map.Create(cres, "walker.view", _name: "Walkerview");
	}



	public MapchipConverter GetMapchipConverter()
	{
		return MapchipConverter.Create(cres, "rule.mapchip.convert_table");
	}



	protected override bool InitFunc(Cres _cres)
	{
		// Clears the global CS before config, log and the cs library table are installed.
		_cres.DoString("_G.CS = nil");
		_cres.lua.Global.Set("config", InstConfig.Create());
		_cres.lua.Global.Set("log", log);
		_cres.lua.Global.Set("cs",     InitCS(cres));
		return true;
	}

	/// <summary>
	/// Each entry becomes a field of the Lua cs table, so scripts reach these objects as cs.maze,
	/// cs.walker and so on.
	/// </summary>
	private LuaTable InitCS(Cres _cres)
	{
		var ret = _cres.lua.NewTable();
		ret.Set("maze",       World_libcs_Maze.Create(this));
		ret.Set("walker",     World_libcs_Walker.Create(this));
		ret.Set("items",      ItemTable.Create(this));
		ret.Set("camera",     uCamera.Create());
		ret.Set("sprite",     World_libcs_Sprite.Create());
		ret.Set("se",         World_libcs_SE.Create());
		ret.Set("bgm",        World_libcs_BGM.Create());
		ret.Set("assist",     World_libcs_Assist.Create());
		return ret;
	}
}
}
