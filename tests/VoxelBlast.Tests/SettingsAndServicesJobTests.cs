// Job tests 17-23 (JOBS.md): each drives the game through the Player's commands the way a user would.
using System;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using Area730.Notifications;
using UnityEngine;
using UnityEngine.UI;
using VoxelPlayer;
using Xunit;
using static VoxelBlast.Tests.ScenePaths;

namespace VoxelBlast.Tests
{
    public class SettingsAndServicesJobTests
    {
        private const string Dev = "Canvas/DevDialog/";
        private const string Tutorial = "TutorialDialog(Clone)/MainPanel/";

        private static int count(string log, string line) => Regex.Matches(log, Regex.Escape(line)).Count;

        // Opens the catalogue and taps the model's first tile.
        private static void openModel(GameSession session, int modelId)
        {
            session.OpenCatalogue();
            session.Run("click " + GameSession.Tile(modelId), "wait 1");
        }

        [Fact]
        public void Job17_DevDialog()
        {
            using GameSession session = GameSession.Boot();
            session.Run("click " + Top + "DevButton");
            Assert.Equal("Dev Server", session.Text(Dev + "ServerName"));
            // subscription on and off again
            session.Run("click " + Dev + "SubButton");
            Assert.Equal("Subscription On", session.Text(Dev + "SubButton/Label"));
            session.Run("click " + Dev + "SubButton");
            Assert.Equal("Subscription Off", session.Text(Dev + "SubButton/Label"));
            Assert.False(UserData.GetInstance().IsSubscribed());
            // +10 boosters, twice
            session.Run("click " + Dev + "ColorBoosterButton", "click " + Message + "YesButton", "click " + Dev + "ColorBoosterButton");
            Assert.Equal("ColorBoosterCount = 20", session.Text(Message + "TitleText"));
            session.Run("click " + Message + "YesButton");
            // picking the server already in use changes nothing: no reload
            session.Run("click " + Dev + "ServerDropdown", "select " + Dev + "ServerDropdown 0");
            Assert.False(MainScene.LoadingDialog.mainPanel.activeInHierarchy);
            Assert.True(session.Find(Dev + "ServerName").activeInHierarchy);
            // the FPS counter goes off
            session.Run("wait 0.1");
            Assert.Contains("fps)", string.Join("|", GUI.Labels));
            session.Run("click " + Dev + "ToggleFPSButton", "wait 0.1");
            Assert.Empty(GUI.Labels);
            // stress test: 50 clones of the island's models fill the grid
            session.Run("click " + Top + "DevButton", "click " + Dev + "StressTest50Button", "wait 2");
            Assert.Equal(50, session.Find(ItemsParent).transform.childCount);
            Assert.False(MainScene.WorldUI.loadingPanel.activeInHierarchy);
        }

        [Fact]
        public void Job18_Tutorials()
        {
            using GameSession session = GameSession.Boot();
            // the island's own tutorial plays when the island first shows
            Assert.Equal("Place your models on the island", session.Text(Tutorial + "TitleText"));
            session.CloseTutorial();
            // the first painter visit plays PaintScreen1's two clips
            openModel(session, 6);
            Assert.Equal("Pick a colour, then tap its numbers", session.Text(Tutorial + "TitleText"));
            Assert.Equal("BulletActive", session.Find(Tutorial + "BulletsPanel/Bullet(Clone)#0").GetComponent<Image>().sprite.name);
            session.Run("wait 2.2");
            Assert.True(session.Find(Tutorial + "ReplayButton").activeInHierarchy);
            // a 50 px drag is no swipe; a swipe left shows clip 2, a swipe right clip 1 again
            session.Run("down 600 900 TutorialDialog(Clone)/SwipePanel", "move 550 900", "up");
            Assert.Equal("Pick a colour, then tap its numbers", session.Text(Tutorial + "TitleText"));
            session.Run("down 800 900 TutorialDialog(Clone)/SwipePanel", "move 400 900", "up", "wait 0.2");
            Assert.Equal("Hold and slide to paint on", session.Text(Tutorial + "TitleText"));
            session.Run("down 300 900 TutorialDialog(Clone)/SwipePanel", "move 800 900", "up", "wait 0.2");
            Assert.Equal("Pick a colour, then tap its numbers", session.Text(Tutorial + "TitleText"));
            // the clip swiped away from stops under it
            Assert.False(Array.Find(UnityEngine.Object.FindObjectsOfType<TutorialVideoPlayer>(), player => player.id == 1).GetComponent<UnityEngine.Video.VideoPlayer>().isPlaying);
            // close steps to the last clip, then ends the tutorial
            session.Run("click " + Tutorial + "CloseButton", "click " + Tutorial + "CloseButton", "wait 0.2");
            Assert.Null(session.Find("TutorialDialog(Clone)"));
            // the second visit plays PaintScreen2; after a restart no tutorial comes back
            session.Run("click " + Painter + "CloseButton", "wait 2");
            openModel(session, 5);
            Assert.Equal("Drag to turn, pinch to zoom", session.Text(Tutorial + "TitleText"));
            session.Restart();
            openModel(session, 6);
            Assert.Null(session.Find("TutorialDialog(Clone)"));
        }

        [Fact]
        public void Job19_Sound()
        {
            using GameSession session = GameSession.Boot();
            Assert.Contains("AudioSource.Play: MusicWorld", session.Log);
            // home's music on the way back to home; the island's buttons click
            session.Run("click " + Top + "HomeButton", "wait 0.5", "click Canvas/HomeDialog/Panel/TopPanel/WorldTab", "wait 0.5", "click " + Top + "HomeButton", "wait 0.5");
            Assert.Contains("AudioSource.Stop: MusicWorld", session.Log);
            Assert.Contains("AudioSource.Play: MusicHomeDialog", session.Log);
            session.Run("click Canvas/HomeDialog/Panel/TopPanel/WorldTab", "wait 0.5");
            int clicks = count(session.Log, "PlayOneShot: ButtonClick");
            // sound off: the same click is silent; music off: the track pauses
            session.Run("click " + Top + "SoundButton", "click " + Top + "MusicButton", "click " + Top + "HomeButton", "wait 0.5");
            Assert.Equal(clicks, count(session.Log, "PlayOneShot: ButtonClick"));
            Assert.Contains("AudioSource.Pause: MusicWorld", session.Log);
            Assert.DoesNotContain("Play: MusicHomeDialog", session.Log.Substring(session.Log.LastIndexOf("MusicButton")));
            // both stay off after a restart
            int worldMusic = count(session.Log, "AudioSource.Play: MusicWorld");
            session.Restart();
            Assert.Equal(worldMusic, count(session.Log, "AudioSource.Play: MusicWorld"));
            Assert.True(SoundsManager.GetInstance().IsSoundMuted() && SoundsManager.GetInstance().IsMusicMuted());
        }

        [Fact]
        public void Job20_Localization()
        {
            CultureInfo device = CultureInfo.CurrentUICulture;
            CultureInfo.CurrentUICulture = new CultureInfo("fr-FR");
            try
            {
                // a French device: loading text, catalogue names, tab and messages in French
                using GameSession session = GameSession.Boot();
                Assert.Equal("Chargement...", MainScene.LoadingDialog.loadingText.text);
                session.OpenCatalogue();
                Assert.Equal("Nouveau", session.Text(Rows + "0/MainPanel/NameBg/Name"));
                Assert.Equal("MON CATALOGUE", session.Text(Catalogue + "TopBar/UserModelsTab/Label"));
                // the dev override to German, which has no table: after a restart the keys show as they are
                session.Run("click " + Catalogue + "TopBar/CloseButton", "wait 0.5", "click " + Top + "DevButton",
                    "click " + Dev + "LanguageDropdown", "select " + Dev + "LanguageDropdown 4");
                Assert.Equal("Quitte, ferme et relance le jeu.", session.Text(Message + "TitleText"));
                session.Restart();
                Assert.Contains("Failed to load Localization/German file", session.Log);
                Assert.Equal("MY CATALOG", session.Text(Catalogue + "TopBar/UserModelsTab/Label"));
            }
            finally
            {
                CultureInfo.CurrentUICulture = device;
            }
        }

        [Fact]
        public void Job21_NotificationsAndEvents()
        {
            using GameSession session = GameSession.Boot();
            Assert.Equal(3, AndroidNotifications.Scheduled.Count);
            Assert.Contains(AndroidNotifications.Scheduled, note => note.Body.StartsWith("What a a blast! your daily gift is here") && note.Delay.TotalHours > 12 && note.Delay.TotalHours <= 36);
            Assert.Contains(AndroidNotifications.Scheduled, note => note.Body.StartsWith("OMG, there you are!") && note.Delay.Days >= 29);
            // choosing a model reaches AppsFlyer, Facebook and DevToDev
            openModel(session, 6);
            Assert.Contains("AppsFlyer: trackRichEvent ge_choose_model {ge_choose_model=6}", session.Log);
            Assert.Contains("FB: LogAppEvent ge_choose_model  {value=6}", session.Log);
            Assert.Contains("DevToDev: CustomEvent ge_choose_model {value=6}", session.Log);
            Assert.Contains("DevToDev: CustomEvent TutorialOpened {type=PaintScreen1}", session.Log);
            // leaving it unfinished adds one reminder; a second unfinished model in the same run adds none
            session.Run("click " + Tutorial + "CloseButton", "click " + Tutorial + "CloseButton", "click " + Painter + "CloseButton", "wait 2");
            Assert.Equal(4, AndroidNotifications.Scheduled.Count);
            Assert.StartsWith("Oops, looks like you forgot to finish a model.", AndroidNotifications.Scheduled[3].Body);
            openModel(session, 5);
            session.Run("click " + Tutorial + "CloseButton", "click " + Painter + "CloseButton", "wait 2");
            Assert.Equal(4, AndroidNotifications.Scheduled.Count);
            // a second start the same day: the milestone event, reminders scheduled anew
            session.Restart();
            Assert.Contains("AppsFlyer: trackRichEvent 2_sessions_on_install_day {2_sessions_on_install_day=true}", session.Log);
            Assert.Contains("FB: LogAppEvent 2_sessions_on_install_day", session.Log);
            Assert.Equal(3, AndroidNotifications.Scheduled.Count);
        }

        [Fact]
        public void Job22_LongBreakAndQuit()
        {
            using GameSession session = GameSession.Boot();
            // Escape on the island asks to quit; NO keeps playing, YES sends the app to the background
            session.Run("key Escape");
            Assert.Equal("Are you sure you want to stop coloring?", session.Text(Message + "TitleText"));
            session.Run("click " + Message + "NoButton");
            Assert.Null(session.Find("MessageDialog(Clone)"));
            session.Run("key Escape", "click " + Message + "YesButton");
            Assert.Contains("currentActivity.moveTaskToBack(True)", session.Log);
            // a short break resumes in place
            session.Run("pause", "wait 0.5", "resume", "wait 0.5");
            Assert.False(MainScene.LoadingDialog.mainPanel.activeInHierarchy);
            // a break of 5.5 minutes (wall clock: the pause time is moved back) reloads from the loading screen
            session.Run("pause");
            FieldInfo pauseTime = typeof(GameManager).GetField("lastPauseTime", BindingFlags.NonPublic | BindingFlags.Instance);
            pauseTime.SetValue(GameManager.GetInstance(), DateTime.Now.AddMinutes(-5.5));
            session.Run("resume", "wait 0.1");
            Assert.True(MainScene.LoadingDialog.mainPanel.activeInHierarchy);
            Assert.True(session.Wait(() => !MainScene.LoadingDialog.mainPanel.activeInHierarchy));
            Assert.True(session.Find(Top + "HomeButton").activeInHierarchy);
        }

        [Fact]
        public void Job23_OtherParts()
        {
            using GameSession session = GameSession.Boot();
            // the windmill turns
            Transform windmill = session.Find("WorldManager/World/Windmill").transform;
            float angle = windmill.localEulerAngles.z;
            session.Run("wait 0.1");
            Assert.NotEqual(angle, windmill.localEulerAngles.z);
            // a tap explodes the rock; one voxel a second comes back
            PicaVoxel.Volume rock = session.Find("WorldManager/World/Destructable").GetComponent<PicaVoxel.Volume>();
            session.Run("down " + GameSession.PointText(MainScene.WorldCamera.WorldToScreenPoint(rock.transform.position)), "up", "wait 0.1");
            Assert.Equal(64, PicaVoxel.VoxelParticleSystem.Instance.SpawnedCount);
            Assert.DoesNotContain(rock.GetCurrentFrame().Voxels, voxel => voxel.Active);
            session.Run("wait 3");
            Assert.Equal(3, Array.FindAll(rock.GetCurrentFrame().Voxels, voxel => voxel.Active).Length);
            // the book (dev dialog) loads a page per catalogue model
            session.Run("click " + Top + "DevButton", "click " + Dev + "BookDialog/LoadButton");
            Assert.Equal(ModelsManager.GetInstance().GetModelsList().Count, session.Find(Dev + "Book").GetComponent<Book>().bookPages.Length);
            session.Run("click " + Dev + "CloseButton");
            // "saved" floats up and goes
            session.Run("click " + Top + "ShareButton", "wait 0.3", "click ShareDialog(Clone)/SaveButton", "wait 0.2");
            Assert.Equal("SAVED SUCCESSFULLY", session.Text("PopupText(Clone)/Panel/Text"));
            session.Run("wait 1.5");
            Assert.Null(session.Find("PopupText(Clone)"));
            // tool toggle buttons: a press dragged 40 px away selects nothing, a tap selects the hammer
            openModel(session, 6);
            session.Run("click " + Tutorial + "CloseButton", "click " + Tutorial + "CloseButton");
            session.Run("press " + Tools + "HammerButton", "move 200 100", "release");
            Assert.Equal("Hammer", session.Find(Tools + "HammerButton").GetComponent<Image>().sprite.name);
            session.Run("click " + Tools + "HammerButton");
            Assert.Equal("HammerSelected", session.Find(Tools + "HammerButton").GetComponent<Image>().sprite.name);
        }
    }
}
