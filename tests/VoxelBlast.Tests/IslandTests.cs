/*
 * Exercises the island grid through the WorldManager and WorldData singletons, each test in a
 * freshly booted GameSession. The tests cover cell occupancy, the row-wise free-cell search,
 * adding, moving and dragging items, the one-item sky and water spots, and saving to World.xml,
 * including after a restart or with a hand-written file. Helpers fetch catalogue models, give them
 * a saved .pv so they can be placed, build oversized test models, and read back the saved world
 * and the titles of open message dialogs. Several steps finish over frames, so tests poll with
 * session.Wait or advance time with session.Frames before they assert.
 */
using System.IO;
using UnityEngine;
using Xunit;

namespace VoxelBlast.Tests
{
    // The default island holds House (3x3) at 12,12 and Tree (2x2) at 17,13.
    public class IslandTests
    {
        /// <summary>
        /// Calls GetInstance on every access, so no instance is held between tests or across
        /// session.Restart.
        /// </summary>
        private static WorldManager world => WorldManager.GetInstance();

        private static ModelsManager.Model model(int id) => ModelsManager.GetInstance().GetModel(id);

        // Gives a catalogue model a saved .pv (the house's), as painting would.
        private static ModelsManager.Model painted(GameSession session, int id)
        {
            ModelsManager.Model result = model(id);
            // The true argument overwrites any .pv the model already has, so the copy succeeds
            // even when that file exists.
            File.Copy(Path.Combine(session.DataDir, "UserModels", "house.pv"), result.GetPVFileName(), true);
            return result;
        }

        /// <summary>
        /// The attribute string sets worldWidth and worldHeight; at 30 by 30 the no-space test
        /// expects the search to find no room.
        /// </summary>
        private static ModelsManager.Model sized(int id, int width, int height) =>
            TestModels.Model(id, "name=\"Big" + id + "\" worldWidth=\"" + width + "\" worldHeight=\"" + height + "\"");

        private static string worldXml(GameSession session) => File.ReadAllText(Path.Combine(session.DataDir, "World.xml"));

        /// <summary>
        /// Joins the titles of every MessageDialog in the scene with "|", so Assert.Contains finds
        /// a title whichever dialog holds it.
        /// </summary>
        private static string messages() => string.Join("|", System.Array.ConvertAll(Object.FindObjectsOfType<MessageDialog>(), dialog => dialog.titleText.text));

        [Fact]
        public void FreePositionsRespectItemsAndTheGridBounds()
        {
            using GameSession session = GameSession.Boot();
            // The expectations fit a 2x2 rock: at 11,11 it would reach house cell 12,12, while at
            // 10,10 it stops at 11,11; at 16,12 it reaches tree cell 17,13; 28,28 fits, but 29 on
            // either axis runs past the grid's last cell.
            WorldData.WorldItemData rock = new WorldData.WorldItemData(model(5));
            Assert.False(world.IsPositionFree(rock, 12, 12));
            Assert.False(world.IsPositionFree(rock, 11, 11));
            Assert.True(world.IsPositionFree(rock, 10, 10));
            Assert.True(world.IsPositionFree(rock, 15, 11));
            Assert.False(world.IsPositionFree(rock, 16, 12));
            Assert.True(world.IsPositionFree(rock, 28, 28));
            Assert.False(world.IsPositionFree(rock, 29, 0));
            Assert.False(world.IsPositionFree(rock, 0, 29));
            Assert.False(world.IsPositionFree(rock, -1, 0));

            WorldItem house = world.GetItemAtPosition(14, 14);
            Assert.Equal(1, house.item.id);
            // Passing the house's own instanceId leaves its current cells out of the check, so a
            // one-cell shift to 13,13 overlaps only itself; without the id it collides with
            // itself, and at 15,12 its 3x3 cells reach the tree at 17,13.
            Assert.True(world.IsPositionFree(house.item, 13, 13, house.instanceId));
            Assert.False(world.IsPositionFree(house.item, 13, 13));
            Assert.False(world.IsPositionFree(house.item, 15, 12, house.instanceId));
        }

        [Fact]
        public void FreePositionSearchRunsAlongTheRowAndFailsWhenNothingFits()
        {
            using GameSession session = GameSession.Boot();
            WorldData.WorldItemData rock = new WorldData.WorldItemData(model(5));
            // The search steps along the row from 12,12: starts 12, 13 and 14 still overlap the
            // house (cells 12 to 14), and 15 is the first whose cells miss both items, so the ref
            // parameter rewrites rock.x and rock.y to 15,12.
            Assert.True(world.FindFreePosition(ref rock, 12, 12));
            Assert.Equal((15, 12), (rock.x, rock.y));

            WorldData.WorldItemData big = new WorldData.WorldItemData(sized(990, 30, 30));
            // A 30x30 footprint has nowhere to go, so the search fails; AddNewModel refuses too
            // and, a frame later, shows the "No more space." dialog.
            Assert.False(world.FindFreePosition(ref big, 3, 4));
            Assert.False(world.AddNewModel(big.model));
            session.Frames(0.1f);
            Assert.Contains("No more space.", messages());
        }

        [Fact]
        public void AddedModelTakesFreeCellsAfterTheCameraArrivesAndIsSaved()
        {
            using GameSession session = GameSession.Boot();
            ModelsManager.Model rock = painted(session, 5);
            // Placement finishes only after the camera has moved, so the item is polled for up to
            // 10 seconds rather than checked at once.
            Assert.True(world.AddNewModel(rock));
            Assert.True(session.Wait(() => WorldData.GetInstance().IsItemExistInWorld(5), 10));
            WorldData.WorldItemData data = WorldData.GetInstance().GetItemsList().Find(item => item.id == 5);
            // Checks the cell one step diagonally in from the stored origin, showing the item
            // covers more than its origin cell.
            Assert.Equal(5, world.GetItemAtPosition(data.x + 1, data.y + 1).item.id);
            Assert.False(world.IsPositionFree(new WorldData.WorldItemData(rock), data.x, data.y));
            // the starting rotation is 270 clamped to the model's range, the scale its maximum
            Assert.Equal((270, 1f), (data.rot, data.scale));
            // World.xml is written after placement, so the file is polled until it carries these
            // coordinates.
            Assert.True(session.Wait(() => worldXml(session).Contains("<Item id=\"5\" x=\"" + data.x + "\" y=\"" + data.y + "\""), 5));
        }

        [Fact]
        public void MovedItemFreesItsOldCellsAndTheMoveIsSaved()
        {
            using GameSession session = GameSession.Boot();
            WorldItem tree = world.GetItemAtPosition(17, 13);
            // The tree covers 17..18 by 13..14; after the move, both corners are empty and 21,21
            // inside the new footprint returns the same WorldItem. The save is checked without
            // waiting.
            world.MoveItem(tree, 20, 20);
            Assert.Null(world.GetItemAtPosition(17, 13));
            Assert.Null(world.GetItemAtPosition(18, 14));
            Assert.Same(tree, world.GetItemAtPosition(21, 21));
            Assert.Contains("<Item id=\"2\" x=\"20\" y=\"20\"", worldXml(session));
        }

        [Fact]
        public void DraggedItemLandsOnAFreeCellButNotOnAnother()
        {
            using GameSession session = GameSession.Boot();
            WorldItem tree = world.GetItemAtPosition(17, 13);
            Camera camera = world.worldCamera.cam;
            // Maps a grid cell to a screen-point string: the 0.3 offset keeps the point inside the
            // cell rather than on an edge, itemsParent turns it into world space, and the world
            // camera projects it onto the screen.
            System.Func<int, int, string> cell = (x, y) => GameSession.PointText(camera.WorldToScreenPoint(world.itemsParent.TransformPoint(new Vector3(x + 0.3f, 0, y + 0.3f))));
            // long-press the tree, drag it onto the house, release: it goes back home
            session.Run("down " + cell(17, 13), "wait 0.4", "move " + cell(13, 13), "wait 0.2", "up", "wait 0.5");
            // The 0.4 second wait holds the press long enough to pick the tree up; dropped on
            // house cell 13,13, it returns to 17,13 and the house stays where it was.
            Assert.Equal((17, 13), (tree.item.x, tree.item.y));
            Assert.Same(tree, world.GetItemAtPosition(17, 13));
            Assert.Equal(1, world.GetItemAtPosition(13, 13).item.id);

            // A second drag to 19,16, whose 2x2 cells are empty, is accepted: the item's
            // coordinates update and its old origin cell empties.
            session.Run("down " + cell(17, 13), "wait 0.4", "move " + cell(19, 16), "wait 0.2", "up", "wait 0.5");
            Assert.Equal((19, 16), (tree.item.x, tree.item.y));
            Assert.Null(world.GetItemAtPosition(17, 13));
        }

        [Fact]
        public void SkyAndWaterSpotsHoldOneItemEach()
        {
            using GameSession session = GameSession.Boot();
            // For Grid the call returns 0; for Water and Sky it returns the id of a spot of that
            // type.
            Assert.Equal(0, world.GetFreeLocation(ModelsManager.Model.WorldLocationType.Grid));
            int water = world.GetFreeLocation(ModelsManager.Model.WorldLocationType.Water);
            Assert.Equal(ModelsManager.Model.WorldLocationType.Water, world.GetWorldLocation(water).type);
            int sky = world.GetFreeLocation(ModelsManager.Model.WorldLocationType.Sky);
            Assert.Equal(ModelsManager.Model.WorldLocationType.Sky, world.GetWorldLocation(sky).type);

            // The spot id passed here is stored as the item's locationId; once that spot is taken,
            // GetFreeLocation hands out a different Sky spot.
            Assert.True(world.AddNewModel(painted(session, 4), sky));
            Assert.True(session.Wait(() => world.GetWorldLocation(sky).GetWorldItem() != null, 10));
            Assert.Equal(sky, WorldData.GetInstance().GetItemsList().Find(item => item.id == 4).locationId);
            int other = world.GetFreeLocation(ModelsManager.Model.WorldLocationType.Sky);
            Assert.NotEqual(sky, other);
            Assert.Equal(ModelsManager.Model.WorldLocationType.Sky, world.GetWorldLocation(other).type);

            // A second model aimed at the occupied spot is refused with the "No more space."
            // dialog, and the first item stays.
            Assert.False(world.AddNewModel(painted(session, 8), sky));
            session.Frames(0.1f);
            Assert.Contains("No more space.", messages());
            Assert.Equal(4, world.GetWorldLocation(sky).GetWorldItem().item.id);
        }

        [Fact]
        public void IslandComesBackAfterARestart()
        {
            using GameSession session = GameSession.Boot();
            int sky = world.GetFreeLocation(ModelsManager.Model.WorldLocationType.Sky);
            Assert.True(world.AddNewModel(painted(session, 4), sky));
            Assert.True(session.Wait(() => world.GetWorldLocation(sky).GetWorldItem() != null, 10));
            session.Frames(1.5f);
            world.MoveItem(world.GetItemAtPosition(17, 13), 3, 4);

            session.Run("pause");
            session.Restart();
            // The world is rebuilt from saved data: three items (house, tree and sky model 4), the
            // tree on its moved cell 3,4, the house still at 12,12 and model 4 back on the same
            // sky spot.
            Assert.Equal(3, WorldData.GetInstance().GetItemsCount());
            Assert.Equal(2, world.GetItemAtPosition(3, 4).item.id);
            Assert.Null(world.GetItemAtPosition(17, 13));
            Assert.Equal(1, world.GetItemAtPosition(12, 12).item.id);
            Assert.Equal(4, world.GetWorldLocation(sky).GetWorldItem().item.id);
        }

        [Fact]
        public void SavedWorldDropsUnknownAndRepeatedItemsAndClampsRotationAndScale()
        {
            using GameSession session = GameSession.Boot(prepareDataDir: data =>
            {
                // Runs before boot to seed the data dir: the tree's .pv comes from the bundled
                // default models so item 2 has a model file, and World.xml is written by hand.
                Directory.CreateDirectory(Path.Combine(data, "UserModels"));
                File.Copy(Path.Combine(System.AppContext.BaseDirectory, "Resources", "IslandDefaultVoxModels", "tree.bytes"), Path.Combine(data, "UserModels", "tree.pv"));
                File.WriteAllText(Path.Combine(data, "World.xml"), "<?xml version=\"1.0\"?>\n<Items>\n<Item id=\"2\" x=\"5\" y=\"6\" rot=\"270\" scale=\"5\"/>\n"
                    + "<Item id=\"2\" x=\"9\" y=\"9\" rot=\"0\" scale=\"1\"/>\n<Item id=\"77\" x=\"1\" y=\"1\" rot=\"0\"/>\n</Items>");
            });
            // Of the three entries only the first id 2 survives; the repeat at 9,9 and unknown id
            // 77 are dropped. Rotation 270 reads back as 90 and scale 5 as 1.
            Assert.Equal(1, WorldData.GetInstance().GetItemsCount());
            WorldData.WorldItemData tree = WorldData.GetInstance().GetItem(0);
            Assert.Equal((2, 5, 6), (tree.id, tree.x, tree.y));
            Assert.Equal((90, 1f), (tree.rot, tree.scale));
            Assert.Equal(2, world.GetItemAtPosition(6, 7).item.id);
            Assert.Null(world.GetItemAtPosition(9, 9));
            // The default island's house is absent, so a saved World.xml replaces the default
            // layout instead of adding to it.
            Assert.Null(world.GetItemAtPosition(12, 12));
        }
    }
}
