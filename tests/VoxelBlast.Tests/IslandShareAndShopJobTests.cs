// Job tests 9-16 (JOBS.md): each drives the game through the Player's commands the way a user would.
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using VoxelPlayer;
using Xunit;
using static VoxelBlast.Tests.ScenePaths;

namespace VoxelBlast.Tests
{
    public class IslandShareAndShopJobTests
    {
        private const string Item = "WorldUI/MainPanel/Bottom/ItemPanel/";
        private const string Home = "Canvas/HomeDialog/Panel/";

        // Starts the game and lets the island settle (the catalogue's first peek slides away) as a user would see it.
        private static GameSession boot(bool withServer = false)
        {
            GameSession session = GameSession.Boot(withServer);
            session.Run("wait 2");
            return session;
        }

        // Server up: loads, then closes the server's startup ad with its X once the X shows.
        private static GameSession bootOnline()
        {
            GameSession session = boot(true);
            session.CloseStartupAd();
            session.Run("wait 0.5");
            return session;
        }

        // Opens the model from the catalogue and closes the first-visit tutorial.
        private static VoxelModel open(GameSession session, int modelId)
        {
            session.OpenCatalogue();
            session.Run("click " + GameSession.Tile(modelId), "wait 1");
            session.CloseTutorial();
            return PainterManager.GetInstance().voxelModel;
        }

        // The angle between two headings in degrees (0..180).
        private static float turn(float a, float b) => Mathf.Abs(((a - b) % 360 + 540) % 360 - 180);

        // Taps the model's nearest voxel to the camera with the first custom colour.
        private static void paintCustom(GameSession session, VoxelModel model)
        {
            PicaVoxel.Volume volume = model.GetVolume();
            Vector3 nearest = Vector3.zero;
            float best = float.MaxValue;
            for (int x = 0; x < volume.XSize; x++)
                for (int y = 0; y < volume.YSize; y++)
                    for (int z = 0; z < volume.ZSize; z++)
                    {
                        Vector3 position = volume.GetVoxelWorldPosition(x, y, z);
                        float distance = Vector3.Distance(position, Camera.main.transform.position);
                        if (volume.Frames[0].Voxels[x + volume.XSize * (y + volume.YSize * z)].Active && distance < best)
                        {
                            best = distance;
                            nearest = position;
                        }
                    }
            session.Run("click Canvas/PainterUI/ColorsPanel/Viewport/Content/ColorButton(Clone)#0", "down " + GameSession.PointText(Camera.main.WorldToScreenPoint(nearest)) + TouchPanel, "up");
        }

        [Fact]
        public void Job09_View()
        {
            using GameSession session = boot();
            VoxelModel flower = open(session, 6);
            Transform camera = Camera.main.transform;
            Assert.Equal(new Vector3(30, 30, 0), camera.eulerAngles, new Vector3Comparer(1));
            // one finger dragged across the panel (off the model) orbits the view
            session.Run("down 900 1600" + TouchPanel, "move 800 1600", "move 700 1550", "move 600 1500", "wait 0.5", "up", "wait 1");
            Assert.True(turn(camera.eulerAngles.y, 30) > 20);
            // two fingers moving apart zoom in; far together the zoom stops at 80 degrees
            session.Run("down 400 900" + TouchPanel, "down 600 900", "move 700 900", "move 800 900", "up", "wait 2");
            Assert.InRange(Camera.main.fieldOfView, 12, 30);
            session.Run("down 100 900" + TouchPanel, "down 1000 900", "move 700 900", "move 400 900", "move 150 900", "move 110 900", "up", "wait 3");
            Assert.InRange(Camera.main.fieldOfView, 78, 80);
            // the centre button eases back to the default view
            session.Run("click " + Painter + "CenterButton", "wait 3");
            Assert.InRange(Camera.main.fieldOfView, 45, 48);
            Assert.Equal(new Vector3(30, 30, 0), camera.eulerAngles, new Vector3Comparer(2));
            // the numbers button hides the numbers (tint 1) and shows them again
            Material material = flower.GetVolume().Material;
            session.Run("click " + Painter + "NumbersButton");
            Assert.Equal(1f, material.GetColor("_Tint").a);
            session.Run("click " + Painter + "NumbersButton");
            Assert.True(material.GetColor("_Tint").a < 1f);
        }

        [Fact]
        public void Job10_CloseThePainter()
        {
            using GameSession session = boot();
            ModelsManager.Model flower = ModelsManager.GetInstance().GetModel(6);
            // closed unchanged: nothing is saved, the island is not changed
            open(session, 6);
            session.Run("click " + Painter + "CloseButton", "wait 2");
            Assert.False(File.Exists(flower.GetPVFileName()));
            Assert.False(WorldData.GetInstance().IsItemExistInWorld(6));

            paintCustom(session, open(session, 6));
            session.Run("click " + Painter + "CloseButton");
            Assert.True(session.Wait(() => WorldData.GetInstance().IsItemExistInWorld(6), 10));
            Assert.True(File.Exists(flower.GetPVFileName()));
            Assert.True(File.Exists(flower.GetUserModelIconFileName()));
            Assert.Contains("<Item id=\"6\"", File.ReadAllText(Path.Combine(session.DataDir, "World.xml")));
            Assert.Equal(3, session.Find(ItemsParent).transform.childCount);
            // My Catalog lists it with its new icon
            session.OpenCatalogue();
            session.Run("click " + Catalogue + "TopBar/UserModelsTab", "wait 1");
            Transform mine = session.Find(Catalogue + "ModelsListPanel/UserModelsPanel/Viewport/Content").transform;
            HomeModelItem listed = System.Array.Find(mine.GetComponentsInChildren<HomeModelItem>(), tileItem => tileItem.model.id == 6);
            Assert.True(session.Wait(() => listed.modelImage.sprite != null && listed.modelImage.sprite.texture.width == 256));
        }

        [Fact]
        public void Job11_Island()
        {
            using GameSession session = boot();
            session.Run("click " + Catalogue + "TopBar/CloseButton", "wait 1");
            // long-press the Tree and delete it after YES
            session.Run("down 783 904", "wait 0.5", "up", "wait 1", "click " + Item + "DeleteButton", "wait 1");
            Assert.StartsWith("Are you sure you want to remove the model", session.Text(Message + "TitleText"));
            session.Run("click " + Message + "YesButton", "wait 1");
            // long-press the House, turn and shrink it with the sliders; closing the panel saves it
            session.Run("down 416 874", "wait 0.5", "up", "wait 1");
            Assert.Equal("House", session.Text(Item + "Name"));
            session.Run("slide " + Item + "RotationSlider 180", "slide " + Item + "ScaleSlider 0.7", "wait 1", "click " + Item + "CloseButton", "wait 1");

            session.Restart();
            WorldData.WorldItemData house = WorldData.GetInstance().GetItem(0);
            Assert.Equal((1, 1), (WorldData.GetInstance().GetItemsCount(), house.id));
            Assert.Equal((180, 0.7f), (house.rot, house.scale));
            Assert.Equal(180f, WorldManager.GetInstance().GetItemAtPosition(12, 12).modelParent.localEulerAngles.y, 1);
            // the deleted Tree waits in the island's models panel
            session.Run("click " + Catalogue + "TopBar/CloseButton", "wait 1", "click WorldUI/MainPanel/Bottom/WorldModelsPanel/OpenButton", "wait 1");
            Assert.Equal(2, session.Find("WorldUI/MainPanel/Bottom/WorldModelsPanel/ListPanel/Viewport/Content/WorldModelItem(Clone)").GetComponent<WorldModelsPanelItem>().model.id);
            // the Add dialog shows it with its icon and its own badges only; picking it puts it back on the island
            const string Tile = "SelectUserModelDialog(Clone)/ModelsPanel/Scroll/Viewport/Content/ModelItem(Clone)";
            session.Run("click " + Top + "AddButton", "wait 1");
            Assert.NotNull(session.Find(Tile + "/MainPanel/Model").GetComponent<Image>().sprite);
            Assert.False(session.Find(Tile + "/MainPanel/PremiumIcon").activeSelf);
            session.Run("click " + Tile, "wait 1");
            Assert.Equal(2, WorldData.GetInstance().GetItemsCount());
        }

        [Fact]
        public void Job12_DailyGift()
        {
            using GameSession session = boot();
            session.Run("click " + Catalogue + "TopBar/CloseButton", "wait 1", "click WorldUI/MainPanel/GiftAnchor/DailyGiftPanel/DailyGiftButton", "wait 1.5");
            // today's gift is claimed and opens in the painter
            ModelsManager.Model gift = PainterManager.GetInstance().GetModel();
            Assert.True(PainterUI.GetInstance().gameObject.activeInHierarchy);
            Assert.True(gift.id >= 5000);
            Assert.True(ModelsManager.GetInstance().HasModel(gift.id));
            session.CloseTutorial();
            session.Run("click " + Painter + "CloseButton", "wait 2");
            Assert.False(session.Find("WorldUI/MainPanel/GiftAnchor/DailyGiftPanel/DailyGiftButton").activeInHierarchy);
            // a second claim from the home dialog's strip is refused
            session.Run("click " + Top + "HomeButton", "wait 1");
            Assert.Equal("Daily Gift Collected", session.Text(Home + "GiftsAnchor/DailyGifts/DailyGiftsPanel/Message"));
            session.Run("click " + Home + "GiftsAnchor/DailyGifts/DailyGiftsPanel/GiftButton", "wait 1");
            Assert.Equal("You already got it. Come again tomorrow to get a new gift.", session.Text(Message + "TitleText"));
        }

        [Fact]
        public void Job13_Share()
        {
            using GameSession session = bootOnline();
            paintCustom(session, open(session, 6));
            session.Run("click " + Painter + "ShareButton", "wait 1");
            Assert.Equal("Facebook3DShareIcon", session.Find("ShareDialog(Clone)/ShareFacebookButton").GetComponent<Image>().sprite.name);
            // 3D to Facebook: the .glb goes to the server, the returned link is shared
            session.Run("click ShareDialog(Clone)/ShareFacebookButton");
            Assert.False(session.Find("ShareDialog(Clone)/ShareFacebookButton").GetComponent<Button>().interactable);
            Assert.True(session.Wait(() => Object.FindObjectOfType<FBShareSuccessDialog>() != null));
            Assert.True(File.Exists(Path.Combine(session.DataDir, "VoxelModelToShare.glb")));
            Assert.Single(Directory.GetFiles(session.Server.UploadDir, "*.glb"));
            // it holds a cube (24 vertices, 36 indices) in the voxel's colour for each active voxel, in voxel order
            byte[] glb = File.ReadAllBytes(Directory.GetFiles(session.Server.UploadDir, "*.glb")[0]);
            int jsonLength = System.BitConverter.ToInt32(glb, 12);
            JObject gltf = JObject.Parse(System.Text.Encoding.UTF8.GetString(glb, 20, jsonLength));
            JToken primitive = gltf["meshes"][0]["primitives"][0];
            JToken colors = gltf["accessors"][(int)primitive["attributes"]["COLOR_0"]];
            int colorsOffset = 28 + jsonLength + (int)gltf["bufferViews"][(int)colors["bufferView"]]["byteOffset"];
            PicaVoxel.Voxel[] active = System.Array.FindAll(PainterManager.GetInstance().voxelModel.GetVolume().Frames[0].Voxels, voxel => voxel.Active);
            Assert.Equal(24 * active.Length, (int)gltf["accessors"][(int)primitive["attributes"]["POSITION"]]["count"]);
            Assert.Equal(36 * active.Length, (int)gltf["accessors"][(int)primitive["indices"]]["count"]);
            for (int vertex = 0; vertex < 24 * active.Length; vertex++)
            {
                Color32 color = active[vertex / 24].Color;
                float[] read = { System.BitConverter.ToSingle(glb, colorsOffset + 12 * vertex), System.BitConverter.ToSingle(glb, colorsOffset + 12 * vertex + 4), System.BitConverter.ToSingle(glb, colorsOffset + 12 * vertex + 8) };
                Assert.Equal(new[] { color.r / 255f, color.g / 255f, color.b / 255f }, read);
            }
            Assert.Contains("FB: ShareLink " + session.Server.BaseUrl + "/fb_posts/post_", session.Log);
            // the island's screenshot goes to the device's share sheet with its text
            session.Run("click FBShareSuccessDialog(Clone)/Panel/CloseButton", "click " + Painter + "CloseButton", "wait 3", "click " + Top + "ShareButton", "wait 0.5");
            Assert.Equal(1920, session.Find("ShareDialog(Clone)/Image").GetComponent<Image>().sprite.texture.height);
            Assert.False(session.Find("ShareDialog(Clone)/WorldButton").activeSelf);
            session.Run("click ShareDialog(Clone)/ShareFacebookButton");
            Assert.Contains("NativeShare: Share \"My cool VoxelBlast farm!\" " + Path.Combine(session.DataDir, "screenshot.png"), session.Log);
        }

        [Fact]
        public void Job14_Premium()
        {
            using GameSession session = boot();
            // the premium Balloon asks for premium; the terms link opens
            session.OpenCatalogue();
            session.Run("click " + GameSession.Tile(4), "wait 0.5");
            Assert.Equal("GET EVERY\nMODEL NOW", session.Text("PurchaseDialog(Clone)/TitleText"));
            RectTransform info = (RectTransform)session.Find("PurchaseDialog(Clone)/InfoScroll/Viewport/Content/InfoText").transform;
            // the terms link is row 11 of 15
            Vector3 terms = info.position + new Vector3(-info.rect.width / 2 + 100, info.rect.height / 2 - 11.5f * info.rect.height / 15);
            session.Run("down " + GameSession.PointText(terms) + " PurchaseDialog(Clone)", "up");
            Assert.Contains("https://www.voxelstudio.example/Terms.htm", EngineHost.OpenedUrls);
            // the billing stand-in answers unpaid: nothing unlocks
            session.Run("click PurchaseDialog(Clone)/ActionPanel/WeekButton", "wait 0.5");
            Assert.Equal("The purchase was not completed.", session.Text(Message + "TitleText"));
            session.Run("click " + Message + "YesButton");
            session.Run("click " + GameSession.Tile(4), "wait 0.5", "click PurchaseDialog(Clone)/ActionPanel/RestoreButton", "wait 0.5");
            Assert.Equal("No purchases to restore.", session.Text(Message + "TitleText"));
            Assert.False(UserData.GetInstance().IsSubscribed());
            Assert.True(session.Find(GameSession.Tile(4) + "/MainPanel/PremiumIcon").activeSelf);
            // a plain pref is not a ZPlayerPrefs value: a start with a future subscription end still asks for premium
            PlayerPrefs.SetString("subscriptionEndDate", System.DateTime.Now.AddDays(7).ToBinary().ToString());
            session.Restart();
            session.OpenCatalogue();
            session.Run("click " + GameSession.Tile(4), "wait 0.5");
            Assert.Equal("GET EVERY\nMODEL NOW", session.Text("PurchaseDialog(Clone)/TitleText"));
        }

        [Fact]
        public void Job15_Ads()
        {
            using GameSession session = boot(true);
            // the startup popup: a tap opens its URL
            AdDialog popup = null;
            Assert.True(session.Wait(() => (popup = System.Array.Find(Object.FindObjectsOfType<AdDialog>(), ad => ad.uiPanel.activeInHierarchy)) != null));
            session.Run("click " + GameSession.PathOf(popup.adImage.transform), "wait 0.5");
            Assert.Contains(session.Server.BaseUrl + "/ads/promo.html", EngineHost.OpenedUrls);
            // WATCH on the video-ad Duck plays the pending house ad first; it cannot be closed during its countdown
            session.OpenCatalogue();
            session.Run("click " + GameSession.Tile(3), "wait 0.5", "click AdModelPopupDialog(Clone)/PanelImage/ActionPanel/AdButton", "wait 0.1");
            AdDialog house = System.Array.Find(Object.FindObjectsOfType<AdDialog>(), ad => ad.uiPanel.activeInHierarchy);
            Assert.Equal("3", house.countDownText.text);
            Assert.False(house.closeButton.gameObject.activeInHierarchy);
            session.Run("wait 3.2", "click " + GameSession.PathOf(house.closeButton.transform), "wait 0.5");
            // closed after the countdown: the reward opens the Duck
            Assert.Equal(3, PainterManager.GetInstance().GetModel().id);
            Assert.Contains("AdView {adId=1}", session.Log);
        }

        [Fact]
        public void Job16_HomeDialog()
        {
            using GameSession session = boot();
            session.Run("click " + Top + "HomeButton", "wait 1");
            // the first visit does what every visit does: home's music, on the Models tab
            Assert.Contains("AudioSource.Play: MusicHomeDialog", session.Log);
            Assert.True(session.Find(Home + "ModelsPanel").activeSelf);
            Assert.Equal("Tap to claim your daily gift", session.Text(Home + "GiftsAnchor/DailyGifts/DailyGiftsPanel/Message"));
            // my models: the island's House and Tree
            session.Run("click " + Home + "TopPanel/UserModelsTab", "wait 0.5");
            Assert.Equal(2, session.Find(Home + "UserModelsPanel/Viewport/Content").transform.childCount);
            Assert.False(session.Find(Home + "ModelsPanel").activeSelf);
            // models tab: a press dragged 40 px scrolls; a tap opens the model in the painter
            session.Run("click " + Home + "TopPanel/ModelsTab", "wait 0.5");
            session.Run("press " + GameSession.Tile(5, true), "move 540 1500", "release", "wait 0.5");
            Assert.False(PainterUI.GetInstance().gameObject.activeSelf);
            session.Run("click " + GameSession.Tile(5, true), "wait 1");
            Assert.Equal(5, PainterManager.GetInstance().GetModel().id);
            Assert.True(PainterUI.GetInstance().gameObject.activeSelf);
        }

        private class Vector3Comparer : System.Collections.Generic.IEqualityComparer<Vector3>
        {
            private readonly float tolerance;

            public Vector3Comparer(float tolerance)
            {
                this.tolerance = tolerance;
            }

            public bool Equals(Vector3 a, Vector3 b) => turn(a.x, b.x) <= tolerance && turn(a.y, b.y) <= tolerance && turn(a.z, b.z) <= tolerance;

            public int GetHashCode(Vector3 value) => 0;
        }
    }
}
