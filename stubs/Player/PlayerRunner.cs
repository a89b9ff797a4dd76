// Does the Unity host's part: sets up the engine stand-in, loads the scenes built in code, runs frames and finds objects.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace VoxelPlayer
{
    public partial class PlayerRunner
    {
        public const float FrameTime = 1f / 60f;

        private readonly string dataDir;
        private readonly IDictionary<string, string> prefs;
        private readonly bool paced;
        private readonly TextWriter output;

        public PlayerRunner(string dataDir, IDictionary<string, string> prefs, bool paced, TextWriter output)
        {
            this.dataDir = Path.GetFullPath(dataDir);
            this.prefs = prefs ?? new Dictionary<string, string>();
            this.paced = paced;
            this.output = output ?? Console.Out;
        }

        public void Start()
        {
            // The device's language reaches the game through CurrentUICulture only; numbers are read as the engine reads them (invariant).
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            Directory.CreateDirectory(dataDir);
            EngineHost.PersistentDataPath = dataDir;
            EngineHost.Reset();
            EngineHost.Log = line => output.WriteLine(line);
            EngineHost.ResourcesFolder = Path.Combine(AppContext.BaseDirectory, "Resources");
            foreach (KeyValuePair<string, string> pref in prefs)
            {
                setPref(pref.Key, pref.Value);
            }
            PlayerPrefs.Save();
            DialogPrefabs.Register();
            EngineHost.SceneBuilder = buildScene;
            EngineHost.LoadScene("Splash");
        }

        private static void setPref(string key, string value)
        {
            if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int number))
            {
                PlayerPrefs.SetInt(key, number);
            }
            else if (value.Contains('.') && float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float real))
            {
                PlayerPrefs.SetFloat(key, real);
            }
            else
            {
                PlayerPrefs.SetString(key, value);
            }
        }

        private static void buildScene(string sceneName)
        {
            if (sceneName == "Splash")
            {
                SplashScene.Build();
            }
            else if (sceneName == "main")
            {
                MainScene.Build();
            }
            else
            {
                UnityEngine.Debug.LogError("Player: no scene named " + sceneName);
            }
        }

        // Runs frames of 1/60 s until the given game time has passed; paced runs keep them in step with real time, unpaced
        // runs let each frame's web and file replies arrive before the next frame.
        public void Wait(float seconds)
        {
            int frames = Math.Max(1, (int)Math.Round(seconds / FrameTime));
            Stopwatch clock = Stopwatch.StartNew();
            for (int frame = 1; frame <= frames; frame++)
            {
                // Each frame advances game time by exactly 1/60 s, unlike a Unity player, where
                // Time.deltaTime follows the measured time between frames; pacing here only sleeps
                // to match real time and never changes the step.
                EngineHost.Step(FrameTime);
                if (paced)
                {
                    int ahead = (int)(frame * FrameTime * 1000 - clock.ElapsedMilliseconds);
                    if (ahead > 0)
                    {
                        Thread.Sleep(ahead);
                    }
                }
                else
                {
                    WWW.WaitForPending(TimeSpan.FromSeconds(10));
                }
            }
        }

        private static List<Transform> roots()
        {
            List<Transform> result = new List<Transform>();
            foreach (Transform transform in UnityEngine.Object.FindObjectsOfType<Transform>())
            {
                if (transform.parent == null)
                {
                    result.Add(transform);
                }
            }
            return result;
        }

        // A path is names from a scene root separated by '/'; "Name#2" picks the third child of that name.
        public GameObject Find(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            string[] names = path.Trim('/').Split('/');
            List<Transform> candidates = roots();
            Transform found = null;
            foreach (string part in names)
            {
                found = pick(candidates, part);
                if (found == null)
                {
                    return null;
                }
                candidates.Clear();
                foreach (Transform child in found)
                {
                    candidates.Add(child);
                }
            }
            return found.gameObject;
        }

        private static Transform pick(List<Transform> candidates, string part)
        {
            string name = part;
            int index = -1;
            int hash = part.LastIndexOf('#');
            if (hash > 0 && int.TryParse(part.Substring(hash + 1), out int parsed))
            {
                name = part.Substring(0, hash);
                index = parsed;
            }
            List<Transform> matches = candidates.FindAll(candidate => candidate.name == name);
            if (index >= 0)
            {
                return index < matches.Count ? matches[index] : null;
            }
            // Unlike Unity's GameObject.Find, which returns only active objects, a step of the
            // path here falls back to the first match of that name when none is active, so a path
            // can end at an inactive object.
            Transform active = matches.FindLast(candidate => candidate.gameObject.activeInHierarchy);
            return active != null ? active : (matches.Count > 0 ? matches[0] : null);
        }

        public string Ls(string path)
        {
            StringBuilder builder = new StringBuilder();
            if (string.IsNullOrEmpty(path))
            {
                describeAll(roots(), 0, builder);
                foreach (string label in GUI.Labels)
                {
                    builder.Append("GUI label \"").Append(escape(label)).AppendLine("\"");
                }
                return builder.ToString();
            }
            GameObject gameObject = Find(path);
            if (gameObject == null)
            {
                return "error: no object at " + path + Environment.NewLine;
            }
            if (!gameObject.activeInHierarchy)
            {
                builder.Append("(inactive) ");
            }
            Vector3 position = gameObject.transform.position;
            describe(gameObject.transform, 0, string.Format(CultureInfo.InvariantCulture, " @{0:0},{1:0}", position.x, position.y), builder, true);
            return builder.ToString();
        }

        private static void describe(Transform transform, int depth, string suffix, StringBuilder builder, bool force = false)
        {
            if (!force && !transform.gameObject.activeInHierarchy)
            {
                return;
            }
            builder.Append(' ', depth * 2).Append(transform.name).Append(suffix);
            GameObject gameObject = transform.gameObject;
            Text text = gameObject.GetComponent<Text>();
            if (text != null)
            {
                builder.Append(" \"").Append(escape(text.text)).Append('"');
            }
            TMP_Text textMesh = gameObject.GetComponent<TMP_Text>();
            if (textMesh != null)
            {
                builder.Append(" \"").Append(escape(textMesh.text)).Append('"');
            }
            Image image = gameObject.GetComponent<Image>();
            if (image != null)
            {
                builder.Append(" sprite=").Append(spriteName(image.sprite));
                if (image.fillAmount < 1f)
                {
                    builder.Append(" fill=").Append(image.fillAmount.ToString("0.##", CultureInfo.InvariantCulture));
                }
            }
            Button button = gameObject.GetComponent<Button>();
            if (button != null)
            {
                builder.Append(button.interactable ? " [button]" : " [button, not interactable]");
            }
            Toggle toggle = gameObject.GetComponent<Toggle>();
            if (toggle != null)
            {
                builder.Append(toggle.isOn ? " [toggle on]" : " [toggle off]");
            }
            Slider slider = gameObject.GetComponent<Slider>();
            if (slider != null)
            {
                builder.Append(" [slider ").Append(slider.value.ToString("0.###", CultureInfo.InvariantCulture)).Append(']');
            }
            Dropdown dropdown = gameObject.GetComponent<Dropdown>();
            if (dropdown != null)
            {
                builder.Append(" [dropdown ").Append(dropdown.value).Append(']');
            }
            Camera camera = gameObject.GetComponent<Camera>();
            if (camera != null)
            {
                Vector3 angles = transform.eulerAngles;
                builder.Append(string.Format(CultureInfo.InvariantCulture, " [camera fov={0:0.#} angles={1:0},{2:0},{3:0}]", camera.fieldOfView, angles.x, angles.y, angles.z));
            }
            UnityEngine.Video.VideoPlayer video = gameObject.GetComponent<UnityEngine.Video.VideoPlayer>();
            if (video != null && video.isPlaying)
            {
                builder.Append(" [video playing ").Append(video.clip != null ? video.clip.name : video.url).Append(']');
            }
            RawImage rawImage = gameObject.GetComponent<RawImage>();
            if (rawImage != null && !rawImage.enabled)
            {
                builder.Append(" [hidden]");
            }
            PicaVoxel.Volume volume = gameObject.GetComponent<PicaVoxel.Volume>();
            if (volume != null && volume.Material != null)
            {
                builder.Append(" [tint alpha=").Append(volume.Material.GetColor("_Tint").a.ToString("0.##", CultureInfo.InvariantCulture)).Append(']');
            }
            if (volume != null && volume.GetCurrentFrame() != null)
            {
                builder.Append(" [voxels ").Append(Array.FindAll(volume.GetCurrentFrame().Voxels, voxel => voxel.Active).Length).Append(']');
            }
            if (gameObject.GetComponent<Rotator>() != null)
            {
                Vector3 angles = transform.localEulerAngles;
                builder.Append(string.Format(CultureInfo.InvariantCulture, " [angles={0:0},{1:0},{2:0}]", angles.x, angles.y, angles.z));
            }
            Book book = gameObject.GetComponent<Book>();
            if (book != null)
            {
                builder.Append(" [book ").Append(book.bookPages.Length).Append(" pages: ").Append(string.Join(",", Array.ConvertAll(book.bookPages, spriteName))).Append(']');
            }
            builder.AppendLine();
            List<Transform> children = new List<Transform>();
            foreach (Transform child in transform)
            {
                children.Add(child);
            }
            describeAll(children, depth + 1, builder);
        }

        // Names shared by several siblings get "#index", the form Find accepts.
        private static void describeAll(List<Transform> transforms, int depth, StringBuilder builder)
        {
            Dictionary<string, int> seen = new Dictionary<string, int>();
            foreach (Transform transform in transforms)
            {
                int index = seen.TryGetValue(transform.name, out int number) ? number : 0;
                seen[transform.name] = index + 1;
                bool shared = transforms.FindAll(other => other.name == transform.name).Count > 1;
                describe(transform, depth, shared ? "#" + index : "", builder);
            }
        }

        private static string spriteName(Sprite sprite)
        {
            if (sprite == null)
            {
                return "none";
            }
            if (!string.IsNullOrEmpty(sprite.name))
            {
                return sprite.name;
            }
            return sprite.texture != null ? "(unnamed " + sprite.texture.width + "x" + sprite.texture.height + ")" : "(unnamed)";
        }

        private static string escape(string text)
        {
            return (text ?? "").Replace("\r", "").Replace("\n", "\\n");
        }
    }
}
