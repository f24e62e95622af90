/*
 * Dotted key paths into a VM's Cres store. The WorldVM_ constants name the world VM's rule and
 * stage data, and the Walker_ constants name the walker's own data.
 */
namespace MazeWalker
{
    public class VmPath
    {
        public const string WorldVM_Rule_MapchipConvertTable = "rule.mapchip.convert_table";
        public const string WorldVM_Rule_ItemTable = "rule.item_table";
        public const string WorldVM_Stage_MazeMap = "stage.maze.map";
        public const string WorldVM_Stage_WalkerPos = "stage.walker.pos";

        /// <summary>
        /// WalkerMap reads Walker_Map and Walker_CurrentMapchip from its own VM.
        /// </summary>
        public const string Walker_Actions = "walker.actions";
        public const string Walker_CurrentMapchip = "walker.current_mapchip";
        public const string Walker_EnterableMapchip = "walker.enterable_mapchip";
        public const string Walker_Inventory = "walker.inventory";
        public const string Walker_Map = "walker.map";
        public const string Walker_View = "walker.view";
    }
}
