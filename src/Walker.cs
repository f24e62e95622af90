using System;
using System.Collections.Generic;
using Sc;
using MazeWalker.VM;
using XLua;


namespace MazeWalker
{
    [LuaCallCSharp( GenFlag.No )]
    public class WalkerActionHistory
    {
        public string prev_action { get { return s_prev_action; } }
        public string prev_object { get { return s_prev_object; } }
        public string last_move_action { get { return s_last_move_action; } }

        /// <summary>
        /// These fields are static, so all instances share one history, and the instance getters
        /// read the same values.
        /// </summary>
        private static string s_prev_action;
        private static string s_prev_object;
        private static string s_last_move_action;


        public static WalkerActionHistory Create()
        {
            WalkerActionHistory result = new WalkerActionHistory();

            if ( !result.Init() ) { return null; }

            return result;
        }
        private bool Init()
        {
            return true;
        }

        [BlackList]
        public static void Reset()
        {
            // Reset sets the fields to empty strings, not null, so Lua reads "" before any action.
            s_prev_action = "";
            s_prev_object = "";

            s_last_move_action = "";
        }

        [BlackList]
        public static void Set( string _act, string _obj )
        {
            // A null object is stored as "".
            if ( _obj == null ) { _obj = ""; }

            s_prev_action = _act;
            s_prev_object = _obj;

            var move_vs = new List<string>() { "TurnLeft", "MoveForward", "TurnRight", "MoveLeft", "MoveBackward", "MoveRight" };

            // Only these six names update last_move_action. Any other action keeps the previous
            // move.
            if ( 0 <= move_vs.IndexOf(_act ) ) { s_last_move_action = _act; }
        }
    }

    public class WalkerEnterable
    {
        /// <summary>
        /// Is a specifined mapchar enterable by Walker?
        /// This judgment is using the setting data in ruleparam.
        /// </summary>
        public static bool CanEnter( LuaVM _vm, char _c )
        {
            // The enterable set is read from cres on every call. It is a string of allowed
            // characters.
            string enterable_mc = _vm.cres.Get<string>( "walker.enterable_mapchip", true );

            if ( enterable_mc == null || enterable_mc.Length < 1 ) { return _vm.log.Error( "CanEnter", "enterable-data not found.", false ); }

            return ( 0 <= enterable_mc.IndexOf( _c ) );
        }
        public static bool CanEnter( LuaVM _vm, string _c )
        {
            if ( _c == null || _c.Length != 1 ) { return _vm.log.Error( "CanEnter", "invalid argument", false ); }

            return CanEnter( _vm, _c[ 0 ] );
        }
    }

    /// <summary>
    /// Map around the walker, addressed relative to the walker's position.
    /// </summary>
    [LuaCallCSharp( GenFlag.No )]
    public class WalkerMap
    {
        private LuaVM i_vm;

        private bool i_is_readonly;
        public bool is_readonly { get { return i_is_readonly; } }

        private Map i_map;

        private int i_cx = -1;
        private int i_cy = -1;

        private string i_current_mapchip;

        /// <summary>
        /// Factory method.
        /// </summary>
        /// <param name="_vm">Walker's VM.</param>
        public static WalkerMap Create( LuaVM _vm )
        {
            WalkerMap result = new WalkerMap();

            if ( !result.Init( _vm ) ) { return null; }

            return result;
        }
        private bool Init( LuaVM _vm )
        {
            i_vm = _vm;
            // The map is read-only when it belongs to LocalVM.SI.
            i_is_readonly = ( LocalVM.SI == i_vm );

            i_map = Map.Create( i_vm.cres, VmPath.Walker_Map, "Walkermap" );
            if ( i_map == null ) { return false; }
            ( i_cx, i_cy ) = i_map.GetCharPos( Map.C_MapChip_Walker );
            if ( i_cx < 0 || i_cy < 0 ) { return false; }

            if ( !i_vm.cres.Get<string>( VmPath.Walker_CurrentMapchip, out i_current_mapchip, true ) ) { return false; }

            return true;
        }



        /// <summary>
        /// Get mapchip string on specified position.
        /// </summary>
        /// <param name="_x">Relative X position.</param>
        /// <param name="_y">Relative Y position.</param>
        /// <returns>Mapchip-string</returns>
        public string Get( int _x, int _y ) { if ( _x == 0 && _y == 0 ) { return i_current_mapchip; } else { return i_map.Get( i_cx + _x, i_cy - _y ); } }

        /// <summary>
        /// Is enterable on specified position?
        /// </summary>
        /// <param name="_x">Relative X position.</param>
        /// <param name="_y">Relative Y position.</param>
        /// <returns>true = enterable.</returns>
        public bool CanEnter( int _x, int _y ) { return WalkerEnterable.CanEnter( i_vm, Get( _x, _y ) ); }

        /// <summary>
        /// Is pickupable on specified position?
        /// </summary>
        /// <param name="_x">Relative X position.</param>
        /// <param name="_y">Relative Y position.</param>
        /// <returns>true = pickupable.</returns>
        public bool CanPickup( int _x, int _y ) { return ItemTable.Create( VM.WorldVM.SI ).IsItem( Get( _x, _y ) ); }
        
        /// <summary>
        /// Is prowler on specified position?
        /// </summary>
        /// <param name="_x">Relative X position.</param>
        /// <param name="_y">Relative Y position.</param>
        /// <returns>true = prowler.</returns>
        public bool IsProwler( int _x, int _y ){ return int.TryParse( Get( _x, _y ), out _ ); }

        private bool IsNotAvailable( string _fname ) { return ( !is_readonly || i_vm.log.Warning( "WalkerMap." + _fname, "not available in LocalVM.", true ) ); }
    }
}
