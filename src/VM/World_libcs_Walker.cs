/*
 * Gives Lua scripts a walker whose x, y and facing are stored in the script state under
 * stage.walker.pos. Moves and turns update those values, and moves first check the target maze
 * cell with WalkerEnterable. UpdateWalkermap rotates each view offset by the facing into maze
 * coordinates and converts the maze chip through the mapchip table.
 */
using UnityEngine.SceneManagement;
using XLua;
using Sc;
using MazeWalker.VmInstruction;


namespace MazeWalker.VM{
[LuaCallCSharp]
public class World_libcs_Walker
{
	public int x{get{ return i_px.val; }}
	public int y{get{ return i_py.val; }}
	public int d{get{ return i_pd.val; }}
	public string current_mapchip{get{ return i_mapchip.val; }}
	public Inventory inventory{get{ return i_inventory; }}

	private LogWriter i_log;
	private WorldVM i_vm;
	private cvInt i_px;
	private cvInt i_py;
	private cvInt i_pd;
	private cvString i_mapchip;
	private Inventory i_inventory;

	public static World_libcs_Walker Create(WorldVM _vm)
	{
		var ret = new World_libcs_Walker();
		if( ! ret.Init(_vm) )
			return null;
		return ret;
	}

	private bool Init(WorldVM _vm)
	{
		i_log = LogWriter.Create(null, "cs.walker");
		i_vm = _vm;
		i_px = cvInt.Create(i_vm.cres, "stage.walker.pos", "x");
		i_py = cvInt.Create(i_vm.cres, "stage.walker.pos", "y");
		i_pd = cvInt.Create(i_vm.cres, "stage.walker.pos", "d");
		i_mapchip = cvString.Create(i_vm.cres, "walker.current_mapchip");
		i_inventory = Inventory.Create(_vm);
		return true;
	}



	/// <summary>
	/// An invalid position is only logged: the values are still written and true is returned.
	/// </summary>
	public bool SetPos(int _x, int _y, int _d)
	{
		if( ! IsValidWalkerPos(_x, _y, _d) )
			i_log.Error("SetPos", $"invalid walker-pos. x={_x}, y={_y}, d={_d}");
		i_px.val = _x;
		i_py.val = _y;
		i_pd.val = _d;
		return true;
	}

	/// <summary>
	/// The direction argument is not used; only whether the maze chip at (x, y) can be entered
	/// decides the result.
	/// </summary>
	public bool IsValidWalkerPos(int _x, int _y, int _d)
	{
		var mazemap = i_vm.GetMazemap();
		if( mazemap == null )
		{
			return false;
		}
		var chip = mazemap[_x, _y];

		if( ! WalkerEnterable.CanEnter(i_vm, chip) )
		{
			return false;
		}
		return true;
	}


	/// <summary>
	/// The chip must be one character. It is written into the maze at the walker's current cell,
	/// and current_mapchip changes only if that write succeeds.
	/// </summary>
	public bool SetMapchip(string _mapchip)
	{
		if( _mapchip == null || _mapchip.Length != 1 )
			return i_log.Error("SetMapchip", "invalid length.");

		var mazemap = i_vm.GetMazemap();
		if( mazemap == null )
			return i_log.Error("SetMapchip", "failed.");

		if( mazemap.Set(i_px.val, i_py.val, _mapchip) == false )
			return false;

		i_mapchip.val = _mapchip;
		return true;
	}

	public Map GetWalkermap()
	{
		var walkermap = i_vm.GetWalkermap();
		if( walkermap == null )
		{
			i_log.Error("GetWalkermap", "not found, or invalid format.");
			return null;
		}
		return walkermap;
	}

	public bool UpdateWalkermap()
	{
		var mazemap = i_vm.GetMazemap();
		var walkerview = i_vm.GetWalkerview();
		var convtable = i_vm.GetMapchipConverter();
		// A "?"-filled map sized like the view is made at walker.map, and only when the view
		// exists.
		var blank = walkerview == null ? null : Map.CreateBlankMap(i_vm.cres, "walker.map", walkerview.width, walkerview.height, "?", "walkermap");

		if( mazemap == null || walkerview == null || convtable == null || blank == null )
		{
			return false;
		}

		// The walker mark's cell in the view is the origin that all other view cells are measured
		// from.
		var (walkerx, walkery) = walkerview.GetCharPos(Map.C_MapChip_Walker);
		if( walkerx < 0 || walkery < 0 )
			return i_log.Error("UpdateWalkermap", $"not found walker-mark '{Map.C_MapChip_Walker}'.");

		var ret = true;
		for(int j = 0; j < walkerview.height; j++)
		{
			for(int i = 0; i < walkerview.width; i++)
			{
				var offsetx = i - walkerx;
				var offsety = j - walkery;
				// With facing 1, a view cell one row above the mark has offset (0, -1), which
				// rotates to (1, 0): one cell east of the walker in the maze.
				var (mtx, mty) = CnvPosW2M((i_px.val, i_py.val, i_pd.val), (offsetx, offsety));
				var cmaze = mazemap[mtx, mty];
				var cview = walkerview[i, j];
				var cret = convtable[cmaze, cview];
				// A failed conversion marks the cell unknown and makes the result false, but the
				// loop goes on and fills the rest.
				if( cret == MapchipConverter.C_MapChip_Error )
				{
					ret = false;
					cret = Map.C_MapChip_Unknown;
				}

				// The walker's own cell shows the walker mark, while the converted chip under it
				// is stored in walker.current_mapchip.
				if( i == walkerx && j == walkery )
				{
					i_vm.cres.DoString($"walker.current_mapchip = '{cret}'");
					blank[i, j] = Map.C_MapChip_Walker;
				}
				else
				{
					blank[i, j] = cret;
				}
			}
		}

		return ret;
	}

	/// <summary>
	/// Each step is checked on its own. If any step is blocked, x and y go back to their starting
	/// values, so a partial move is undone. A count of zero or less moves nothing and returns true.
	/// </summary>
	public bool MoveForward(int _count = 1)
	{
		int old_px = i_px.val;
		int old_py = i_py.val;
		for(int i = 0; i < _count; i++)
		{
			if( ! MoveForwardOne() )
			{
				i_px.val = old_px;
				i_py.val = old_py;
				return false;
			}
		}
		return true;
	}


	public bool TurnLeft()
	{
		// Adding 3 instead of subtracting 1 keeps the result in 0 to 3; for example, 0 becomes 3.
		i_pd.val = (i_pd.val + 3) % 4;
		return true;
	}

	public bool TurnRight()
	{
		i_pd.val = (i_pd.val + 1) % 4;
		return true;
	}



	private (int, int) CnvPosW2M((int,int,int) _walker, (int,int) _offset)
	{
		var (x, y) = CnvOffset(_offset.Item1, _offset.Item2, _walker.Item3);
		x += _walker.Item1;
		y += _walker.Item2;
		return (x, y);
	}

	/// <summary>
	/// Rotates the offset by a quarter turn for each facing step. For example, with facing 1, (0,
	/// -1) becomes (1, 0). Any facing outside 0 to 3 gives (0, 0).
	/// </summary>
	private (int, int) CnvOffset(int x, int y, int _d)
	{
		switch(_d)
		{
		case 0: return (x,   y);
		case 1: return (-y,  x);
		case 2: return (-x, -y);
		case 3: return (y,  -x);
		default: return (0, 0);
		}
	}

	private bool MoveForwardOne()
	{
		int d = i_pd.val;
		// In the walker's own frame, forward is (0, -1). This gives north for facing 0 and east
		// for facing 1.
		var (x, y) = CnvOffset(0, -1, d);

		int px2 = i_px.val + x;
		int py2 = i_py.val + y;

		if( ! IsValidWalkerPos(px2, py2, d) )
			return false;

		i_px.val = px2;
		i_py.val = py2;
		return true;
	}
}
}
