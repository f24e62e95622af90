using System;
using System.Collections.Generic;
using System.Linq;
using MazeWalker.VM;
using Sc;
using XLua;

namespace MazeWalker
{
    [LuaCallCSharp( GenFlag.No )]
    public class Map
    {
        /// <summary>
        /// These limits apply only to the blank-map factories. Maps restored by Create are not
        /// checked against them.
        /// </summary>
        public const int C_WidthMin = 3;
        public const int C_WidthMax = 64;
        public const int C_HeightMin = 3;
        public const int C_HeightMax = 64;

        public const char C_MapChip_Unknown = '?';
        public const char C_MapChip_Walker = '@';

        private LogWriter     i_log = null;
        private Cres          i_cres = null;
        private string        i_path = null;
        private StringArrayMap i_map = null;
        public  int           width { get { return i_map.width; } }
        public  int           height { get { return i_map.height; } }
        [BlackList] public char    this[int _x, int _y]
        {
            get { return GetChar( _x, _y ); }
            set { SetChar( _x, _y, value ); }
        }

        /// <summary>
        /// Factory.
        /// (Restore map data that stored by LuaVM.)
        /// </summary>
        /// <param name="_cres">LuaVM.Cres.</param>
        /// <param name="_path">Path key in _cres.</param>
        /// <param name="_name">(Option) Name of this map.</param>
        public static Map Create( Cres _cres, string _path, string _name = null )
        {
            Map result = new Map();

            if ( !result.Init( _cres, _path, _name ) ) { return null; }

            return result;
        }
        private bool Init( Cres _cres, string _path, string _name )
        {
            // The log name falls back to the cres path when no name is given.
            i_log = LogWriter.Create( this, ( _name != null ) ? _name : _path );
            i_cres = _cres;
            i_path = _path;

            // The stored value must be a LuaTable. Any other type, or a missing value, fails Init.
            LuaTable data = i_cres.Get<object>( i_path, true ) as LuaTable;
            if ( data != null )
            {
                i_map = StringArrayMap.Create( data, _name, i_log );
                if ( i_map == null ) { return false; }
            }
            else { return i_log.Error( "Create", "not LuaTable.", false ); }
            // Reads outside the map return '?' rather than throwing.
            i_map.SetUnknownChar( C_MapChip_Unknown );

            return true;
        }

        /// <summary>
        /// Factory.
        /// (Create a empty field map.)
        /// </summary>
        /// <param name="_cres">LuaVM.Cres.</param>
        /// <param name="_path">Path key in _cres.</param>
        /// <param name="_w">Width.</param>
        /// <param name="_h">Height.</param>
        /// <param name="_floor">String. One-character floor-code.</param>
        /// <param name="_name">(Option) Name of this map.</param>
        public static Map CreateBlankMap( Cres _cres, string _path, int _w, int _h, string _floor, string _name = null )
        {
            Map result = new Map();

            if ( !result.InitBlankMap( _cres, _path, _w, _h, _floor, _name ) ) { return null; }

            return result;
        }
        private bool InitBlankMap( Cres _cres, string _path, int _w, int _h, string _floor, string _name )
        {
            bool FailedReturn( string _msg ) { return i_log.Error( "CreateBlankMap", _msg, false ); }

            i_log = LogWriter.Create( this, ( _name != null ) ? _name : _path );
            i_cres = _cres;
            i_path = _path;

            if ( _w < C_WidthMin || C_WidthMax < _w ) { return FailedReturn( string.Format( "_width={0}, must {1}~{2}",  _w,  C_WidthMin,  C_WidthMax ) ); }
            if ( _h < C_HeightMin || C_HeightMax < _h ) { return FailedReturn( string.Format( "_height={0}, must {1}~{2}", _h,  C_HeightMin,  C_HeightMax ) ); }
            if ( _floor == null || _floor.Length != 1 ) { return FailedReturn( "invalid _floor value. specifies a one-character string" ); }

            i_map = StringArrayMap.CreatePlane( _w, _h, _floor, _name, i_log );
            if ( i_map == null ) { return false; }

            i_map.SetUnknownChar( C_MapChip_Unknown );
            // The new map is written back to cres at once, so Lua sees it before any edit is made.
            if ( !Store() ) { return false; }

            return true;
        }

        /// <summary>
        /// Factory
        /// (Create a maze field map.)
        /// </summary>
        /// <param name="_cres">LuaVM.Cres.</param>
        /// <param name="_path">Path key in _cres.</param>
        /// <param name="_w">Width.</param>
        /// <param name="_h">Height.</param>
        /// <param name="_floor">String. One-character floor-code.</param>
        /// <param name="_wall">String. One-character wall-code.</param>
        /// <param name="_name">(Option) Name of this map.</param>
        public static Map CreateBlankMazemap( Cres _cres, string _path, int _w, int _h, string _floor, string _wall, string _name = null )
        {
            Map result = new Map();

            if ( !result.InitBlankMazemap( _cres, _path, _w, _h, _floor, _wall, _name ) ) { return null; }

            return result;
        }
        private bool InitBlankMazemap( Cres _cres, string _path, int _w, int _h, string _floor, string _wall, string _name )
        {
            bool FailedReturn( string _msg ) { return i_log.Error( "CreateBlankMazemap", _msg, false ); }

            i_log = LogWriter.Create( this, ( _name != null ) ? _name : _path );
            i_cres = _cres;
            i_path = _path;

            if ( _w < C_WidthMin || C_WidthMax < _w ) { return FailedReturn( string.Format( "_width={0}, must {1}~{2}",  _w, C_WidthMin, C_WidthMax ) ); }
            if ( _h < C_HeightMin || C_HeightMax < _h ) { return FailedReturn( string.Format( "_height={0}, must {1}~{2}", _h, C_HeightMin, C_HeightMax ) ); }
            if ( _floor == null || _floor.Length != 1 ) { return FailedReturn( "invalid _floor value. specifies a one-character string" ); }
            if ( _wall == null || _wall.Length != 1 ) { return FailedReturn( "invalid _wall value. specifies a one-character string" ); }

            i_map = StringArrayMap.CreatePlane( _w, _h, _floor, _name, i_log );
            if ( i_map == null ) { return false; }

            i_map.SetUnknownChar( C_MapChip_Unknown );

            // These steps draw a wall border around a floor interior. For example, w=5, h=3 with
            // floor '.' and wall '#' gives "#####", "#...#", "#####". The minimum size of 3 keeps
            // the interior at least one cell wide.
            i_map.SetLine( 0, new string( _wall[0], _w ) );
            for ( int i = 1; i < _h-1; ++i )
            {
                i_map.SetLine( i, _wall[0] +  new string( _floor[0], _w-2 ) + _wall[0] );
            }
            i_map.SetLine( _h-1, new string( _wall[0], _w ) );

            if ( !Store() ) { return false; }

            return true;
        }

        /// <summary>
        /// Safely get mapchip on specified position.
        /// </summary>
        /// <param name="_x">Position X(horizontal).</param>
        /// <param name="_y">Position Y(vertical).</param>
        /// <returns>MapChip-string, one-length string.</returns>
        [BlackList]    public char GetChar( int _x, int _y ) { return i_map[_x, _y]; }
        public         string Get( int _x, int _y ) { return GetChar( _x, _y ).ToString(); }
 
        /// <summary>
        /// Safely set mapchip on specified position.
        /// </summary>
        /// <param name="_x">Position X(horizontal).</param>
        /// <param name="_y">Position Y(vertical).</param>
        /// <param name="_val">Mapchip-string, one-length string.</param>
        /// <returns>true = success.</returns>
        [BlackList] public bool SetChar( int _x, int _y, char _val )
        {
            // Every successful edit writes the whole map back to cres. A rejected edit leaves cres
            // unchanged.
            if ( !i_map.SetChar( _x, _y, _val ) ) { return false; }

            if ( !Store() ) { return false; }

            return true;
        }
        public bool Set( int _x, int _y, string _val )
        {
            // Only one-character strings are accepted. Anything else returns false without
            // storing.
            if ( _val == null || _val.Length != 1 ) { return false; }

            return SetChar( _x, _y, _val[ 0 ] );
        }

        /// <summary>
        /// Replace every mapchip.
        /// </summary>
        /// <param name="_src">Source mapchip.</param>
        /// <param name="_dst">Destination mapchip.</param>
        /// <returns>true = success.</returns>
        public bool Replace( string _src, string _dst )
        {
            if ( !i_map.Replace( _src, _dst ) ) { return false; }
            if ( !Store() ) { return false; }

            return true;
        }

        /// <summary>
        /// Find position of specified mapchip
        /// </summary>
        /// <param name="_c">Mapchip-char.</param>
        /// <returns>Position in map. (No result = (-1,-1))</returns>
        [BlackList] public ( int, int ) GetCharPos( char _c ) { return i_map.GetCharPos( _c ); }
        /// <summary>
        /// Find position of specified mapchip
        /// </summary>
        /// <param name="_s">Mapchip-string.</param>
        /// <returns>Position in map. (No result = (-1,-1))</returns>
        [BlackList] public ( int, int ) GetMarkPos( string _s ) { return i_map.GetMarkPos( _s ); }
        
        /// <summary>
        /// Whether this map is included of a specified mapchip.
        /// </summary>
        /// <param name="_mapchar">Mapchip-string.</param>
        /// <returns>Positive if found.</returns>
        public bool IsContain( string _mapchar ) { return i_map.IsContain( _mapchar ); }


        /// <summary>
        /// Whether this position is inside or outside of this map.
        /// </summary>
        /// <param name="_x">X (horizontal) position.</param>
        /// <param name="_y">Y (vertical) position.</param>
        /// <returns>True if x and y positive on in this map.</returns>
        public bool IsInside( int _x, int _y  )  { return ( 0 <= _x && _x < width && 0 <= _y && _y < height ); }
        /// <summary>
        /// This excludes the border ring. On a 5x5 map only x and y in 1..3 count as inside.
        /// </summary>
        public bool IsInsideOuter( int _x, int _y ) { return ( 1 <= _x && _x < width-1 && 1 <= _y && _y < height-1 ); }

        /// <summary>
        /// Is specified position of this map "floor" ?
        /// It is using in the mazemap, use enterable_mapchips setting in Walker-VM.
        /// </summary>
        /// <param name="_x">X (horizontal) position.</param>
        /// <param name="_y">Y (vertical) position.</param>
        /// <returns>True if it is floor.</returns>
        public bool CanEnter( int _x, int _y ) { return WalkerEnterable.CanEnter( WorldVM.SI, Get( _x, _y ) ); }

        /// <summary>
        /// Store rebuilds the full Lua table from every row, so each store costs width*height work.
        /// </summary>
        private bool Store() { return i_cres.Set( i_path, i_map.GenTable( i_cres ) ); }
    }

    public class MapchipConverter
    {
        /// <summary>
        /// '\0' is returned when a (map char, view char) pair has no entry in the table.
        /// </summary>
        public const char C_MapChip_Error = '\x00';

        private LogWriter                        i_log = null;
        private Cres                             i_cres = null;
        private Dictionary<string, char>         i_dic = null;

        public char this[ char _mm, char _wv ]
        {
            get { return Convert( _mm, _wv ); }
        }

        /// <summary>
        /// Factory.
        /// </summary>
        /// <param name="_cres">WorldVM.Cres</param>
        /// <param name="_path">Table path in _cres.</param>
        public static MapchipConverter Create( Cres _cres, string _path )
        {
            MapchipConverter result = new MapchipConverter();

            if ( !result.Init( _cres, _path ) ) { return null; }

            return result;
        }
        private bool Init( Cres _cres, string _path )
        {
            i_log = LogWriter.Create( this );
            i_cres = _cres;

            if ( !GenerateTable( _path ) ) { return false; }

            return true;
        }

        /// <summary>
        /// Conver a mapchipchar to a viewchar.
        /// </summary>
        /// <param name="_mazemapchar">Mazechip character. (In LocalVM.map)</param>
        /// <param name="_walkerviewchar">Viewchar char. (In LocalVM.view)</param>
        /// <returns>Converted view char.</returns>
        public char Convert( char _mazemapchar, char _walkerviewchar )
        {
            string key = MakeKey( _mazemapchar, _walkerviewchar );

            if ( !i_dic.ContainsKey( key ) )
            {
                i_log.Error( "Convert", string.Format( "can't convert mazemapchar={0} to walkerviewchar={1}.", _mazemapchar, _walkerviewchar), false );
                return C_MapChip_Error;
            }

            return i_dic[ key ];
        }

        private bool GenerateTable( string _path )
        {
            // Table format: the first line is a header whose characters after the first are view
            // chars. Each later line starts with a map char, followed by one result per header
            // column.
            xTable xt = xTable.Create( "", i_cres.Get<LuaTable>( _path, true ), true );
            if ( xt == null ) { return i_log.Error("GenerateTable", "no data.", false); }

            i_dic = new Dictionary<string, char>();

            string[] lines = xt.dic.Values.Select( x => (string)x.val ).ToArray();
            // At least one header line and one data row are needed.
            if ( lines == null || lines.Length < 2 ) { return i_log.Error( "GenerateTable", "no table.", false ); }


            // convert table to there.

            string colhdr = lines[ 0 ];

            for ( int xl = 1; xl < lines.Length; ++xl )
            {
                string linedata = lines[ xl ];

                // Every row must be exactly as long as the header. Otherwise the whole table is
                // rejected.
                if ( linedata.Length != colhdr.Length ) { return i_log.Error( "GenerateTable", "invalid format.",  false ); }

                for ( int xi = 1; xi < colhdr.Length; ++xi )
                {
                    // For example, header " ab" and row "x12" give (x,a)->'1' and (x,b)->'2'. A
                    // repeated row char overwrites earlier entries.
                    i_dic[ MakeKey( linedata[ 0 ], colhdr[ xi ] ) ] = linedata[ xi ];
                }
            }
            

            return true;
        }

        /// <summary>
        /// The key is the two-character string map char + view char.
        /// </summary>
        private string MakeKey( char _mazemapchar, char _walkerviewchar ) { return _mazemapchar.ToString() + _walkerviewchar.ToString(); }
    }

    [LuaCallCSharp( GenFlag.No )]
    public class StringArrayMap
    {
        private LogWriter i_log = null;
        private char i_unknown_char = Map.C_MapChip_Unknown;
        private string[] i_map = null;
        /// <summary>
        /// Width comes from the first row. ParseMapdata guarantees that all rows share it.
        /// </summary>
        public int width { get { return i_map[0].Length; } }
        public int height { get { return i_map.Length; } }
        public char this[ int _x, int _y ]
        {
            get { return GetChar( _x, _y ); }
            set { SetChar( _x, _y, value ); }
        }

        /// <summary>
        /// Factory.
        /// </summary>
        /// <param name="_lt">Map-data. (LuaTable)</param>
        /// <param name="_name">(Option) This map name.</param>
        /// <param name="_log">(Option) LogWriter.</param>
        public static StringArrayMap Create( LuaTable _lt, string _name = null, LogWriter _log = null )
        {
            List<string> sl = new List<string>();

            // Is this source index array ?
            int[] keys = Cres.GetIndexKeys( _lt );
            // A table that is not index-keyed yields null keys and fails creation.
            if ( keys == null ) { return null; }

            for ( int i = 0; i < keys.Length; ++i )
            {
                // Rows are taken in the order of the index keys, and each value is turned into a
                // string by ToString.
                sl.Add( _lt.Get<int, object>( keys[i] ).ToString() );
            }

            return Create( sl.ToArray(), _name, _log ); 
        }

        /// <summary>
        /// Factory.
        /// </summary>
        /// <param name="_sa">Map-data. (String-array)</param>
        /// <param name="_name">(Option) This map name.</param>
        /// <param name="_log">(Option) LogWriter.</param>
        [BlackList]
        public static StringArrayMap Create( string[] _sa, string _name = null, LogWriter _log = null )
        {
            StringArrayMap result = new StringArrayMap();

            if ( !result.Init( _sa, _name, _log ) ) { return null; }

            return result;
        }
        private bool Init( string[] _sa, string _name, LogWriter _log )
        {
            _name = FixName( _name );
            i_log = FixLog( _log, _name );

            if ( !ParseMapdata( _sa ) ) { return false; }

            return true;
        }

        /// <summary>
        /// Factory.
        /// (Create map with a character of specified  width and height.)
        /// </summary>
        /// <param name="_w">Width.</param>
        /// <param name="_h">Height.</param>
        /// <param name="_c">String. Character.</param>
        /// <param name="_name">(Option) This map name.</param>
        /// <param name="_log">(Option) LogWriter.</param>
        public static StringArrayMap CreatePlane( int _w, int _h, string _c, string _name = null, LogWriter _log = null )
        {
            StringArrayMap result = new StringArrayMap();

            if ( !result.InitPlane( _w, _h, _c, _name, _log ) ) { return null; }

            return result;
        }
        private bool InitPlane( int _w, int _h, string _c, string _name, LogWriter _log )
        {
            bool FailedReturn( string _msg ) { return i_log.Error( "CreatePlane", _msg, false ); }

            _name = FixName( _name );
            i_log = FixLog( _log, _name );

            // At least 1x1. The tighter 3..64 limits are enforced only by Map.
            if ( _w < 1 || _h < 1 ) { return FailedReturn( string.Format( "invalid size. w={0}, h={1}", _w, _h ) ); }
            if ( _c == null || _c.Length != 1 ) { return FailedReturn( "invalid character. c=" + _c ); }

            i_map = new string[_h];
            for ( int i = 0; i < _h; ++i )
            {
                i_map[i] = new string( _c[0], _w );
            }

            return true;
        }

        [BlackList] public void SetUnknownChar( char _c ) { i_unknown_char = _c; }
        /// <summary>
        /// Strings that are not exactly one character are ignored silently.
        /// </summary>
        public        void SetUnknownChar( string _s ) { if ( _s == null || _s.Length != 1 ) { return; } SetUnknownChar(_s[0]); }

        /// <summary>
        /// Safely get mapchip on specified position.
        /// </summary>
        /// <param name="_x">Position X(horizontal).</param>
        /// <param name="_y">Position Y(vertical).</param>
        /// <returns>MapChip-string, one-length string.</returns>
        [BlackList] public char GetChar(int _x, int _y) {
            // Out-of-bounds reads return the unknown char instead of throwing.
            if (_x < 0 || width <= _x || _y < 0 || height <= _y) { return i_unknown_char; }

            return i_map[_y][_x];
        }
        public   string Get(int _x, int _y) { return GetChar(_x, _y).ToString(); }

        /// <summary>
        /// Safely set mapchip on specified position.
        /// </summary>
        /// <param name="_x">Position X(horizontal).</param>
        /// <param name="_y">Position Y(vertical).</param>
        /// <param name="_val">Mapchip-string, one-length string.</param>
        /// <returns>true = success.</returns>
        [BlackList] public bool SetChar(int _x, int _y, char _val)
        {
            if (_x < 0 || width <= _x || _y < 0 || height <= _y) { return false; }

            string line = i_map[_y];
            // Strings are immutable, so the row is rebuilt. For example, "abcde" with x=2 and 'Z'
            // gives "abZde".
            line = line.Substring(0, _x) + _val.ToString() + ((_x + 1 < line.Length) ? line.Substring(_x + 1) : "");

            i_map[_y] = line;
            return true;
        }
        public bool Set(int _x, int _y, string _val)
        {
            if (_val == null || _val.Length != 1) { return false; }

            return SetChar(_x, _y, _val[0]);
        }

        [BlackList] public string GetLine(int _y)
        {
            if (_y < 0 || height <= _y) { return null; }

            return i_map[_y];
        }
        [BlackList] public bool SetLine(int _y, string _val)
        {
            if (_y < 0 || height <= _y) { return false; }
            // A replacement row must keep the map width. Otherwise all rows would no longer be
            // equal in length.
            if (_val == null || _val.Length != width ) { return false; }

            i_map[_y] = _val;
            return true;
        }

        /// <summary>
        /// Replace every mapchips.
        /// </summary>
        /// <param name="_src">Mapchip of source.</param>
        /// <param name="_dst">Mapchip of destination.</param>
        /// <returns>true = success.</returns>
        [BlackList] public bool ReplaceChar( char _src, char _dst )
        {
            // This replaces across every row in one pass. If no cell matches, it still returns
            // true.
            i_map = i_map.Select( x => x.Replace( _src, _dst ) ).ToArray();

            return true;
        }
        /// <summary>
        /// Replace every mapchips.
        /// </summary>
        /// <param name="_src">Mapchip-string of source.</param>
        /// <param name="_dst">Mapchip-string of destination.</param>
        /// <returns>true = success.</returns>
        public bool Replace( string _src, string _dst )
        {
            if ( _src == null || _src.Length < 1 || _dst == null || _dst.Length < 1 ) { return i_log.Error("Replace", "invalid src/dst.", false ); }

            // Only the first character of each string is used.
            return ReplaceChar( _src[ 0 ], _dst[ 0 ] );
        }

        /// <summary>
        /// Find position of specified mapchip
        /// </summary>
        /// <param name="_c">Mapchip-char.</param>
        /// <returns>Position in map. (No result = (-1,-1))</returns>
        [BlackList]
        public (int, int ) GetCharPos( char _c )
        {
            // The scan is row by row, left to right, so the first hit nearest the top left wins.
            for ( int yp = 0; yp < i_map.Length; ++yp )
            {
                int xp = i_map[ yp ].IndexOf( _c );
                if ( 0 <= xp ) { return (xp, yp); }
            }

            return (-1, -1);
        }
        /// <summary>
        /// Find position of specified mapchip
        /// </summary>
        /// <param name="_s">Mapchip-string.</param>
        /// <returns>Position in map. (No result = (-1,-1))</returns>
        public (int, int) GetMarkPos( string _s )
        {
            if ( _s == null || _s.Length != 1 ) { i_log.Error( "GetMarkPos", "invalid argument. s=" + _s, false); return ( -1, -1 ); }
            
            return GetCharPos( _s[ 0 ] );
        }

        /// <summary>
        /// Whether this map is included of a specified mapchip.
        /// </summary>
        /// <param name="_c">Mapchip-char.</param>
        /// <returns>Positive if found.</returns>
        [BlackList]
        public bool IsContainChar( char _c )
        {
            foreach ( string line in i_map )
            {
                if ( 0 <= line.IndexOf( _c ) ) { return true; }
            }
            return false;
        }
        public bool IsContain( string _s )
        {
            if ( _s == null || _s.Length != 1 ) { return i_log.Error( "IsContain", "invalid argument. s=" + _s, false ); }

            return IsContainChar( _s[ 0 ] );
        }

        [BlackList]
        public char GetCharByTableRC( char _row, char _col )
        {
            // In table form, row 0 is the header and column 0 holds row labels. The search starts
            // at index 1, so the label column never matches a column char.
            int col = i_map[ 0 ].IndexOf( _col, 1 );
            if ( 0 < col )
            {
                for ( int row = 1; row < height; ++row )
                {
                    // The first row whose label matches wins.
                    if ( i_map[ row ][ 0 ] == _row )
                    {
                        return i_map[ row ][ col ];
                    }
                }
            }

            return i_unknown_char;
        }

        public string GetByTableRC( string _row_str, string _col_str )
        {
            if ( _row_str == null || _row_str.Length != 1 || _col_str == null || _col_str.Length != 1 ) { i_log.Error( "GetByTableRC", "invalid argument.", false ); return i_unknown_char.ToString(); }

            return GetCharByTableRC( _row_str[ 0 ], _col_str[ 0 ] ).ToString();
        }

        /// <summary>
        /// Generate LuaTable from this data.
        /// </summary>
        /// <param name="_c">Cres for providing a LuaTable.</param>
        /// <returns>Map-data. (LuaTable)</returns>
        [BlackList]
        public LuaTable GenTable(Cres _c)
        {
            LuaTable lt = _c.lua.NewTable();
            for ( int li = 0; li < i_map.Length; ++li )
            {
                // Lua arrays are 1-based, so row 0 is stored at index 1.
                lt.Set( li + 1, i_map[ li ] );
            }

            return lt;
        }


        private string FixName( string _name ) { return ( _name == null || 0 >= _name.Length  ) ? null : _name; }
        private LogWriter FixLog( LogWriter _log, string _name ) { return ( _log == null ) ? LogWriter.Create( this, _name ) : _log; }

        private bool ParseMapdata( string[] _sa )
        {
            bool FailedReturn( string _msg ) { return i_log.Error( "ParseMapdata", _msg, false ); }

            if ( _sa == null || _sa.Length < 1 ) { return FailedReturn( "nodata." ); }

            int width = _sa[0].Length;

            foreach ( string line in _sa )
            {
                // Every row must match the first row's width.
                if ( line.Length != width ) { return FailedReturn( "invalid size." ); }
            }

            // This keeps the caller's array itself, so later changes to that array show up in the
            // map.
            i_map = _sa;

            return true;
        }
    }
}
