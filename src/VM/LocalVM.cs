using Sc;

namespace MazeWalker.VM{
/// <summary>
/// The walker script's own Lua state; Inventory and WalkerMap are read-only here.
/// </summary>
public class LocalVM : LuaVM
{
	static private LocalVM s_SI = new LocalVM();
	static public LocalVM SI{ get{ return s_SI; } }

	public const string C_Inifile = "config/lua/LocalVM.lua";

	private LocalVM()
		: base("LocalVM", "LocalVM(script)", C_Inifile)
	{
	}

	// cs.map is set at each action, after the walker table is copied here.
	protected override bool InitFunc(Cres _cres)
	{
		var cs = _cres.lua.NewTable();
		cs.Set("inventory", Inventory.Create(this));
		cs.Set("history",   WalkerActionHistory.Create());
		_cres.lua.Global.Set("log", log);
		_cres.lua.Global.Set("cs",  cs);
		return true;
	}
}
}
