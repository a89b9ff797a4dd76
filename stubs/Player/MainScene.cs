// Stand-in for the Unity editor's main scene: builds the main scene's objects and the prefabs of the game's *Prefab fields in code.
using System;
using PicaVoxel;
using UnityEngine;
using UnityEngine.EventSystems;

namespace VoxelPlayer
{
    public static partial class MainScene
    {
        public static GameManager GameManager;
        public static DevDialog DevDialog;
        public static HomeDialog HomeDialog;
        public static LoadingDialog LoadingDialog;
        public static WorldManager WorldManager;
        public static WorldUI WorldUI;
        public static PainterManager PainterManager;
        public static PainterUI PainterUI;
        public static SoundsManager SoundsManager;
        public static Camera MainCamera;
        public static Camera WorldCamera;
        public static Camera ScreenshotCamera;

        public static void Build()
        {
            add<EventSystem>(new GameObject("EventSystem"));
            add<VoxelParticleSystem>(new GameObject("VoxelParticleSystem"));
            buildManagers();
            buildCameras();
            buildPainter();
            buildWorld();
            buildCanvas();
            buildWorldUI();
            wireCrossReferences();
        }

        private static void buildManagers()
        {
            GameObject gameManagerObject = new GameObject("GameManager");
            GameManager = add<GameManager>(gameManagerObject);
            GameManager.DevBuild = true;
            FPSDisplay fpsDisplay = add<FPSDisplay>(new GameObject("FPSDisplay"));
            GameManager.fpsDisplays = new FPSDisplay[] { fpsDisplay };

            SoundsManager = add<SoundsManager>(new GameObject("SoundsManager"));
            SoundsManager.music = new SoundsManager.MusicInfo[]
            {
                music(SoundsManager.Dialog.HomeDialog), music(SoundsManager.Dialog.Painter), music(SoundsManager.Dialog.World)
            };
            Array types = Enum.GetValues(typeof(SoundsManager.SoundType));
            SoundsManager.sounds = new SoundsManager.SoundInfo[types.Length];
            for (int i = 0; i < types.Length; i++)
            {
                SoundsManager.SoundType type = (SoundsManager.SoundType)types.GetValue(i);
                SoundsManager.sounds[i] = new SoundsManager.SoundInfo { type = type, audioClip = VoxelPlayer.Build.Clip(type.ToString(), 0.3f) };
            }

            add<AdsManager>(new GameObject("AdsManager"));
            add<AppsFlyerManager>(new GameObject("AppsFlyerManager"));
            add<FBManager>(new GameObject("FBManager"));
            add<NotificationsManager>(new GameObject("NotificationsManager"));

            TutorialsManager tutorials = add<TutorialsManager>(new GameObject("TutorialsManager"));
            tutorials.PaintScreen1 = tutorial("PaintScreen1", "Pick a colour, then tap its numbers", "Hold and slide to paint on");
            tutorials.PaintScreen2 = tutorial("PaintScreen2", "Drag to turn, pinch to zoom");
            tutorials.HammerIcon = tutorial("HammerIcon", "Break voxels with the hammer");
            tutorials.ColorBooster = tutorial("ColorBooster", "The booster fills a whole colour");
            tutorials.IslandScreen = tutorial("IslandScreen", "Place your models on the island");
            tutorials.FindColor = tutorial("FindColor", "The hint finds what is left");

            AssetsManager assets = add<AssetsManager>(new GameObject("AssetsManager"));
            string[] logos = Enum.GetNames(typeof(AssetsManager.LogoType));
            assets.logoImages = new Sprite[logos.Length];
            for (int i = 0; i < logos.Length; i++)
            {
                assets.logoImages[i] = sprite("Logo" + logos[i]);
            }
            add<IAPManager>(new GameObject("IAPManager"));
        }

        private static SoundsManager.MusicInfo music(SoundsManager.Dialog dialog)
        {
            return new SoundsManager.MusicInfo { dialog = dialog, audioClip = VoxelPlayer.Build.Clip("Music" + dialog, 30f) };
        }

        private static TutorialsManager.TutorialInfo tutorial(string name, params string[] titles)
        {
            TutorialsManager.TutorialInfo info = new TutorialsManager.TutorialInfo { videosInfo = new TutorialsManager.TutorialVideoInfo[titles.Length] };
            for (int i = 0; i < titles.Length; i++)
            {
                info.videosInfo[i] = new TutorialsManager.TutorialVideoInfo { title = titles[i], videoClip = VoxelPlayer.Build.VideoClip(name + (i + 1), 2f) };
            }
            return info;
        }

        private static Camera camera(string name, Vector3 position, Vector3 angles, float fieldOfView)
        {
            GameObject gameObject = new GameObject(name);
            gameObject.tag = "MainCamera";
            gameObject.transform.position = position;
            gameObject.transform.eulerAngles = angles;
            Camera result = add<Camera>(gameObject);
            result.fieldOfView = fieldOfView;
            return result;
        }

        private static void buildCameras()
        {
            MainCamera = camera("MainCamera", new Vector3(0, 0, -30), Vector3.zero, 46);
            ScreenshotCamera = camera("ScreenshotCamera", new Vector3(0, 0, -30), Vector3.zero, 46);
            ScreenshotCamera.gameObject.tag = "Untagged";
            ScreenshotCamera.gameObject.SetActive(false);
        }

        private static void buildPainter()
        {
            GameObject painterObject = new GameObject("Painter");
            PainterManager = add<PainterManager>(painterObject);
            PainterManager.mainCamera = MainCamera;
            PainterManager.screenshotCamera = ScreenshotCamera;
            PainterManager.watermarkTexture = new Texture2D(200, 60);
            PainterManager.voxelModelPrefab = VoxelModelPrefab;
            GameObject hint = node("HintEffect", painterObject.transform);
            hint.SetActive(false);
            PainterManager.hintEffect = hint;
            PainterManager.startPaintingEffect = add<ParticleSystem>(node("StartPaintingEffect", painterObject.transform));
            PainterManager.paintEffect = add<ParticleSystem>(node("PaintEffect", painterObject.transform));
            ParticleSystemCubes cubes = add<ParticleSystemCubes>(node("ParticleSystemCubes", painterObject.transform));
            cubes.particlePrefab = ParticleCubePrefab;
            cubes.particlesMaterials = new Material[] { material("Particles", Color.white) };
            PainterManager.particleSystemCubes = cubes;
        }

        private static void buildWorld()
        {
            WorldCamera = camera("WorldCamera", new Vector3(0, 15, -15), new Vector3(45, 0, 0), 60);
            WorldCamera worldCamera = add<WorldCamera>(WorldCamera.gameObject);
            worldCamera.cam = WorldCamera;
            WorldCamera.gameObject.SetActive(false);

            GameObject managerObject = new GameObject("WorldManager");
            WorldManager = add<WorldManager>(managerObject);
            WorldManager.worldCamera = worldCamera;
            WorldManager.mainCamera = MainCamera;
            WorldManager.worldItemPrefab = WorldItemPrefab;
            WorldManager.picaVoxelPrefab = PicaVoxelPrefab;
            WorldManager.itemsMaterial = material("Items", Color.white);

            GameObject world = node("World", managerObject.transform);
            world.transform.localPosition = new Vector3(0, -1, 0);
            WorldManager.world = world.transform;
            GameObject gridObject = node("WorldGrid", world.transform);
            gridObject.transform.localPosition = new Vector3(0, 1, 0);
            BoxCollider gridCollider = add<BoxCollider>(gridObject);
            gridCollider.size = new Vector3(1, 0.1f, 1);
            gridCollider.center = new Vector3(0, -0.05f, 0);
            WorldGrid grid = add<WorldGrid>(gridObject);
            GameObject highlight = node("GridHighlight", gridObject.transform);
            add<MeshRenderer>(highlight).sharedMaterial = material("Grid", Color.white);
            highlight.SetActive(false);
            grid.gridHighlight = highlight;
            WorldManager.worldGrid = grid;
            gridObject.transform.localScale = new Vector3(WorldManager.GridWidth, 1, WorldManager.GridHeight);

            worldLight = add<Light>(node("Light", world.transform));
            worldLight.transform.eulerAngles = new Vector3(50, -30, 0);
            worldLight.shadows = LightShadows.Soft;

            sky(world.transform, 1, new Vector3(-3, 10, 5));
            sky(world.transform, 2, new Vector3(3, 10, 5));
            Material water = material("Water", new Color(0.2f, 0.5f, 0.9f));
            waterSpot(world.transform, 3, new Vector3(-6, 1, 19), water);
            waterSpot(world.transform, 4, new Vector3(6, 1, 19), water);

            GameObject windmill = node("Windmill", world.transform);
            windmill.transform.localPosition = new Vector3(-13, 3, 14);
            add<Rotator>(windmill).rotationSpeed = new Vector3(0, 0, 2);

            GameObject rock = UnityEngine.Object.Instantiate(PicaVoxelPrefab);
            rock.name = "Destructable";
            rock.transform.SetParent(world.transform, false);
            rock.transform.localPosition = new Vector3(0, 1.5f, 18);
            fillVolume(rock.GetComponent<Volume>(), 4, new Color32(140, 120, 100, 255));
            add<Destructable>(rock).volume = rock.GetComponent<Volume>();
        }

        private static void sky(Transform world, int id, Vector3 position)
        {
            GameObject spot = node("Sky" + id, world);
            spot.transform.localPosition = position;
            WorldLocationSky location = add<WorldLocationSky>(spot);
            location.id = id;
            location.type = ModelsManager.Model.WorldLocationType.Sky;
            location.collider = box(spot, new Vector3(3, 3, 3));
            location.emptyLocationGo = node("Empty", spot.transform);
            location.swingGo = node("Swing", spot.transform);
            location.rotateGo = node("Ring", location.swingGo.transform);
            location.worldItemParent = node("ItemParent", spot.transform).transform;
        }

        private static void waterSpot(Transform world, int id, Vector3 position, Material water)
        {
            GameObject spot = node("Water" + id, world);
            spot.transform.localPosition = position;
            WorldLocationWater location = add<WorldLocationWater>(spot);
            location.id = id;
            location.type = ModelsManager.Model.WorldLocationType.Water;
            location.waterMaterial = water;
            location.collider = box(spot, new Vector3(4, 2, 4));
            location.emptyLocationGo = node("Empty", spot.transform);
            location.worldItemParent = node("ItemParent", spot.transform).transform;
        }

        private static void fillVolume(Volume volume, int size, Color32 color)
        {
            volume.XSize = volume.YSize = volume.ZSize = size;
            volume.DeleteFrame();
            volume.AddFrame(0);
            Frame frame = volume.Frames[0];
            frame.XSize = frame.YSize = frame.ZSize = size;
            frame.Voxels = new Voxel[size * size * size];
            for (int i = 0; i < frame.Voxels.Length; i++)
            {
                frame.Voxels[i] = new Voxel { State = VoxelState.Active, Value = 1, Color = color };
            }
            volume.Pivot = new Vector3(size, size, size) * volume.VoxelSize / 2f;
            volume.UpdatePivot();
            volume.CreateChunks();
        }

        private static GameObject picaVoxelPrefab, voxelModelPrefab, voxelModelUIPrefab, worldItemPrefab, particleCubePrefab;
        private static GameObject modelItemPrefab, categoryItemPrefab, worldModelItemPrefab, colorButtonPrefab, dailyGiftItemPrefab;
        private static GameObject tutorialBulletItemPrefab, tutorialVideoPlayerPrefab;

        public static GameObject PicaVoxelPrefab => picaVoxelPrefab != null ? picaVoxelPrefab : (picaVoxelPrefab = makePicaVoxel());
        public static GameObject VoxelModelPrefab => voxelModelPrefab != null ? voxelModelPrefab : (voxelModelPrefab = makeVoxelModel());
        public static GameObject VoxelModelUIPrefab => voxelModelUIPrefab != null ? voxelModelUIPrefab : (voxelModelUIPrefab = makeVoxelModelUI());
        public static GameObject WorldItemPrefab => worldItemPrefab != null ? worldItemPrefab : (worldItemPrefab = makeWorldItem());
        public static GameObject ParticleCubePrefab => particleCubePrefab != null ? particleCubePrefab : (particleCubePrefab = makeParticleCube());
        public static GameObject ModelItemPrefab => modelItemPrefab != null ? modelItemPrefab : (modelItemPrefab = makeModelItem());
        public static GameObject CategoryItemPrefab => categoryItemPrefab != null ? categoryItemPrefab : (categoryItemPrefab = makeCategoryItem());
        public static GameObject WorldModelItemPrefab => worldModelItemPrefab != null ? worldModelItemPrefab : (worldModelItemPrefab = makeWorldModelItem());
        public static GameObject ColorButtonPrefab => colorButtonPrefab != null ? colorButtonPrefab : (colorButtonPrefab = makeColorButton());
        public static GameObject DailyGiftItemPrefab => dailyGiftItemPrefab != null ? dailyGiftItemPrefab : (dailyGiftItemPrefab = makeDailyGiftItem());
        public static GameObject TutorialBulletItemPrefab => tutorialBulletItemPrefab != null ? tutorialBulletItemPrefab : (tutorialBulletItemPrefab = makeTutorialBulletItem());
        public static GameObject TutorialVideoPlayerPrefab => tutorialVideoPlayerPrefab != null ? tutorialVideoPlayerPrefab : (tutorialVideoPlayerPrefab = makeTutorialVideoPlayer());

        public static GameObject Prefab(string name)
        {
            switch (name)
            {
                case "VoxelModelUI": return VoxelModelUIPrefab;
                case "HomeModelItem": return ModelItemPrefab;
                case "TutorialBulletItem": return TutorialBulletItemPrefab;
                case "TutorialVideoPlayer": return TutorialVideoPlayerPrefab;
                case "PicaVoxel": return PicaVoxelPrefab;
                default: throw new ArgumentException("MainScene has no prefab " + name);
            }
        }

        private static GameObject makePicaVoxel()
        {
            GameObject prefab = EngineHost.CreatePrefab("PicaVoxel");
            add<Volume>(prefab).Material = material("Voxels", Color.white);
            node("Frame", prefab.transform);
            return prefab;
        }

        private static GameObject makeVoxelModel()
        {
            GameObject prefab = EngineHost.CreatePrefab("VoxelModel");
            add<VoxelModel>(prefab).picaVoxelPrefab = PicaVoxelPrefab;
            return prefab;
        }

        private static GameObject makeVoxelModelUI()
        {
            GameObject prefab = EngineHost.CreatePrefab("VoxelModelUI");
            add<VoxelModelUI>(prefab).picaVoxelPrefab = PicaVoxelPrefab;
            box(node("Hitbox", prefab.transform), new Vector3(12, 12, 12));
            return prefab;
        }

        private static GameObject makeWorldItem()
        {
            GameObject prefab = EngineHost.CreatePrefab("WorldItem");
            WorldItem item = add<WorldItem>(prefab);
            add<BoxCollider>(prefab);
            GameObject floor = node("Floor", prefab.transform);
            floor.transform.localEulerAngles = new Vector3(90, 0, 0);
            floor.transform.localPosition = new Vector3(0, 0.01f, 0);
            item.floor = add<MeshRenderer>(floor);
            item.floor.material = material("Floor", new Color32(255, 120, 0, 255));
            floor.SetActive(false);
            GameObject floorBackground = node("FloorBg", prefab.transform);
            floorBackground.transform.localEulerAngles = new Vector3(90, 0, 0);
            item.floorBg = floorBackground.transform;
            item.modelParent = node("Model", prefab.transform).transform;
            return prefab;
        }

        private static GameObject makeParticleCube()
        {
            GameObject prefab = EngineHost.CreatePrefab("ParticleCube");
            Mesh mesh = new Mesh();
            mesh.vertices = new Vector3[24];
            add<MeshFilter>(prefab).mesh = mesh;
            add<MeshRenderer>(prefab).material = material("Cube", Color.white);
            add<Rigidbody>(prefab);
            add<ParticleCube>(prefab);
            return prefab;
        }

        private static Material material(string name, Color color)
        {
            Material result = new Material(Shader.Find("Standard"));
            result.name = name;
            result.color = color;
            return result;
        }

        private static BoxCollider box(GameObject gameObject, Vector3 size)
        {
            BoxCollider collider = add<BoxCollider>(gameObject);
            collider.size = size;
            return collider;
        }

        private static GameObject node(string name, Transform parent)
        {
            return VoxelPlayer.Build.Node(name, parent);
        }

        private static T add<T>(GameObject gameObject) where T : Component
        {
            return gameObject.AddComponent<T>();
        }
    }
}
