/*
 * Reads item definitions from the Lua rule table under "rule.item_table" and wraps one entry as an
 * ItemData. ItemTable keeps no item state: it finds an item either by its table key or by scanning
 * every entry for a matching one-character mapchip, then builds a fresh ItemData from the VM each
 * time. ItemData.Init checks the entry's mapchip, pickup and usable strings, and IsUsable tests a
 * mapchip against the usable string. Failures are logged and come back as false or null.
 */
using System;
using Sc;
using MazeWalker.VM;
using XLua;


namespace MazeWalker
{
    [LuaCallCSharp( GenFlag.No )]
    public class ItemData
    {
        public string name { get { return i_name; } } private string i_name;
        public string mapchip { get { return i_mapchip; } } private string i_mapchip;
        public string pickuped_mapchip { get { return i_pickup; } } private string i_pickup;
        public string usable_mapchips { get { return i_usable; } } private string i_usable;

        private LuaVM i_vm;

        /// <summary>
        /// Factory method.
        /// </summary>
        /// <param name="_vm">Walker-VM.</param>
        /// <param name="_name">Item-name. (String)</param>
        public static ItemData Create( LuaVM _vm, string _name )
        {
            ItemData result = new ItemData();

            // A failed Init discards the half-built instance, so callers get null and must check
            // for it.
            if ( !result.Init( _vm, _name ) ) { return null; }

            return result;
        }
        private bool Init( LuaVM _vm, string _name )
        {
            i_vm = _vm;

            // The name must be non-empty and must key an existing table under rule.item_table
            // before any field is read. Each failure path returns the log call's result, given
            // false.
            if ( _name == null || _name.Length < 1 )
            {
                return i_vm.log.Error( "ItemData.Create", "name is null.", false );
            }
            else if ( i_vm.cres.Get<LuaTable>( "rule.item_table." + _name, true ) == null )
            {
                return i_vm.log.Error( "ItemData.Create", "table not found. name=" + _name, false );
            }
            else
            {
                i_name = _name;
            }

            // The || chain stops at the first missing key, so no later field is read once an
            // earlier one fails.
            if ( !i_vm.cres.Get<string>( "rule.item_table." + _name + ".mapchip",  out i_mapchip, true )
              || !i_vm.cres.Get<string>( "rule.item_table." + _name + ".pickup",   out i_pickup,  true)
              || !i_vm.cres.Get<string>( "rule.item_table." + _name + ".usable", out i_usable, true ) )
            {
                return i_vm.log.Error( "ItemData.Create", "not enough parameters. name=" + _name, false );
            }

            // mapchip and pickup must be exactly one character each. usable may be any non-empty
            // string that lists several mapchips, for example "ab" allows two.
            if ( IsntOneMapchip( i_mapchip ) || IsntOneMapchip( i_pickup ) || IsNullMapchip( i_usable ) )
            {
                return i_vm.log.Error( "ItemData.Create", "invalid parameters. name=" + _name, false );
            }

            return true;
        }

        /// <summary>
        /// Is this item available to use when it is on a specified mapchip?
        /// </summary>
        /// <param name="_mapchip">Mapchip-string used for judgment.</param>
        /// <returns>true = usable.</returns>
        public bool IsUsable(string _mapchip)
        {
            if (IsntOneMapchip(_mapchip)) { return i_vm.log.Error("ItemData.IsUsable", "invalid arguments.", false); }

            // With a one-character argument the substring search is a membership test. For usable
            // "ab", mapchip "b" gives IndexOf 1, so true, while "c" gives -1, so false.
            return (0 <= i_usable.IndexOf(_mapchip));
        }

        private bool IsntOneMapchip(string _c) { return (_c == null || _c.Length != 1); }
        private bool IsNullMapchip( string _c ) { return ( _c == null || _c.Length < 1 ); }
    }

    [LuaCallCSharp( GenFlag.No )]
    public class ItemTable
    {
        private LogWriter i_log;
        private WorldVM i_vm;

        /// <summary>
        /// Factory
        /// </summary>
        /// <param name="_vm">WorldVM.</param>
        public static ItemTable Create( WorldVM _vm )
        {
            ItemTable result = new ItemTable();

            if ( !result.Init( _vm ) ) { return null; }

            return result;
        }
        private bool Init(WorldVM _vm)
        {
            i_log = LogWriter.Create( this );
            i_vm = _vm;

            return true;
        }

        /// <summary>
        /// Is the mapchip a item?
        /// </summary>
        /// <param name="_mapchip">Mapchip-string.</param>
        /// <returns>true = item.</returns>
        public bool IsItem(string _mapchip)
        {
            if (IsInvalidMapchip(_mapchip)) { return i_vm.log.Error("ItemTable.IsItem", "invalid arguments.", false); }

            // Each call rescans the whole rule table and builds a full ItemData only to test it
            // for null.
            return (SeekItemDataByMapchip( _mapchip ) != null);
        }

        /// <summary>
        /// Get item with specified name.
        /// </summary>
        /// <param name="_name">String. Item-name.</param>
        /// <returns>Item-data class.</returns>
        public ItemData GetItemByName(string _name)
        {
            if ( _name == null || _name.Length < 1 ) { i_vm.log.Error( "ItemTable.GetItemByName", "invalid arguments.", false ); return null; }

            return ItemData.Create( i_vm, _name );
        }

        /// <summary>
        /// Get item with specified mapchip.
        /// </summary>
        /// <param name="_mapchip">String.</param>
        /// <returns>Item-data class.</returns>
        public ItemData GetItemByMapchip(string _mapchip)
        {
            if (IsInvalidMapchip(_mapchip)) { i_vm.log.Error("ItemTable.GetItemByMapchip", "invalid arguments.", false); return null; }

            return SeekItemDataByMapchip( _mapchip );
        }

        private bool IsInvalidMapchip(string _mapchip)
        {
            return ( _mapchip == null || _mapchip.Length != 1 );
        }

        private ItemData SeekItemDataByMapchip(string _mapchip)
        {
            // The table is read fresh on every lookup, and a missing table means no item matches.
            LuaTable itemtable = i_vm.cres.Get<LuaTable>( "rule.item_table", true );
            if ( itemtable == null ) { return null; }

            string item_name = null;

            itemtable.ForEach<string, object>( ( _key, _obj ) =>
            {
                // Keys that begin with two underscores are skipped, so such entries never count as
                // items.
                if ( 2 <= _key.Length && _key[0] == '_' && _key[1] == '_' ) { return; }
               
                string mapchip = i_vm.cres.Get<string>( "rule.item_table." + _key + ".mapchip", false );
                // An entry without a mapchip is logged as a warning but does not stop the scan.
                if ( mapchip == null ) { i_log.Warning( "ItemTable.SeekItemDataByMapchip", "invalid item-data. key=" + _key, true ); }
                // This return only ends the current callback, so the scan goes on. A later entry
                // with the same mapchip overwrites item_name, which means the last match visited
                // wins.
                if (mapchip == _mapchip ) { item_name = _key; return; }
            } );

            if ( item_name == null ) { return null; }

            // The matched key goes through ItemData.Create, which checks the entry again and can
            // still return null.
            return ItemData.Create( i_vm, item_name );
        }
    }
}
