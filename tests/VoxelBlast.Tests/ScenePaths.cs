// Test helper: paths of the game's objects that several tests drive through the Player's commands.
namespace VoxelBlast.Tests
{
    internal static class ScenePaths
    {
        public const string Top = "WorldUI/MainPanel/Top/TopPanel/";
        public const string Catalogue = "WorldUI/MainPanel/CategoriesPanel/";
        public const string Rows = Catalogue + "Categories/Viewport/Content/CategoryItem(Clone)#";
        public const string ItemsParent = "WorldManager/World/ItemsParent";
        public const string Painter = "Canvas/PainterUI/Top/TopPanel/";
        public const string Tools = "Canvas/PainterUI/Bottom/ToolsPanel/";
        // Follows the coordinates of a "down" command.
        public const string TouchPanel = " Canvas/PainterUI/TouchPanel";
        public const string Message = "MessageDialog(Clone)/Panel/";
    }
}
