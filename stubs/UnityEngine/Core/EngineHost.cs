// Stand-in for Unity's player loop: the hooks a host uses to load scenes, run frames and feed input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineHost
    {
        public static Action<string> SceneBuilder;
        public static Action<string> Log = Console.WriteLine;
        public static GameObject PointerOverUI;
        public static string ResourcesFolder = Path.Combine(AppContext.BaseDirectory, "Resources");
        public static readonly List<Action> FrameCallbacks = new List<Action>();
        public static readonly List<Action> ResetCallbacks = new List<Action>();
        public static readonly List<string> OpenedUrls = new List<string>();
        public static bool QuitRequested;

        internal static string ActiveSceneName = "";
        internal static readonly Dictionary<string, Object> Assets = new Dictionary<string, Object>();
        private static readonly List<GameObject> objects = new List<GameObject>();
        internal static List<GameObject> AllObjects => objects;
        private static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        private static readonly List<Behaviour> pendingStart = new List<Behaviour>();
        private static readonly List<KeyValuePair<string, AsyncOperation>> pendingLoads = new List<KeyValuePair<string, AsyncOperation>>();
        private static readonly Dictionary<(Type, string), MethodInfo> messageCache = new Dictionary<(Type, string), MethodInfo>();
        private static string persistentDataPath = Path.Combine(Path.GetTempPath(), "VoxelBlastData");
        private static int buildingDepth;
        private static GameObject mouseTarget;

        /// <summary>
        /// Unity uses a per-application folder; this one defaults to a folder under the system temp
        /// path and is created on every read.
        /// </summary>
        public static string PersistentDataPath
        {
            get
            {
                Directory.CreateDirectory(persistentDataPath);
                return persistentDataPath;
            }
            set { persistentDataPath = value; }
        }

        public static GameObject CreatePrefab(string name)
        {
            GameObject prefab = new GameObject(name);
            prefab.prefabAsset = true;
            return prefab;
        }

        public static void RegisterPrefab(string path, GameObject prefab)
        {
            RegisterAsset(path, prefab);
        }

        public static void RegisterAsset(string path, Object asset)
        {
            Assets[AssetKey(path)] = asset;
        }

        internal static string AssetKey(string path)
        {
            return path.Replace('\\', '/').Trim('/');
        }

        /// <summary>
        /// The old scene is torn down and the new one built before this call returns, whereas
        /// Unity's SceneManager.LoadScene completes only in the next frame.
        /// </summary>
        public static void LoadScene(string sceneName)
        {
            foreach (GameObject gameObject in objects.ToArray())
            {
                if (!gameObject.destroyed && gameObject.transformComponent.parentTransform == null && !gameObject.prefabAsset && !gameObject.dontDestroyOnLoad)
                {
                    DestroyNow(gameObject);
                }
            }
            ActiveSceneName = sceneName;
            buildingDepth++;
            try
            {
                if (SceneBuilder == null)
                {
                    Debug.LogWarning("No scene builder for scene '" + sceneName + "'");
                }
                SceneBuilder?.Invoke(sceneName);
            }
            finally
            {
                buildingDepth--;
            }
            if (buildingDepth == 0)
            {
                foreach (GameObject gameObject in objects.ToArray())
                {
                    if (!gameObject.destroyed)
                    {
                        refreshComponents(gameObject);
                    }
                }
            }
        }

        internal static AsyncOperation QueueSceneLoad(string sceneName)
        {
            AsyncOperation operation = new AsyncOperation();
            pendingLoads.Add(new KeyValuePair<string, AsyncOperation>(sceneName, operation));
            return operation;
        }

        public static void Step(float deltaTime = 1f / 60)
        {
            Time.frameCount++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            // realtimeSinceStartup advances by the same simulated delta as Time.time; in Unity it
            // follows the wall clock, and deltaTime is measured rather than passed in.
            Time.realtimeSinceStartup += deltaTime;
            Input.BeginFrame();
            if (pendingLoads.Count > 0)
            {
                KeyValuePair<string, AsyncOperation>[] loads = pendingLoads.ToArray();
                pendingLoads.Clear();
                foreach (KeyValuePair<string, AsyncOperation> load in loads)
                {
                    LoadScene(load.Key);
                    // A queued load finishes whole on the next Step, with progress going straight
                    // from 0 to 1, whereas Unity's loads can span frames and report progress in
                    // between.
                    load.Value.progress = 1;
                    load.Value.isDone = true;
                }
            }
            while (pendingStart.Count > 0)
            {
                Behaviour[] batch = pendingStart.ToArray();
                pendingStart.Clear();
                foreach (Behaviour behaviour in batch)
                {
                    behaviour.startQueued = false;
                    if (behaviour.live && !behaviour.startCalled)
                    {
                        behaviour.startCalled = true;
                        Send(behaviour, "Start");
                    }
                }
            }
            // Step sends no FixedUpdate and runs no physics step itself, whereas Unity's loop does
            // both before Update.
            broadcast("Update", null, true);
            foreach (Action callback in FrameCallbacks.ToArray())
            {
                try
                {
                    callback();
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                }
            }
            Coroutine.RunPass(false);
            // Mouse messages come after Update and the first coroutine pass here; in Unity's
            // order, OnMouse events come before Update.
            dispatchMouse();
            broadcast("LateUpdate", null, true);
            GUI.Labels.Clear();
            // OnGUI is sent once per frame, whereas Unity calls it several times per frame, once
            // for each GUI event such as layout, repaint and input.
            broadcast("OnGUI", null, true);
            Coroutine.RunPass(true);
            // Due destroys run after the end-of-frame coroutine pass, so those coroutines still
            // see the objects; Unity destroys them after the Update loop and before rendering,
            // which is before WaitForEndOfFrame resumes.
            for (int guard = 0; guard < 100; guard++)
            {
                List<KeyValuePair<Object, float>> due = destroyQueue.FindAll(entry => entry.Value <= Time.time);
                if (due.Count == 0)
                {
                    break;
                }
                destroyQueue.RemoveAll(entry => entry.Value <= Time.time);
                foreach (KeyValuePair<Object, float> entry in due)
                {
                    DestroyNow(entry.Key);
                }
            }
            objects.RemoveAll(gameObject => gameObject.destroyed);
        }

        public static void MouseDown(Vector2 screenPos)
        {
            Input.Enqueue(Input.EventKind.Down, screenPos, KeyCode.None);
        }

        public static void MouseMove(Vector2 screenPos)
        {
            Input.Enqueue(Input.EventKind.Move, screenPos, KeyCode.None);
        }

        public static void MouseUp()
        {
            Input.Enqueue(Input.EventKind.Up, Vector2.zero, KeyCode.None);
        }

        public static void PressKey(KeyCode key)
        {
            Input.Enqueue(Input.EventKind.Key, Vector2.zero, key);
        }

        public static void SendApplicationPause(bool paused)
        {
            broadcast("OnApplicationPause", new object[] { paused }, false);
        }

        public static void Reset()
        {
            pendingLoads.Clear();
            foreach (GameObject gameObject in objects.ToArray())
            {
                if (!gameObject.destroyed && gameObject.transformComponent.parentTransform == null)
                {
                    DestroyNow(gameObject);
                }
            }
            objects.Clear();
            destroyQueue.Clear();
            pendingStart.Clear();
            Coroutine.StopAll();
            Assets.Clear();
            Resources.ClearCache();
            Time.time = 0;
            Time.deltaTime = 0;
            Time.frameCount = 0;
            Time.realtimeSinceStartup = 0;
            Input.Clear();
            PointerOverUI = null;
            mouseTarget = null;
            OpenedUrls.Clear();
            QuitRequested = false;
            ActiveSceneName = "";
            foreach (Action callback in ResetCallbacks.ToArray())
            {
                callback();
            }
        }

        internal static void Register(GameObject gameObject)
        {
            objects.Add(gameObject);
        }

        internal static List<GameObject> SceneObjects()
        {
            return objects.FindAll(gameObject => !gameObject.destroyed && !gameObject.isAsset);
        }

        internal static void Refresh(Behaviour behaviour)
        {
            GameObject gameObject = behaviour.gameObjectField;
            if (gameObject == null || behaviour.destroyed)
            {
                return;
            }
            bool active = gameObject.activeInHierarchy && !gameObject.isAsset;
            if (active && !behaviour.awakeCalled && buildingDepth == 0 && !behaviour.destroying)
            {
                behaviour.awakeCalled = true;
                Send(behaviour, "Awake");
                active = gameObject.activeInHierarchy && !gameObject.isAsset;
            }
            bool live = active && behaviour.awakeCalled && behaviour.enabledFlag && !behaviour.destroying && !behaviour.destroyed;
            if (live != behaviour.live)
            {
                behaviour.live = live;
                if (live && !behaviour.startCalled && !behaviour.startQueued)
                {
                    behaviour.startQueued = true;
                    pendingStart.Add(behaviour);
                }
                Send(behaviour, live ? "OnEnable" : "OnDisable");
            }
            if (!active && behaviour is MonoBehaviour monoBehaviour && monoBehaviour.coroutines.Count > 0)
            {
                monoBehaviour.stopAllCoroutines();
            }
        }

        internal static void RefreshTree(GameObject gameObject)
        {
            List<GameObject> tree = new List<GameObject>();
            collectTree(gameObject.transformComponent, tree);
            foreach (GameObject item in tree)
            {
                refreshComponents(item);
            }
        }

        private static void refreshComponents(GameObject gameObject)
        {
            foreach (Component component in gameObject.components.ToArray())
            {
                if (component is Behaviour behaviour)
                {
                    Refresh(behaviour);
                }
            }
        }

        private static void collectTree(Transform transform, List<GameObject> tree)
        {
            tree.Add(transform.gameObjectField);
            foreach (Transform child in transform.children)
            {
                collectTree(child, tree);
            }
        }

        internal static void ScheduleDestroy(Object target, float delay)
        {
            if (!target)
            {
                return;
            }
            GameObject owner = target as GameObject ?? (target as Component)?.gameObjectField;
            if (owner != null && owner.isAsset)
            {
                Debug.LogError("Destroying assets is not permitted to avoid data loss.");
                return;
            }
            destroyQueue.Add(new KeyValuePair<Object, float>(target, Time.time + Math.Max(0, delay)));
        }

        internal static void DestroyNow(Object target)
        {
            if (!target)
            {
                return;
            }
            if (target is GameObject gameObject)
            {
                List<GameObject> tree = new List<GameObject>();
                collectTree(gameObject.transformComponent, tree);
                foreach (GameObject item in tree)
                {
                    foreach (Component component in item.components.ToArray())
                    {
                        if (component is Behaviour behaviour)
                        {
                            behaviour.destroying = true;
                            Refresh(behaviour);
                        }
                    }
                }
                foreach (GameObject item in tree)
                {
                    foreach (Component component in item.components.ToArray())
                    {
                        finishBehaviour(component);
                    }
                }
                Transform transform = gameObject.transformComponent;
                transform.parentTransform?.children.Remove(transform);
                transform.parentTransform = null;
                foreach (GameObject item in tree)
                {
                    item.destroyed = true;
                    item.components.ForEach(component => component.destroyed = true);
                }
                if (mouseTarget == gameObject)
                {
                    mouseTarget = null;
                }
            }
            else if (target is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted.");
            }
            else if (target is Component component)
            {
                if (component is Behaviour behaviour)
                {
                    behaviour.destroying = true;
                    Refresh(behaviour);
                }
                finishBehaviour(component);
                component.gameObjectField.components.Remove(component);
                component.destroyed = true;
            }
            else
            {
                target.destroyed = true;
            }
        }

        private static void finishBehaviour(Component component)
        {
            if (component is Behaviour behaviour && behaviour.awakeCalled)
            {
                Send(behaviour, "OnDestroy");
            }
            if (component is MonoBehaviour monoBehaviour)
            {
                monoBehaviour.stopAllCoroutines();
            }
        }

        private static void broadcast(string message, object[] arguments, bool startedOnly)
        {
            foreach (GameObject gameObject in objects.ToArray())
            {
                if (gameObject.destroyed)
                {
                    continue;
                }
                List<Component> components = gameObject.components;
                for (int index = 0; index < components.Count; index++)
                {
                    if (components[index] is Behaviour behaviour && behaviour.live && (behaviour.startCalled || !startedOnly))
                    {
                        Send(behaviour, message, arguments);
                    }
                }
            }
        }

        private static void sendToObject(GameObject gameObject, string message)
        {
            foreach (Component component in gameObject.components.ToArray())
            {
                if (component is Behaviour behaviour && behaviour.live)
                {
                    Send(behaviour, message);
                }
            }
        }

        internal static void Send(Behaviour behaviour, string message, object[] arguments = null)
        {
            Type type = behaviour.GetType();
            if (!messageCache.TryGetValue((type, message), out MethodInfo method))
            {
                int count = arguments == null ? 0 : arguments.Length;
                for (Type current = type; method == null && current != typeof(MonoBehaviour) && current != typeof(Behaviour); current = current.BaseType)
                {
                    foreach (MethodInfo candidate in current.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (candidate.Name == message && candidate.GetParameters().Length == count && !candidate.IsGenericMethodDefinition)
                        {
                            method = candidate;
                            break;
                        }
                    }
                }
                messageCache[(type, message)] = method;
            }
            if (method == null)
            {
                return;
            }
            try
            {
                object result = method.Invoke(behaviour, arguments);
                if (result is IEnumerator routine && behaviour is MonoBehaviour monoBehaviour)
                {
                    monoBehaviour.StartCoroutine(routine);
                }
            }
            catch (TargetInvocationException exception)
            {
                Debug.LogException(exception.InnerException ?? exception);
            }
        }

        private static GameObject objectUnderMouse()
        {
            Camera camera = Camera.main;
            if (camera == null)
            {
                return null;
            }
            RaycastHit hit;
            if (Physics.Raycast(camera.ScreenPointToRay(Input.mousePosition), out hit) && hit.collider != null)
            {
                return hit.collider.gameObject;
            }
            return null;
        }

        /// <summary>
        /// Only OnMouseDown, OnMouseDrag, OnMouseUp and OnMouseUpAsButton are sent, whereas Unity
        /// also sends OnMouseEnter, OnMouseOver and OnMouseExit.
        /// </summary>
        private static void dispatchMouse()
        {
            if (Input.GetMouseButtonDown(0))
            {
                mouseTarget = objectUnderMouse();
                if (mouseTarget != null)
                {
                    sendToObject(mouseTarget, "OnMouseDown");
                }
            }
            else if (Input.GetMouseButton(0) && mouseTarget != null)
            {
                sendToObject(mouseTarget, "OnMouseDrag");
            }
            if (Input.GetMouseButtonUp(0) && mouseTarget != null)
            {
                GameObject target = mouseTarget;
                mouseTarget = null;
                sendToObject(target, "OnMouseUp");
                if (target != null && objectUnderMouse() == target)
                {
                    sendToObject(target, "OnMouseUpAsButton");
                }
            }
        }
    }
}
