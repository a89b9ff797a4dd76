// Job tests 1-8 (JOBS.md): each drives the game through the Player's commands the way a user would.
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using PicaVoxel;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using VoxelPlayer;
using Xunit;
using static VoxelBlast.Tests.ScenePaths;

namespace VoxelBlast.Tests
{
    public class CatalogueAndPaintingJobTests
    {
        private static string tile(int row, int index = -1) => Rows + row + "/MainPanel/Models/ModelItem(Clone)" + (index < 0 ? "" : "#" + index);

        private static string colour(int id) => "Canvas/PainterUI/ColorsPanel/Viewport/Content/" + id;

        private static string count(GameSession session, int id) => session.Text(colour(id) + "/Number/Count");

        // Server up: loads, then closes the server's startup ad with its X as soon as the X shows.
        private static GameSession bootOnline()
        {
            GameSession session = GameSession.Boot(withServer: true);
            session.CloseStartupAd();
            return session;
        }

        // Opens the tile in the painter and closes the first-visit tutorial.
        private static VoxelModel openTile(GameSession session, string tilePath)
        {
            session.OpenCatalogue();
            session.Run("click " + tilePath, "wait 1");
            session.CloseTutorial();
            return PainterManager.GetInstance().voxelModel;
        }

        private static float angle(Quaternion a, Quaternion b) => (float)(2 * System.Math.Acos(System.Math.Min(1, System.Math.Abs(Quaternion.Dot(a, b)))) * 180 / System.Math.PI);

        [Fact]
        public void Job01_StartAndLoad()
        {
            using GameSession session = bootOnline();
            Assert.Equal("main", SceneManager.GetActiveScene().name);
            Assert.Contains("downloadModel: Pig", session.Log);
            Assert.False(MainScene.LoadingDialog.gameObject.activeSelf);
            Assert.True(session.Find(Top + "CatalogButton").activeInHierarchy);
            Assert.Equal(2, session.Find(ItemsParent).transform.childCount);
            // the downloaded Pig is the first tile of the New row
            session.OpenCatalogue();
            Assert.Equal(9, session.Find(tile(0, 0)).GetComponent<HomeModelItem>().model.id);
            Assert.True(File.Exists(Path.Combine(session.DataDir, "VoxModels", "Icons", "pig.png")));
        }

        [Fact]
        public void SplashVideoLeftOnItsTimerStopsUnderTheNextImage()
        {
            using GameSession session = GameSession.Bare();
            PlayerRunner runner = new PlayerRunner(session.DataDir, null, false, new StringWriter());
            runner.Start();
            SplashDialog splash = Object.FindObjectOfType<SplashDialog>();
            splash.splashElements = new[]
            {
                new SplashDialog.SplashElement { videoClip = new UnityEngine.Video.VideoClip("Clip", 2), duration = 0.5f },
                new SplashDialog.SplashElement { image = Build.BlankSprite, duration = 3 }
            };
            runner.Wait(1);
            Assert.False(splash.videoPlayer.isPlaying);
            // the clip's end, had it played on, would have cut the image short
            runner.Wait(2);
            Assert.Equal("Splash", SceneManager.GetActiveScene().name);
        }

        // A second copy of a manager or dialog that wakes during a frame, as a scene holding it again would, goes at the frame's end
        // and leaves the first one in place.
        [Fact]
        public void SecondCopyOfAManagerLeavesTheFirstInPlace()
        {
            using GameSession session = GameSession.Boot();
            session.Run("click " + Top + "HomeButton", "wait 0.5", "click Canvas/HomeDialog/Panel/TopPanel/WorldTab", "wait 0.5");
            System.Func<MonoBehaviour>[] instances = { GameManager.GetInstance, FBManager.GetInstance, SoundsManager.GetInstance, TutorialsManager.GetInstance, PainterManager.GetInstance,
                HomeDialog.GetInstance, DevDialog.GetInstance, WorldManager.GetInstance, WorldCategoriesPanel.GetInstance, WorldModelsListPanel.GetInstance, AssetsManager.GetInstance, IAPManager.GetInstance };
            foreach (System.Func<MonoBehaviour> instance in instances)
            {
                MonoBehaviour first = instance();
                GameObject copy = null;
                LeanTween.delayedCall(MainScene.GameManager.gameObject, 0, () => (copy = new GameObject("Copy")).AddComponent(first.GetType()));
                session.Frames(0.1f);
                Assert.Same(first, instance());
                Assert.True(!ReferenceEquals(copy, null) && copy == null, first.GetType().Name + " kept its copy");
            }
            Assert.DoesNotContain("Exception", session.Log);
        }

        // In real time, a server that answers the catalogue after the loading screen's one-second watchdog, with the
        // screen still up: the screen closes once, so the daily gift pops once.
        [Fact]
        public void CatalogueAfterTheWatchdogClosesTheLoadingScreenOnce()
        {
            using GameSession session = GameSession.Bare();
            string host = "http://127.0.0.1:" + GameSession.freePort() + "/";
            string catalogue = File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "Data", "ModelsV2.xml")).Replace("{base}", host + "VoxelBlast");
            using HttpListener slowServer = new HttpListener();
            slowServer.Prefixes.Add(host);
            slowServer.Start();
            new Thread(() =>
            {
                HttpListenerContext context;
                while ((context = nextRequest(slowServer)) != null)
                {
                    bool isCatalogue = context.Request.Url.AbsolutePath.EndsWith("/ModelsV2.xml");
                    Thread.Sleep(isCatalogue ? 1500 : 0);
                    context.Response.StatusCode = isCatalogue ? 200 : 404;
                    byte[] body = System.Text.Encoding.UTF8.GetBytes(isCatalogue ? catalogue : "Not found");
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
            StringWriter log = new StringWriter();
            PlayerRunner runner = new PlayerRunner(session.DataDir, new Dictionary<string, string> { { "ServerId", "0" }, { "DevServerDomain", host + "VoxelBlast" } }, true, log);
            runner.Start();
            runner.Wait(8);
            Assert.False(MainScene.LoadingDialog.gameObject.activeSelf);
            Assert.Single(Regex.Matches(log.ToString(), "PlayOneShot: PopupOpen"));
        }

        // The listener's next request, or null once it is closed.
        private static HttpListenerContext nextRequest(HttpListener listener)
        {
            try
            {
                return listener.GetContext();
            }
            catch (HttpListenerException)
            {
                return null;
            }
        }

        [Fact]
        public void Job02_BrowseTheCatalogue()
        {
            using GameSession session = GameSession.Boot();
            session.OpenCatalogue();
            // 3D holds the 7 voxel models but its row shows 6; "see all" lists all 7
            Assert.Equal("3D", session.Text(Rows + "3/MainPanel/NameBg/Name"));
            Assert.Equal(6, session.Find(Rows + "3/MainPanel/Models").transform.childCount);
            // a tile that loads late (last row) shows its icon; badges follow the model type
            Image icon = session.Find(tile(7, 0) + "/MainPanel/Model").GetComponent<Image>();
            Assert.True(icon.sprite != null && icon.sprite.texture.width == 8);
            Assert.True(session.Find(tile(1) + "/MainPanel/PremiumIcon").activeSelf);
            Assert.True(session.Find(tile(2) + "/MainPanel/FreeAdIcon").activeSelf);
            // a press dragged 80 px is a scroll: nothing opens
            session.Run("down 540 820 " + tile(7, 0), "move 540 900", "up", "wait 0.2");
            Assert.False(PainterUI.GetInstance().gameObject.activeSelf);
            session.Run("click " + Rows + "3/MainPanel/SeeAllButton", "wait 0.2");
            Assert.Equal(7, session.Find(Catalogue + "ModelsListPanel/ModelsPanel/Viewport/Content").transform.childCount);
            session.Run("click " + Catalogue + "ModelsListPanel/TopBar/CloseButton", "click " + Catalogue + "TopBar/UserModelsTab", "wait 0.2");
            Assert.Equal("MY CATALOG", session.Text(Catalogue + "ModelsListPanel/TopBar/NameBg/Name"));
            Assert.Equal(2, session.Find(Catalogue + "ModelsListPanel/UserModelsPanel/Viewport/Content").transform.childCount);
            // rebuilt (dev reload) while the 3D list holding the painted House and Tree is built: My Catalog still lists both
            session.Run("click " + Catalogue + "TopBar/CloseButton", "wait 1.5", "click " + Top + "DevButton", "click Canvas/DevDialog/ReloadModelsButton", "wait 6");
            session.OpenCatalogue();
            session.Run("click " + Catalogue + "TopBar/UserModelsTab", "wait 0.2");
            Assert.Equal(2, session.Find(Catalogue + "ModelsListPanel/UserModelsPanel/Viewport/Content").transform.childCount);

            // the claimed daily model, left unpainted, comes back first in the 3D row with its stock icon hue-shifted
            session.Run("click " + Catalogue + "TopBar/CloseButton", "wait 1.5", "click WorldUI/MainPanel/GiftAnchor/DailyGiftPanel/DailyGiftButton");
            Assert.True(session.Wait(() => PainterManager.GetInstance().GetModel() != null));
            ModelsManager.Model daily = PainterManager.GetInstance().GetModel();
            Assert.True(daily.hueModifier >= 0);
            session.Restart();
            session.OpenCatalogue();
            HomeModelItem item = session.Find(tile(3, 0)).GetComponent<HomeModelItem>();
            Assert.Equal(daily.id, item.model.id);
            Assert.True(session.Wait(() => item.modelImage.sprite != null));
            Texture2D stock = new Texture2D(2, 2);
            stock.LoadImage(File.ReadAllBytes(daily.GetIconFileName()));
            Color32[] expected = System.Array.ConvertAll(stock.GetPixels(), pixel => (Color32)UtilsUnity.ShiftHue(pixel, daily.hueModifier));
            Assert.Equal(expected, System.Array.ConvertAll(item.modelImage.sprite.texture.GetPixels(), pixel => (Color32)pixel));
        }

        [Fact]
        public void Job03_OpenAModel()
        {
            using GameSession session = GameSession.Boot();
            session.OpenCatalogue();
            // premium Balloon (Sky row): the purchase dialog
            session.Run("click " + tile(1), "wait 0.5");
            Assert.NotNull(PurchaseDialog.GetInstance());
            session.Run("click PurchaseDialog(Clone)/CloseButton", "wait 0.5");
            // video-ad Duck (Water row): the popup's preview turns; X opens nothing
            session.Run("click " + tile(2), "wait 0.5");
            Transform preview = Object.FindObjectOfType<VoxelModelUI>().picaVoxelInstance.transform;
            Quaternion before = preview.rotation;
            session.Run("wait 1");
            Assert.InRange(angle(before, preview.rotation), 15f, 25f);
            session.Run("click AdModelPopupDialog(Clone)/PanelImage/CloseButton", "wait 0.5");
            Assert.False(PainterUI.GetInstance().gameObject.activeSelf);
            // WATCH: the rewarded video plays, then the Duck opens in the painter
            session.Run("click " + tile(2), "wait 0.5", "click AdModelPopupDialog(Clone)/PanelImage/ActionPanel/AdButton");
            Assert.True(session.Wait(() => PainterUI.GetInstance().gameObject.activeSelf));
            Assert.Equal(3, PainterManager.GetInstance().GetModel().id);
            // free Rock (Nature row) opens at once
            session.Run("click " + Painter + "CloseButton", "wait 1.5");
            session.OpenCatalogue();
            session.Run("click " + tile(7, 1), "wait 0.5");
            Assert.Equal(5, PainterManager.GetInstance().GetModel().id);
        }

        [Fact]
        public void Job04_Paint()
        {
            using GameSession session = GameSession.Boot();
            VoxelModel heart = openTile(session, tile(4));
            Assert.Equal(("20", "26"), (count(session, 1), count(session, 2)));
            foreach (int id in new[] { 1, 2 })
            {
                // hold on the first voxel of the colour, then slide over the others
                session.Run("click " + colour(id));
                Volume volume = heart.GetVolume();
                bool first = true;
                for (int x = 0; x < volume.XSize; x++)
                {
                    for (int y = 0; y < volume.YSize; y++)
                    {
                        Voxel voxel = volume.Frames[0].Voxels[x + volume.XSize * y];
                        if (voxel.Active && voxel.Value == id)
                        {
                            session.Run(first ? "down " + TestModels.ScreenPoint(heart, x, y, 0) + TouchPanel : "move " + TestModels.ScreenPoint(heart, x, y, 0));
                            session.Run(first ? "wait 0.4" : "");
                            first = false;
                        }
                    }
                }
                session.Run("up");
                Assert.True(session.Find(colour(id) + "/CheckMark").activeSelf);
                Assert.False(session.Find(colour(id) + "/Number").activeSelf);
            }
            // finished: the model turns, then sharing opens
            Quaternion before = heart.transform.rotation;
            session.Run("wait 1");
            Assert.True(angle(before, heart.transform.rotation) > 10);
            Assert.True(session.Wait(() => Object.FindObjectOfType<ShareDialog>() != null));
            Assert.True(File.Exists(Path.Combine(session.DataDir, "UserModels", "heart.png")));
        }

        [Fact]
        public void Job05_BreakAndRebuild()
        {
            using GameSession session = GameSession.Boot();
            VoxelModel heart = openTile(session, tile(4));
            session.Run("click " + colour(2), "down " + TestModels.ScreenPoint(heart, 4, 4, 0) + TouchPanel, "up");
            session.Run("click " + Tools + "HammerButton", "down " + TestModels.ScreenPoint(heart, 4, 3, 0) + TouchPanel, "up");
            session.Run("click " + Painter + "CloseButton", "wait 1.5");
            heart = openTile(session, tile(4));
            Assert.Equal(VoxelState.Hidden, TestModels.At(heart, 4, 3, 0).State);
            Assert.Equal("24", count(session, 2));
            // long-press undo asks, YES rebuilds the model
            session.Run("hold " + Tools + "UndoButton 0.7", "click " + Message + "YesButton", "wait 3");
            Assert.Equal(VoxelState.Active, TestModels.At(heart, 4, 3, 0).State);
            Assert.Equal("25", count(session, 2));
            // long-press erase asks, YES resets it: the saved file goes and the model opens unpainted
            session.Run("hold " + Tools + "EraseButton 0.7", "click " + Message + "YesButton", "wait 1.5");
            Assert.False(PainterUI.GetInstance().gameObject.activeSelf);
            Assert.False(File.Exists(Path.Combine(session.DataDir, "UserModels", "heart.png")));
            openTile(session, tile(4));
            Assert.Equal("26", count(session, 2));
        }

        [Fact]
        public void Job06_Cubify()
        {
            using GameSession session = GameSession.Boot();
            VoxelModel rock = openTile(session, tile(7, 1));
            Assert.False(session.Find("Canvas/PainterUI/ColorsPanel").activeSelf);
            // five shells of the front layer: the cubify button unlocks and slides in
            for (int x = 0; x < 5; x++)
            {
                TestModels.Tap(session, rock, x, 0, 0);
            }
            // saved on pause with its shells, it opens after a restart as it was left: colours still hidden
            session.Run("pause");
            session.Restart();
            rock = openTile(session, tile(7, 1));
            Assert.False(session.Find("Canvas/PainterUI/ColorsPanel").activeSelf);
            Button cubify = session.Find("Canvas/PainterUI/Right/CubifyPanel/CubifyButton").GetComponent<Button>();
            session.Run("wait 1");
            Assert.True(cubify.interactable);
            Assert.Equal(-195, ((RectTransform)cubify.transform.parent).anchoredPosition.x, 1);
            session.Run("click Canvas/PainterUI/Right/CubifyPanel/CubifyButton", "wait 1");
            Volume volume = rock.GetVolume();
            Assert.DoesNotContain(volume.Frames[0].Voxels, voxel => voxel.Active && voxel.Value == 255);
            Assert.True(session.Find("Canvas/PainterUI/ColorsPanel").activeSelf);
            Assert.Equal("46", count(session, 1));
        }

        [Fact]
        public void Job07_ColourBooster()
        {
            using GameSession session = GameSession.Boot();
            VoxelModel heart = openTile(session, tile(4));
            // no charge: the offer; WATCH plays the video and gives 5
            session.Run("click " + Tools + "ColorBoosterButton", "wait 0.2");
            Assert.Equal("Try Premium:", session.Text("AdsOrPurchaseDialog(Clone)/Panel/TitleText"));
            session.Run("click AdsOrPurchaseDialog(Clone)/Panel/AdButton", "wait 1");
            Text charges = session.Find(Tools + "ColorBoosterButton/Count").GetComponent<Text>();
            Assert.Equal("5", charges.text);
            // booster on a 2: all 26 are painted, one charge used
            session.Run("click " + Tools + "ColorBoosterButton", "down " + TestModels.ScreenPoint(heart, 4, 4, 0) + TouchPanel, "up", "wait 0.5");
            Assert.True(session.Find(colour(2) + "/CheckMark").activeSelf);
            Assert.Equal("4", charges.text);
            Assert.DoesNotContain(heart.GetVolume().Frames[0].Voxels, voxel => voxel.Active && voxel.Value == 2 && voxel.Color.a < 255);
        }

        [Fact]
        public void Job08_Hint()
        {
            using GameSession session = bootOnline();
            VoxelModel pig = openTile(session, tile(0, 0));
            Assert.Equal("2", count(session, 3));
            // 60 left of colour 2: no hint
            session.Run("click " + colour(2));
            Assert.False(session.Find(Tools + "HintButton").GetComponent<Button>().interactable);
            // 2 left of colour 3: the camera turns and zooms to one of them, which then sits under the screen centre
            session.Run("click " + colour(3), "click " + Tools + "HintButton", "wait 2");
            Assert.Equal(16, Camera.main.fieldOfView, 1);
            Assert.True(session.Find("Painter/VoxelModel(Clone)/HintEffect").activeSelf);
            session.Run("down 540 960" + TouchPanel, "up");
            Assert.Equal("1", count(session, 3));
            // a long break while the hint shows reloads to the island: the hint effect is kept, not destroyed with the model
            session.Run("click " + Tools + "HintButton", "wait 1", "pause");
            typeof(GameManager).GetField("lastPauseTime", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(GameManager.GetInstance(), System.DateTime.Now.AddMinutes(-5.5));
            session.Run("resume");
            Assert.True(session.Wait(() => PainterManager.GetInstance().voxelModel == null && !MainScene.LoadingDialog.mainPanel.activeInHierarchy));
            Assert.True(PainterManager.GetInstance().hintEffect != null);
        }
    }
}
