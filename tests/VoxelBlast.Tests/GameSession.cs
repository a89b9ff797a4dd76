// Test helper: boots the game through the Player (optionally against an in-process GameServer) in a fresh data dir.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using UnityEngine;
using VoxelPlayer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VoxelBlast.Tests
{
    public sealed class GameSession : IDisposable
    {
        private readonly StringWriter log = new StringWriter();

        // The game's data dir (Application.persistentDataPath).
        public string DataDir { get; }
        // The server stand-in, or null when the session runs with the server down.
        public GameServer.Server Server { get; private set; }
        // The server's data dir (a copy of the stand-in's Data folder), or null.
        public string ServerDataDir { get; private set; }
        // The Player running the game, or null for a bare session.
        public PlayerRunner Runner { get; private set; }
        // Everything the game logged so far.
        public string Log => log.ToString();

        private GameSession()
        {
            DataDir = Path.Combine(Path.GetTempPath(), "VoxelBlastTest-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataDir);
        }

        // Engine reset with a fresh data dir and no scene, for the game's plain classes.
        public static GameSession Bare()
        {
            GameSession session = new GameSession();
            resetStatics();
            EngineHost.PersistentDataPath = session.DataDir;
            EngineHost.Reset();
            EngineHost.Log = line => session.log.WriteLine(line);
            return session;
        }

        // Starts the game (server up if withServer, its Data copy edited first by editServerData; the data dir filled first by prepareDataDir) and waits for the island.
        public static GameSession Boot(bool withServer = false, Action<string> editServerData = null, Action<string> prepareDataDir = null)
        {
            GameSession session = new GameSession();
            prepareDataDir?.Invoke(session.DataDir);
            string domain = "http://127.0.0.1:" + freePort() + "/VoxelBlast";
            if (withServer)
            {
                session.ServerDataDir = session.DataDir + "-server";
                copyDirectory(Path.Combine(AppContext.BaseDirectory, "Data"), session.ServerDataDir);
                editServerData?.Invoke(session.ServerDataDir);
                session.Server = GameServer.Server.Start(freePort(), session.ServerDataDir, Path.Combine(session.ServerDataDir, "uploads"));
                domain = session.Server.BaseUrl;
            }
            session.start(domain);
            return session;
        }

        // Quits the game and starts it again on the same data dir and server, as a new process would.
        public void Restart()
        {
            EngineHost.Reset();
            start(Server != null ? Server.BaseUrl : "http://127.0.0.1:" + freePort() + "/VoxelBlast");
        }

        private void start(string domain)
        {
            resetStatics();
            Dictionary<string, string> prefs = new Dictionary<string, string> { { "ServerId", "0" }, { "DevServerDomain", domain } };
            Runner = new PlayerRunner(DataDir, prefs, false, log);
            Runner.Start();
            Assert.True(Wait(() => MainScene.LoadingDialog != null && MainScene.GameManager != null && GameManager.GetInstance() != null
                && !MainScene.LoadingDialog.mainPanel.activeInHierarchy && !MainScene.WorldUI.loadingPanel.activeInHierarchy, 30), "game did not reach the island:\n" + tail());
            // The catalogue peeks in for 1.25 s after loading; tests start once it has slid away.
            Frames(1.5f);
        }

        // Runs Player command lines.
        public void Run(params string[] commands)
        {
            foreach (string command in commands)
            {
                Runner.Execute(command);
            }
        }

        // Runs frames (with short real pauses for network replies) until condition holds or timeout real seconds pass; returns the condition.
        public bool Wait(Func<bool> condition, float timeout = 10)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!condition())
            {
                if (clock.Elapsed.TotalSeconds > timeout)
                {
                    return false;
                }
                step(0.1f);
                Thread.Sleep(2);
            }
            return true;
        }

        // Runs frames for the given game seconds.
        public void Frames(float seconds)
        {
            step(seconds);
        }

        // The path the Player's Find takes to this object ("Name#i" where siblings share the name).
        public static string PathOf(Transform transform)
        {
            if (transform.parent == null)
            {
                return transform.name;
            }
            int index = 0, shared = 0;
            foreach (Transform sibling in transform.parent)
            {
                if (sibling.name == transform.name)
                {
                    index = sibling == transform ? shared : index;
                    shared++;
                }
            }
            return PathOf(transform.parent) + "/" + transform.name + (shared > 1 ? "#" + index : "");
        }

        // A screen point as the Player's commands take it ("x y").
        public static string PointText(Vector3 point) => string.Format(CultureInfo.InvariantCulture, "{0} {1}", point.x, point.y);

        // Waits for the server's startup ad and closes it with its X as soon as the X shows.
        public void CloseStartupAd()
        {
            AdDialog popup = null;
            Assert.True(Wait(() => (popup = Array.Find(UnityEngine.Object.FindObjectsOfType<AdDialog>(), ad => ad.closeButton.gameObject.activeInHierarchy)) != null));
            Run("click " + PathOf(popup.closeButton.transform));
        }

        // Opens the island's catalogue and lets it slide in.
        public void OpenCatalogue()
        {
            Run("click " + ScenePaths.Top + "CatalogButton", "wait 1.5");
        }

        // The first tile of this model in the catalogue (or in the home dialog when home is set).
        public static string Tile(int modelId, bool home = false)
        {
            Transform parent = home ? HomeDialog.GetInstance().modelsItemsParent : WorldCategoriesPanel.GetInstance().transform;
            HomeModelItem item = Array.Find(parent.GetComponentsInChildren<HomeModelItem>(), tileItem => tileItem.model.id == modelId);
            return PathOf(item.transform);
        }

        // Closes the first-visit tutorial if one is open.
        public void CloseTutorial()
        {
            TutorialDialog tutorial = UnityEngine.Object.FindObjectOfType<TutorialDialog>();
            if (tutorial != null)
            {
                Run("click " + PathOf(tutorial.transform) + "/MainPanel/CloseButton", "wait 0.5");
            }
        }

        // The text of the Text component at a path.
        public string Text(string path) => Find(path).GetComponent<UnityEngine.UI.Text>().text;

        // The object at a path of names from a scene root.
        public GameObject Find(string path)
        {
            return Runner.Find(path);
        }

        public void Dispose()
        {
            EngineHost.Reset();
            EngineHost.Log = Console.WriteLine;
            Server?.Dispose();
            deleteDirectory(ServerDataDir);
            deleteDirectory(DataDir);
        }

        private void step(float seconds)
        {
            if (Runner != null)
            {
                Runner.Wait(seconds);
                return;
            }
            for (float time = 0; time < seconds; time += PlayerRunner.FrameTime)
            {
                EngineHost.Step(PlayerRunner.FrameTime);
            }
        }

        private string tail()
        {
            string text = Log;
            return text.Length > 3000 ? text.Substring(text.Length - 3000) : text;
        }

        // A new process starts with no singletons: clear every static "instance" field of the game's classes.
        private static void resetStatics()
        {
            foreach (Type type in typeof(GameManager).Assembly.GetTypes())
            {
                FieldInfo field = type.GetField("instance", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null && !field.IsInitOnly && !type.ContainsGenericParameters)
                {
                    field.SetValue(null, null);
                }
            }
        }

        internal static int freePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static void copyDirectory(string source, string target)
        {
            Directory.CreateDirectory(target);
            foreach (string file in Directory.GetFiles(source))
            {
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)));
            }
            foreach (string directory in Directory.GetDirectories(source))
            {
                copyDirectory(directory, Path.Combine(target, Path.GetFileName(directory)));
            }
        }

        private static void deleteDirectory(string path)
        {
            try
            {
                if (path != null && Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }
            }
            catch (IOException)
            {
            }
        }
    }
}
