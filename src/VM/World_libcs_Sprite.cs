using UnityEngine;
using XLua;
using Sc;

namespace MazeWalker.VM{
[LuaCallCSharp]
public class World_libcs_Sprite
{
	public static World_libcs_Sprite Create()
	{
		return new World_libcs_Sprite();
	}

	/// <summary>
	/// Makes a GameObject of that name with a uSpriteObj and registers it; false when the name is
	/// taken.
	/// </summary>
	public bool Add(string _name)
	{
		var sobj = new GameObject(_name).AddComponent<uSpriteObj>();
		if( uSpriteObjBank.Regist(sobj) )
			return true;
		Object.Destroy(sobj.gameObject);
		return false;
	}

	public void Remove(string _name)
	{
		uSpriteObjBank.Remove(_name);
	}
}
}
