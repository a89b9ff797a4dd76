/*
 * Tests how ModelsManager builds its catalogue. It picks one source from the persistent
 * Models.xml, the Models_bk.xml backup and the bundled catalogue. It files models into categories
 * and handles duplicate ids, unknown categories, missing files, pending downloads and user models.
 * It also saves a server catalogue and downloads that catalogue's models. Reload writes files into
 * the session's data directory and calls Init again, so each test isolates one load path.
 * DailyModelTests covers the daily gift: a date listed in the catalogue, a seeded pick that can be
 * repeated, file fetching for the copy, and a claim that is allowed once.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using VoxelPlayer;
using Xunit;

namespace VoxelBlast.Tests
{
    public class CatalogueTests
    {
        /// <summary>
        /// Only categories 1, 4, 6 and 7 are declared. Tests use 6 (Other) as the fallback for an
        /// unknown categoryId and 7 for models filed by id.
        /// </summary>
        private const string Categories = "<Categories><Category id=\"1\" name=\"New\" color=\"#F5A623\"/><Category id=\"4\" name=\"3D\" color=\"#7ED321\"/>"
            + "<Category id=\"6\" name=\"Other\" color=\"#9B9B9B\"/><Category id=\"7\" name=\"Animals\" color=\"#D0021B\"/></Categories>";

        /// <summary>
        /// Every model points at the bundled house file with a 2x2 size. That lets the model pass
        /// the offline check that drops models whose files are missing.
        /// </summary>
        private static string model(int id, string name, string extra = "") =>
            "<Model id=\"" + id + "\" name=\"" + name + "\" srcFileName=\"house\" worldWidth=\"2\" worldHeight=\"2\" " + extra + "/>";

        /// <summary>
        /// The version string is what the load compares against other catalogues. With no Model
        /// elements the result still holds the Categories block.
        /// </summary>
        private static string catalogue(string version, params string[] models) =>
            "<Models version=\"" + version + "\">" + Categories + string.Concat(models) + "</Models>";

        /// <summary>
        /// Writes one file, or two when a backup is given, into the data directory, then calls Init
        /// to reload from disk. The catalogue left in memory depends only on those files and the
        /// bundled copy.
        /// </summary>
        private static ModelsManager Reload(GameSession session, string file, string text, string file2 = null, string text2 = null)
        {
            File.WriteAllText(Path.Combine(session.DataDir, file), text);
            if (file2 != null)
            {
                File.WriteAllText(Path.Combine(session.DataDir, file2), text2);
            }
            ModelsManager.GetInstance().Init();
            return ModelsManager.GetInstance();
        }

        /// <summary>
        /// Returns the ids in the category's own order, so the asserts also check how models are
        /// ordered.
        /// </summary>
        private static List<int> ids(ModelsManager manager, int categoryId) => manager.GetCategory(categoryId).models.Select(m => m.id).ToList();

        [Fact]
        public void ServerDownLoadsTheBundledCatalogueAndCopiesItsFiles()
        {
            using GameSession session = GameSession.Boot();
            ModelsManager manager = ModelsManager.GetInstance();
            // The bundled catalogue has 8 models, and the list is ordered by id from highest to
            // lowest.
            Assert.Equal(8, manager.GetModelsCount());
            Assert.Equal(new[] { 8, 7, 6, 5, 4, 3, 2, 1 }, manager.GetModelsList().Select(m => m.id));
            Assert.True(File.Exists(Path.Combine(session.DataDir, "VoxModels", "house.vox")));
            Assert.True(File.Exists(Path.Combine(session.DataDir, "VoxModels", "heart.png")));
            Assert.True(File.Exists(Path.Combine(session.DataDir, "VoxModels", "Icons", "duck.png")));
            // Loading the bundled catalogue writes no Models.xml into the data directory.
            Assert.False(File.Exists(Path.Combine(session.DataDir, "Models.xml")));
            // With no server the fetch of ModelsV2.xml fails and is logged, and the 8 bundled
            // models stay loaded.
            Assert.True(session.Wait(() => session.Log.Contains("ModelsV2.xml (")), "the catalogue fetch should fail");
            Assert.Equal(8, manager.GetModelsCount());
        }

        [Fact]
        public void OfflineModelsWithoutFilesAreDropped()
        {
            using GameSession session = GameSession.Boot(prepareDataDir: data => File.WriteAllText(Path.Combine(data, "Models.xml"),
                catalogue("1.0", model(1, "House"), "<Model id=\"42\" categoryId=\"7\" name=\"Ghost\" srcFileName=\"ghost\" worldWidth=\"1\" worldHeight=\"1\"/>")));
            // Ghost (42) has no files in the data directory and is dropped, which leaves Animals
            // (7) empty while House stays.
            ModelsManager manager = ModelsManager.GetInstance();
            Assert.True(manager.HasModel(1));
            Assert.False(manager.HasModel(42));
            Assert.Empty(manager.GetCategory(7).models);
        }

        [Fact]
        public void SpecialCategoriesCollectModelsByKind()
        {
            using GameSession session = GameSession.Boot();
            // New (1) and Animals (7) list their models by descending id, matching the main list.
            ModelsManager manager = ModelsManager.GetInstance();
            Assert.Equal(new[] { 6, 3 }, ids(manager, 1));      // New: isNew
            Assert.Equal(new[] { 4 }, ids(manager, 2));         // Sky
            Assert.Equal(new[] { 3 }, ids(manager, 3));         // Water
            Assert.Equal(new[] { 7 }, ids(manager, 5));         // 2D: the image model
            Assert.DoesNotContain(7, ids(manager, 4));          // ... and not 3D
            Assert.Contains(1, ids(manager, 4));
            Assert.Contains(1, ids(manager, 6));                // House has no categoryId: Other
            Assert.Equal(new[] { 8, 3 }, ids(manager, 7));      // Animals
        }

        [Fact]
        public void PersistentCatalogueWinsWhenItMeetsTheBundledVersion()
        {
            using GameSession session = GameSession.Boot();
            // A persistent catalogue at version 1.0 replaces the bundled one outright: 42 appears,
            // House (1) is gone, and the count is 1.
            ModelsManager manager = Reload(session, "Models.xml", catalogue("1.0", model(42, "Cube")));
            Assert.True(manager.HasModel(42));
            Assert.False(manager.HasModel(1));
            Assert.Equal(1, manager.GetModelsCount());
        }

        [Fact]
        public void OlderPersistentCatalogueFallsBackToTheBackup()
        {
            using GameSession session = GameSession.Boot();
            // Version 0.9 is rejected with a "lower than min version" log, and the 1.2 backup is
            // loaded in its place.
            ModelsManager manager = Reload(session, "Models.xml", catalogue("0.9", model(42, "Old")), "Models_bk.xml", catalogue("1.2", model(43, "Backup")));
            Assert.False(manager.HasModel(42));
            Assert.True(manager.HasModel(43));
            Assert.Contains("lower than min version", session.Log);
        }

        [Fact]
        public void InvalidPersistentAndBackupFallBackToTheBundledCatalogue()
        {
            using GameSession session = GameSession.Boot();
            // The persistent file has no closing tag. The backup's model has no size or file name.
            // Both are rejected, and the bundled 8 models come back with New as {6, 3}.
            ModelsManager manager = Reload(session, "Models.xml", "<Models version=\"2\">" + model(42, "Cut"),
                "Models_bk.xml", "<Models version=\"2\"><Model id=\"43\" name=\"NoSize\"/></Models>");
            Assert.False(manager.HasModel(42));
            Assert.False(manager.HasModel(43));
            Assert.Equal(8, manager.GetModelsCount());
            Assert.Equal(new[] { 6, 3 }, ids(manager, 1));
        }

        [Fact]
        public void DuplicateIdsKeepTheFirstEntry()
        {
            using GameSession session = GameSession.Boot();
            // The second entry for id 42 is skipped with a log. The first entry's name is kept,
            // the count is 2, and 42 appears once in 3D.
            ModelsManager manager = Reload(session, "Models.xml", catalogue("1.0", model(42, "First"), model(42, "Second"), model(44, "Other")));
            Assert.Equal("First", manager.GetModel(42).name);
            Assert.Equal(2, manager.GetModelsCount());
            Assert.Single(manager.GetCategory(4).models, m => m.id == 42);
            Assert.Contains("Duplicate model with id: 42", session.Log);
        }

        [Fact]
        public void UnknownCategoryGoesToOtherOrNowhere()
        {
            using GameSession session = GameSession.Boot();
            // categoryId 99 matches no category, so Lost goes to Other (6). Pet stays in 7.
            ModelsManager manager = Reload(session, "Models.xml", catalogue("1.0", model(42, "Lost", "categoryId=\"99\""), model(43, "Pet", "categoryId=\"7\"")));
            Assert.Equal(new[] { 42 }, ids(manager, 6));
            Assert.Equal(new[] { 43 }, ids(manager, 7));

            // This catalogue declares only 3D, so there is no Other for the unknown categoryId.
            string noOther = "<Models version=\"1.0\"><Categories><Category id=\"4\" name=\"3D\" color=\"#7ED321\"/></Categories>" + model(42, "Lost", "categoryId=\"99\"") + "</Models>";
            manager = Reload(session, "Models.xml", noOther);
            Assert.Null(manager.GetCategory(6));
            // Without Other the model lands only in 3D, which lists voxel models whatever their
            // categoryId, and the unknown id is logged.
            Assert.Equal(new[] { 42 }, ids(manager, 4));
            Assert.Contains("Unknown categoryId 99", session.Log);
        }

        [Fact]
        public void PendingDownloadsStayOutOfTheCategories()
        {
            using GameSession session = GameSession.Boot();
            ModelsManager manager = ModelsManager.GetInstance();
            // InitCategories leaves out a model whose pendingDownloadFlag is set. Clearing the
            // flag and rebuilding puts 8 back ahead of 3.
            manager.GetModel(8).pendingDownloadFlag = true;
            manager.InitCategories();
            Assert.Equal(new[] { 3 }, ids(manager, 7));
            manager.GetModel(8).pendingDownloadFlag = false;
            manager.InitCategories();
            Assert.Equal(new[] { 8, 3 }, ids(manager, 7));
        }

        [Fact]
        public void UserModelsAreAddedWithoutReplacingCatalogueIds()
        {
            using GameSession session = GameSession.Boot();
            // User model 1 does not replace catalogue House. New id 777 is added, making 9 in
            // total, but stays out of 3D.
            ModelsManager manager = Reload(session, "UserModels.xml", "<UserModels>" + model(1, "Impostor") + model(777, "Mine") + "</UserModels>");
            Assert.Equal("House", manager.GetModel(1).name);
            Assert.Equal("Mine", manager.GetModel(777).name);
            Assert.Equal(9, manager.GetModelsCount());
            Assert.DoesNotContain(777, ids(manager, 4));
        }

        [Fact]
        public void ValidityCheckNeedsAModelAndDatedDailyModels()
        {
            using GameSession session = GameSession.Boot();
            ModelsManager manager = ModelsManager.GetInstance();
            // An XML declaration and a comment before the root are accepted.
            Assert.True(manager.IsValidModelsXml("<?xml version=\"1.0\"?>\n<!-- catalogue -->\n" + catalogue("3", model(50, "A"))));
            // A catalogue with no Model is invalid, as is a dailyModel entry with no date
            // attribute, as is a root with no closing tag.
            Assert.False(manager.IsValidModelsXml(catalogue("3")));
            Assert.False(manager.IsValidModelsXml(catalogue("3", model(50, "A"), "<DailyModels><dailyModel id=\"9\" name=\"G\" worldWidth=\"1\" worldHeight=\"1\"/></DailyModels>")));
            Assert.False(manager.IsValidModelsXml("<Models version=\"3\">" + model(50, "A")));
            // Checking a text's validity leaves the loaded catalogue as it was.
            Assert.Equal(8, manager.GetModelsCount());
        }

        [Fact]
        public void ServerCatalogueReplacesModelsXmlKeepsABackupAndDownloadsNewModels()
        {
            using GameSession session = GameSession.Boot(withServer: true);
            Assert.True(session.Wait(() => !MainScene.LoadingDialog.gameObject.activeSelf), "loading never finished");
            ModelsManager manager = ModelsManager.GetInstance();
            string models = Path.Combine(session.DataDir, "Models.xml"), backup = Path.Combine(session.DataDir, "Models_bk.xml");
            // The server text is saved as Models.xml unchanged. No backup exists yet because there
            // was no earlier Models.xml to move.
            Assert.Equal(File.ReadAllText(Path.Combine(session.ServerDataDir, "ModelsV2.xml")), File.ReadAllText(models));
            Assert.False(File.Exists(backup));
            // Pig (9) exists only on the server. It is downloaded and filed under Animals.
            Assert.True(manager.HasModel(9));
            Assert.Contains(9, ids(manager, 7));
            Assert.Equal(File.ReadAllBytes(Path.Combine(session.ServerDataDir, "VoxModels", "pig.vox")), File.ReadAllBytes(Path.Combine(session.DataDir, "VoxModels", "pig.vox")));
            // duck is version 2 on the server: the bundled copy is replaced and the version recorded
            Assert.Equal(File.ReadAllBytes(Path.Combine(session.ServerDataDir, "VoxModels", "duck.vox")), File.ReadAllBytes(Path.Combine(session.DataDir, "VoxModels", "duck.vox")));
            // The stored version of each model file is kept in PlayerPrefs under "mv_" plus the
            // file name.
            Assert.Equal(2, PlayerPrefs.GetInt("mv_duck"));

            string first = File.ReadAllText(models);
            // Raising the server version from 1.1 to 1.2 makes the next start save it again. The
            // previous Models.xml becomes the backup.
            File.WriteAllText(Path.Combine(session.ServerDataDir, "ModelsV2.xml"), first.Replace("version=\"1.1\"", "version=\"1.2\""));
            session.Restart();
            Assert.True(session.Wait(() => !MainScene.LoadingDialog.gameObject.activeSelf), "loading never finished");
            Assert.Equal(first, File.ReadAllText(backup));
            Assert.Contains("version=\"1.2\"", File.ReadAllText(models));
        }

        [Fact]
        public void InvalidServerCatalogueLeavesTheBundledOne()
        {
            using GameSession session = GameSession.Boot(true, data => File.WriteAllText(Path.Combine(data, "ModelsV2.xml"), "<Models version=\"9\"><Model id=\"1\"/></Models>"));
            Assert.True(session.Wait(() => session.Log.Contains("Invalid models XML")));
            Assert.False(File.Exists(Path.Combine(session.DataDir, "Models.xml")));
            Assert.Equal(8, ModelsManager.GetInstance().GetModelsCount());
            Assert.NotNull(WorldManager.GetInstance());
        }

        [Fact]
        public void FailedDownloadsRemoveTheModel()
        {
            using GameSession session = GameSession.Boot(true, data =>
            {
                // Removing pig.vox on the server makes Pig's download fail. Cow gets a .vox copied
                // from the tree but no icon.
                File.Delete(Path.Combine(data, "VoxModels", "pig.vox"));
                File.Copy(Path.Combine(data, "VoxModels", "tree.vox"), Path.Combine(data, "VoxModels", "cow.vox"));
                string cow = "<Model id=\"10\" categoryId=\"7\" name=\"Cow\" srcFileName=\"cow\" worldWidth=\"2\" worldHeight=\"2\"/>";
                string path = Path.Combine(data, "ModelsV2.xml");
                File.WriteAllText(path, File.ReadAllText(path).Replace("</Models>", cow + "</Models>"));
            });
            Assert.True(session.Wait(() => !MainScene.LoadingDialog.gameObject.activeSelf), "loading never finished");
            ModelsManager manager = ModelsManager.GetInstance();
            Assert.False(manager.HasModel(9));
            // the icon failed but the model file was still fetched
            Assert.True(File.Exists(Path.Combine(session.DataDir, "VoxModels", "cow.vox")));
            // Any failed file drops the model. Animals returns to {8, 3} and Duck (3) is
            // untouched.
            Assert.False(manager.HasModel(10));
            Assert.Equal(new[] { 8, 3 }, ids(manager, 7));
            Assert.True(manager.HasModel(3));
        }
    }

    public class DailyModelTests
    {
        [Fact]
        public void ListedDateGivesTheListedModelUnderTheDayId()
        {
            using GameSession session = GameSession.Boot();
            // A date listed in the catalogue gives its named model. Its id is 5000 plus the day
            // number: 5000 + 12 = 5012.
            ModelsManager.Model daily = ModelsManager.GetInstance().GetDailyModel("2027/01/01", 12);
            Assert.Equal("Gift", daily.name);
            Assert.Equal(5012, daily.id);
            // An unlisted date, asked for without a day number, gives null.
            Assert.Null(ModelsManager.GetInstance().GetDailyModel("2027/01/02"));
        }

        [Fact]
        public void SeededChoiceIsRepeatableAndMadeFreeCubifyAndHueShifted()
        {
            using GameSession session = GameSession.Boot();
            ModelsManager manager = ModelsManager.GetInstance();
            ModelsManager.Model daily = manager.GetDailyModel("2031/05/06", 4850);
            // The same date and number return the same object, so the pick is cached.
            Assert.Same(daily, manager.GetDailyModel("2031/05/06", 4850));
            ModelsManager.Model source = manager.GetModelsList().Single(m => m.name == daily.name);
            Assert.False(source.isImageModel);
            // The copy is a free voxel model with cubify on and colorIt off. Its fileName is
            // "Daily " plus the source name, and its hue shift lies in [0, 1).
            Assert.Equal(5000 + 4850, daily.id);
            Assert.Equal((ModelsManager.Model.Type.Free, true, false), (daily.type, daily.cubify, daily.colorIt));
            Assert.Equal("Daily " + source.name, daily.fileName);
            Assert.InRange(daily.hueModifier, 0f, 0.99999f);
            Assert.NotEqual(source.fileName, daily.fileName);

            manager.Init();
            ModelsManager.Model again = manager.GetDailyModel("2031/05/06", 4850);
            // After Init the cache is gone and a new object comes back. It has the same model and
            // hue, so the pick is derived from the date and number.
            Assert.NotSame(daily, again);
            Assert.Equal((daily.name, daily.hueModifier), (again.name, again.hueModifier));
        }

        [Fact]
        public void SeededChoiceSkipsImageAndUnavailableModels()
        {
            using GameSession session = GameSession.Boot();
            ModelsManager manager = ModelsManager.GetInstance();
            // Every model except Tree (2) and the image model (7) is marked pending. Image models
            // are skipped, so Tree is the only pick left.
            foreach (ModelsManager.Model m in manager.GetModelsList().Where(m => m.id != 2 && m.id != 7))
            {
                m.pendingDownloadFlag = true;
            }
            for (int day = 100; day < 110; day++)
            {
                Assert.Equal("Tree", manager.GetDailyModel("2031/01/" + day, day).name);
            }
            manager.GetModel(2).downloadFailedFlag = true;
            // Once Tree's download has failed no model is left, and the pick is null.
            Assert.Null(manager.GetDailyModel("2031/02/01", 7));
        }

        [Fact]
        public void SeededDailyCopyOfADownloadedModelGetsItsFiles()
        {
            // the Pig's own files keep its source name while its saved progress takes another
            using GameSession session = GameSession.Boot(true, data =>
            {
                string path = Path.Combine(data, "ModelsV2.xml");
                // Pig's progress file name changes while srcFileName stays pig, so the daily copy
                // must find its files under the source name.
                File.WriteAllText(path, File.ReadAllText(path).Replace("fileName=\"pig\"", "fileName=\"pig_painted\" srcFileName=\"pig\""));
            });
            Assert.True(session.Wait(() => !MainScene.LoadingDialog.gameObject.activeSelf), "loading never finished");
            ModelsManager manager = ModelsManager.GetInstance();
            // Only Pig is left available, so the seeded pick has to be Pig.
            foreach (ModelsManager.Model m in manager.GetModelsList().Where(m => m.id != 9))
            {
                m.pendingDownloadFlag = true;
            }
            ModelsManager.Model daily = manager.GetDailyModel("2031/03/03", 4800);
            Assert.Equal("Pig", daily.name);
            // as the loading screen does: copy what is there, download the rest
            if (!daily.DumpFilesToPeristent())
            {
                // The download runs as a coroutine on the GameManager. The wait ends when the
                // model is no longer pending or has failed.
                MainScene.GameManager.StartCoroutine(daily.Download());
                session.Wait(() => !daily.pendingDownloadFlag || daily.downloadFailedFlag);
            }
            Assert.False(daily.downloadFailedFlag, "the daily copy of Pig could not get its files");
            // The daily copy's .vox path holds exactly the Pig's downloaded bytes.
            Assert.Equal(File.ReadAllBytes(Path.Combine(session.DataDir, "VoxModels", "pig.vox")), File.ReadAllBytes(daily.GetVoxFileName()));
        }

        [Fact]
        public void ClaimingTheDailyModelTwiceIsRefusedAndTheClaimIsKept()
        {
            using GameSession session = GameSession.Boot();
            ModelsManager manager = ModelsManager.GetInstance();
            ModelsManager.Model daily = manager.GetDailyModel("2031/05/06", 4850);
            // The first claim succeeds. A fresh object for the same day is refused.
            Assert.True(manager.AddDailyModel2UsersModels(daily));
            Assert.False(manager.AddDailyModel2UsersModels(manager.GetDailyModel("2031/05/06", 4850)));
            manager.Init();
            // After Init the claimed copy is loaded as model 9850 with the same fileName, and
            // claiming again is still refused.
            Assert.Equal(daily.fileName, manager.GetModel(9850).fileName);
            Assert.False(manager.AddDailyModel2UsersModels(manager.GetDailyModel("2031/05/06", 4850)));
        }
    }
}
