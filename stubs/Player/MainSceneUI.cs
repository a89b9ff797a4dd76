// Stand-in for the Unity editor's main scene: the main scene's UI (canvas dialogs, painter and island UI) and the UI prefabs.
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;

namespace VoxelPlayer
{
    public static partial class MainScene
    {
        private static readonly string[] languages =
        {
            "Default", "Chinese", "English", "French", "German", "Italian", "Japanese", "Korean",
            "Portuguese", "Russian", "Spanish", "Swedish", "Thai", "Turkish", "Vietnamese"
        };

        private static WorldCategoriesPanel categoriesPanel;
        private static WorldModelsListPanel modelsListPanel;
        private static ItemPanel itemPanel;
        private static Light worldLight;

        private static void buildCanvas()
        {
            Transform canvas = VoxelPlayer.Build.Canvas("Canvas").transform;
            GameObject devObject = panel(canvas, "DevDialog");
            DevDialog = add<DevDialog>(devObject);
            buildLoadingDialog(canvas);
            buildHomeDialog(canvas);
            buildPainterUI(canvas);
            buildDevDialog(devObject);
            devObject.transform.SetAsLastSibling();
        }

        private static void buildLoadingDialog(Transform canvas)
        {
            GameObject dialog = panel(canvas, "LoadingDialog");
            LoadingDialog = add<LoadingDialog>(dialog);
            LoadingDialog.splashBgSprite = sprite("SplashBg");
            LoadingDialog.loadingBgSprite = sprite("LoadingBg");
            LoadingDialog.bgImage = image(dialog.transform, "Bg", 0, 0, 1080, 1920, "LoadingBg");
            GameObject mainPanel = panel(dialog.transform, "MainPanel");
            LoadingDialog.mainPanel = mainPanel;
            LoadingDialog.loadingText = label(mainPanel.transform, "LoadingText", "", 0, -500);
            Image progress = image(mainPanel.transform, "Progress", 0, -600, 800, 40);
            LoadingDialog.progressImage = progress.gameObject;
            LoadingDialog.progressFullImage = image(progress.transform, "Fill", 0, 0, 800, 40, "ProgressFill");
            LoadingDialog.playButton = button(mainPanel.transform, "PlayButton", LoadingDialog.OnPlayButtonClicked, 0, -750, 400, 150).gameObject;
            localized(LoadingDialog.playButton.transform, "OK");
            LoadingDialog.playButton.SetActive(false);
            GameManager.loadingDialog = LoadingDialog;
        }

        private static void buildHomeDialog(Transform canvas)
        {
            GameObject dialog = panel(canvas, "HomeDialog");
            HomeDialog = add<HomeDialog>(dialog);
            HomeDialog.mainCamera = MainCamera;
            HomeDialog.itemPrefab = ModelItemPrefab;
            GameObject homePanel = panel(dialog.transform, "Panel");
            HomeDialog.panel = homePanel;
            image(homePanel.transform, "Bg", 0, 0, 1080, 1920);
            ScrollRect models = scroll(homePanel.transform, "ModelsPanel", 0, -250, 1080, 1420, 3, out RectTransform modelsContent);
            HomeDialog.modelsPanel = models.gameObject;
            HomeDialog.modelsItemsParent = HomeDialog.modelsContentRT = modelsContent;
            ScrollRect userModels = scroll(homePanel.transform, "UserModelsPanel", 0, -250, 1080, 1420, 3, out RectTransform userContent);
            HomeDialog.userModelsPanel = userModels.gameObject;
            HomeDialog.userModelsItemsParent = HomeDialog.userModelsContentRT = userContent;
            userModels.gameObject.SetActive(false);

            Transform giftsAnchor = panel(homePanel.transform, "GiftsAnchor", 0, 960, 1080, 10).transform;
            GameObject gifts = panel(giftsAnchor, "DailyGifts", 0, -330, 1080, 220);
            HomeDialog.dailyGiftsParentPanel = (RectTransform)gifts.transform;
            GameObject giftsObject = panel(gifts.transform, "DailyGiftsPanel", 0, 0, 1080, 220);
            HomeDailyGiftsPanel giftsPanel = add<HomeDailyGiftsPanel>(giftsObject);
            HomeDialog.dailyGiftsPanel = giftsPanel;
            giftsPanel.dailyGiftButton = button(giftsObject.transform, "GiftButton", giftsPanel.OnGiftButtonClicked, -400, 0, 180, 180);
            giftsPanel.dailyGiftImage = giftsPanel.dailyGiftButton.GetComponent<Image>();
            giftsPanel.messageText = label(giftsObject.transform, "Message", "", 100, 0, 760, 100);
            giftsPanel.dailyGiftSprite = sprite("DailyGift");
            giftsPanel.dailyGiftDisabledSprite = sprite("DailyGiftDisabled");
            giftsPanel.itemPrefab = DailyGiftItemPrefab;
            giftsPanel.daysIcons = new Sprite[7];
            for (int i = 0; i < 7; i++)
            {
                giftsPanel.daysIcons[i] = sprite("Day" + (i + 1));
            }
            giftsPanel.dayIconDisabled = sprite("DayDisabled");

            Transform top = panel(homePanel.transform, "TopPanel", 0, 860, 1080, 200).transform;
            HomeDialog.devButton = button(top, "DevButton", DevDialog.Open, -470, 0, 120, 120).gameObject;
            HomeDialog.modelsTabSprite = sprite("ModelsTab");
            HomeDialog.modelsTabSelectedSprite = sprite("ModelsTabSelected");
            HomeDialog.userModelsTabSprite = sprite("UserModelsTab");
            HomeDialog.userModelsTabSelectedSprite = sprite("UserModelsTabSelected");
            HomeDialog.modelsTabButtonImage = button(top, "ModelsTab", HomeDialog.OnModelsTabButtonClicked, -170, 0, 260, 120).GetComponent<Image>();
            HomeDialog.userModelsTabButtonImage = button(top, "UserModelsTab", HomeDialog.OnUserModelsTabButtonClicked, 110, 0, 260, 120).GetComponent<Image>();
            button(top, "WorldTab", HomeDialog.OnWorldTabButtonClicked, 350, 0, 160, 120);
            button(top, "SoundButton", SoundsManager.OnMuteSoundButtonClicked, 470, 40, 80, 80);
            button(top, "MusicButton", SoundsManager.OnMuteMusicButtonClicked, 470, -50, 80, 80);
            dialog.SetActive(false);
            GameManager.homeDialog = HomeDialog;
        }

        private static void buildPainterUI(Transform canvas)
        {
            GameObject painterObject = panel(canvas, "PainterUI");
            PainterUI = add<PainterUI>(painterObject);
            PainterUI.colorButtonPrefab = ColorButtonPrefab;
            Image touch = image(painterObject.transform, "TouchPanel", 0, 0, 1080, 1920);
            EventTrigger trigger = add<EventTrigger>(touch.gameObject);
            trigger.triggers.Add(VoxelPlayer.Build.TriggerEntry(EventTriggerType.PointerDown, PainterManager.OnMouseDown));
            trigger.triggers.Add(VoxelPlayer.Build.TriggerEntry(EventTriggerType.PointerUp, PainterManager.OnMouseUp));

            ScrollRect colors = scroll(painterObject.transform, "ColorsPanel", -460, -40, 150, 1300, 0, out RectTransform colorsContent);
            PainterUI.colorsPanel = colors.gameObject;
            PainterUI.colorsPanelScrollrect = colors;
            PainterUI.colorButtonsParent = colorsContent;

            Transform top = panel(painterObject.transform, "Top", 0, 860, 1080, 200).transform;
            GameObject topPanel = panel(top, "TopPanel", 0, 0, 1080, 200);
            PainterUI.topPanel = (RectTransform)topPanel.transform;
            PainterManager.closeButton = button(topPanel.transform, "CloseButton", PainterManager.OnCloseButtonClicked, -470, 0, 120, 120);
            PainterManager.statusText = label(topPanel.transform, "Status", "", -180, 0, 400, 80);
            PainterManager.optimizeToggle = place(VoxelPlayer.Build.Toggle(topPanel.transform, "OptimizeToggle"), 40, 0, 80, 80);
            button(topPanel.transform, "NumbersButton", PainterManager.OnShowNumbersButtonClicked, 190, 0, 120, 120);
            button(topPanel.transform, "CenterButton", PainterManager.OnCenterButtonClicked, 330, 0, 120, 120);
            PainterUI.shareButton = button(topPanel.transform, "ShareButton", PainterManager.OnShareButtonClicked, 470, 0, 120, 120);

            Transform bottom = panel(painterObject.transform, "Bottom", 0, -860, 1080, 200).transform;
            GameObject tools = panel(bottom, "ToolsPanel", 0, 0, 1080, 200);
            PainterUI.toolsPanel = (RectTransform)tools.transform;
            PainterUI.toolsPanelBg = image(tools.transform, "Bg", 0, 0, 1080, 200);
            PainterUI.hammerButton = toggleButton(image(tools.transform, "HammerButton", -380, 0, 150, 150).gameObject, "Hammer", PainterManager.OnHammerButtonClick, PainterManager.OnHammerButtonLongClick);
            PainterUI.eraseButton = toggleButton(image(tools.transform, "EraseButton", -190, 0, 120, 120).gameObject, "Erase", PainterManager.OnEraseButtonClick, PainterManager.OnEraseButtonLongClick);
            PainterUI.undoButton = button(tools.transform, "UndoButton", null, 0, 0, 120, 120);
            toggleButton(PainterUI.undoButton.gameObject, "Undo", PainterManager.OnUndoButtonClicked, PainterManager.OnUndoButtonLongClick);
            PainterUI.showHintButton = button(tools.transform, "HintButton", PainterManager.OnShowHintButtonClicked, 190, 0, 120, 120);
            Button booster = button(tools.transform, "ColorBoosterButton", PainterUI.OnColorBoosterButtonClicked, 380, 0, 140, 140);
            PainterUI.colorBoosterButtonImage = booster.GetComponent<Image>();
            PainterUI.colorBoosterButtonText = label(booster.transform, "Count", "0", 40, -40, 80, 50);
            PainterUI.colorBoosterSprite = sprite("ColorBooster");
            PainterUI.colorBoosterSelectedSprite = sprite("ColorBoosterSelected");
            PainterUI.colorBoosterEmptySprite = sprite("ColorBoosterEmpty");

            Transform right = panel(painterObject.transform, "Right", 637, 0, 195, 10).transform;
            GameObject cubify = panel(right, "CubifyPanel", 0, -160, 195, 195);
            PainterUI.cubifyPanel = (RectTransform)cubify.transform;
            PainterUI.cubifyButton = button(cubify.transform, "CubifyButton", PainterUI.OnCubifyButtonClicked, 0, 0, 180, 180);
            PainterUI.cubifyButton.interactable = false;
            PainterUI.cubifyText = label(PainterUI.cubifyButton.transform, "Count", "0", 0, -60, 120, 50);

            GameObject overlay = panel(painterObject.transform, "ScreenShotOverlay");
            add<Canvas>(overlay);
            image(overlay.transform, "Watermark", 0, -800, 600, 150, "Watermark");
            overlay.SetActive(false);
            PainterUI.screenShotOverlayCanvas = overlay;
        }

        private static void buildDevDialog(GameObject dialog)
        {
            Transform parent = dialog.transform;
            image(parent, "Bg", 0, 0, 1080, 1920);
            DevDialog.serverNameText = label(parent, "ServerName", "", 0, 880, 900, 80);
            DevDialog.finishedModelsCountText = label(parent, "FinishedModels", "", -270, 800, 500, 60);
            DevDialog.paintedVoxelsCountText = label(parent, "PaintedVoxels", "", 270, 800, 500, 60);
            DevDialog.text = label(parent, "Text", "", 0, -640, 1040, 600);
            button(parent, "CloseButton", DevDialog.OnCloseButtonClicked, 470, 880, 120, 120);
            Button sub = button(parent, "SubButton", DevDialog.OnSubButtonClicked, -270, 680, 500, 100);
            DevDialog.subButtonText = label(sub.transform, "Label", "Subscription Off", 0, 0, 480, 80);
            UnityAction[] actions =
            {
                DevDialog.OnColorBoosterButtonClicked, DevDialog.OnResetAdsButtonClicked, DevDialog.OnResetTutorialsButtonClicked,
                DevDialog.OnReloadModelsButtonClicked, DevDialog.OnToggleFPSButtonClicked, DevDialog.OnPaintAllModelsButtonClicked,
                DevDialog.OnStressTestWorld50ButtonClicked, DevDialog.OnStressTestWorld100ButtonClicked
            };
            string[] names =
            {
                "ColorBoosterButton", "ResetAdsButton", "ResetTutorialsButton", "ReloadModelsButton",
                "ToggleFPSButton", "PaintAllModelsButton", "StressTest50Button", "StressTest100Button"
            };
            for (int i = 0; i < actions.Length; i++)
            {
                Button action = button(parent, names[i], actions[i], i % 2 == 0 ? 270 : -270, 680 - 110 * ((i + 1) / 2), 500, 100);
                label(action.transform, "Label", names[i].Replace("Button", ""), 0, 0, 480, 80);
            }
            DevDialog.serverDropdown = dropdown(parent, "ServerDropdown", -270, new[] { "Dev Server", "Test Server", "Production Server" }, DevDialog.OnServerChanged);
            DevDialog.languageDropdown = dropdown(parent, "LanguageDropdown", 270, languages, DevDialog.OnLanguageChanged);
            Toggle island = place(VoxelPlayer.Build.Toggle(parent, "IslandProgressToggle", DevDialog.OnShowIslandProgressToggleChanged), -270, 0, 100, 100);
            island.isOn = false;
            DevDialog.showIslandProgressToggle = island;

            GameObject bookObject = panel(parent, "BookDialog", 270, 0, 500, 100);
            BookDialog bookDialog = add<BookDialog>(bookObject);
            button(bookObject.transform, "LoadButton", bookDialog.OnLoadButtonClicked, 0, 0, 500, 100);
            GameObject bookPanel = panel(parent, "Book", 0, -200, 900, 300);
            bookDialog.book = add<Book>(bookPanel);
            bookPanel.SetActive(false);
            dialog.SetActive(false);
        }

        private static void buildWorldUI()
        {
            GameObject root = VoxelPlayer.Build.Canvas("WorldUI");
            WorldUI = add<WorldUI>(root);
            WorldManager.worldUI = WorldUI;
            WorldUI.worldLight = worldLight;
            GameObject mainPanel = panel(root.transform, "MainPanel");
            WorldUI.mainPanel = mainPanel;

            GameObject categoriesObject = panel(mainPanel.transform, "CategoriesPanel", 0, -1280, 1080, 1920);
            WorldCategoriesPanel categories = categoriesPanel = add<WorldCategoriesPanel>(categoriesObject);

            Transform top = panel(mainPanel.transform, "Top", 0, 860, 1080, 200).transform;
            GameObject topPanel = panel(top, "TopPanel", 0, 0, 1080, 200);
            WorldUI.topPanel = (RectTransform)topPanel.transform;
            Button home = button(topPanel.transform, "HomeButton", GameManager.ShowHomeDialog, -470, 0, 120, 120);
            categories.topBarModelButtonImage = button(topPanel.transform, "CatalogButton", categories.OnTopBarModelButtonClicked, -330, 0, 140, 140).GetComponent<Image>();
            Button share = button(topPanel.transform, "ShareButton", WorldManager.OnShareButtonClicked, -190, 0, 120, 120);
            Button addButton = button(topPanel.transform, "AddButton", WorldManager.OnAddButtonClicked, -60, 0, 120, 120);
            button(topPanel.transform, "CloseButton", WorldManager.OnCloseButtonClicked, 70, 0, 120, 120);
            WorldUI.shadowButton = button(topPanel.transform, "ShadowButton", WorldUI.OnShadowButtonClicked, 190, 0, 100, 100).gameObject;
            button(topPanel.transform, "SoundButton", SoundsManager.OnMuteSoundButtonClicked, 300, 0, 100, 100);
            button(topPanel.transform, "MusicButton", SoundsManager.OnMuteMusicButtonClicked, 400, 0, 100, 100);
            WorldUI.devButton = button(topPanel.transform, "DevButton", DevDialog.Open, 490, 0, 80, 80).gameObject;
            foreach (Button sounding in new[] { home, share, addButton })
            {
                add<ButtonSoundHandler>(sounding.gameObject);
            }

            Transform giftAnchor = panel(mainPanel.transform, "GiftAnchor", 400, 650, 200, 10).transform;
            GameObject giftPanel = panel(giftAnchor, "DailyGiftPanel", 0, 0, 200, 200);
            WorldUI.worldDailyGiftButtonPanel = (RectTransform)giftPanel.transform;
            Button gift = button(giftPanel.transform, "DailyGiftButton", null, 0, 0, 180, 180);
            WorldDailyGiftButton dailyGift = add<WorldDailyGiftButton>(gift.gameObject);
            gift.onClick.AddPersistentListener(dailyGift.OnClicked);
            gift.gameObject.SetActive(false);
            categories.dailyGiftButton = dailyGift;

            Transform bottom = panel(mainPanel.transform, "Bottom", 0, -760, 1080, 10).transform;
            GameObject modelsObject = panel(bottom, "WorldModelsPanel", 0, 250, 1080, 300);
            WorldModelsPanel models = add<WorldModelsPanel>(modelsObject);
            WorldUI.modelsPanel = models;
            ScrollRect list = scroll(modelsObject.transform, "ListPanel", -900, 0, 900, 260, 0, out RectTransform listContent);
            list.horizontal = true;
            list.vertical = false;
            models.listPanel = (RectTransform)list.transform;
            models.itemsParent = listContent;
            models.itemPrefab = WorldModelItemPrefab;
            models.openButtonImage = button(modelsObject.transform, "OpenButton", models.OnOpenButtonClicked, -470, 0, 130, 130).GetComponent<Image>();
            models.emptyListText = label(modelsObject.transform, "EmptyText", "", 0, 180, 900, 120);
            models.emptyListText.gameObject.SetActive(false);

            GameObject itemObject = panel(bottom, "ItemPanel", 0, -400, 1080, 400);
            ItemPanel item = itemPanel = add<ItemPanel>(itemObject);
            image(itemObject.transform, "Bg", 0, 0, 1080, 400);
            item.itemNameText = label(itemObject.transform, "Name", "", 0, 150, 700, 80);
            item.rotationSlider = slider(itemObject.transform, "RotationSlider", 0, 360, 1, item.OnRotationSliderChanged);
            item.scaleSlider = slider(itemObject.transform, "ScaleSlider", 0.5f, 1, -80, item.OnScaleSliderChanged);
            button(itemObject.transform, "EditButton", item.OnEditButtonClicked, 300, 150, 140, 100);
            button(itemObject.transform, "DeleteButton", item.OnDeleteButtonClicked, 450, 150, 140, 100);
            button(itemObject.transform, "CloseButton", item.OnCloseButtonClicked, -470, 150, 100, 100);

            categoriesObject.transform.SetAsLastSibling();
            buildCategoriesPanel(categories);

            GameObject loading = panel(root.transform, "LoadingPanel");
            image(loading.transform, "Bg", 0, 0, 1080, 1920);
            WorldUI.loadingPanel = loading;
            WorldUI.loadingProgress = image(loading.transform, "Progress", 0, -600, 800, 40, "ProgressFill");
            loading.SetActive(false);
            GameObject mouseDown = panel(root.transform, "MouseDownProgress", 0, 0, 200, 200);
            add<Canvas>(mouseDown);
            WorldUI.mouseDownProgressCanvas = mouseDown;
            WorldUI.mouseDownProgressImage = image(mouseDown.transform, "Progress", 0, 0, 150, 150, "ProgressRing");
            mouseDown.SetActive(false);
            WorldUI.watermarkImage = image(root.transform, "Watermark", 0, -800, 600, 150, "Watermark").gameObject;
            WorldUI.watermarkImage.SetActive(false);
        }

        private static void buildCategoriesPanel(WorldCategoriesPanel categories)
        {
            Transform parent = categories.transform;
            image(parent, "Bg", 0, 0, 1080, 1920);
            ScrollRect scrollRect = scroll(parent, "Categories", 0, -100, 1080, 1720, 0, out RectTransform content);
            categories.categoriesPanel = scrollRect.gameObject;
            categories.categoriesScrollRect = scrollRect;
            categories.categoriesItemsParent = content;
            categories.itemPrefab = CategoryItemPrefab;
            Transform bar = panel(parent, "TopBar", 0, 860, 1080, 200).transform;
            categories.modelsTabSprite = sprite("ModelsTab");
            categories.modelsTabSelectedSprite = sprite("ModelsTabSelected");
            categories.userModelsTabSprite = sprite("UserModelsTab");
            categories.userModelsTabSelectedSprite = sprite("UserModelsTabSelected");
            categories.modelsTabButtonImage = button(bar, "ModelsTab", categories.OnModelsTabButtonClicked, -200, 0, 300, 120, "ModelsTabSelected").GetComponent<Image>();
            categories.userModelsTabButtonImage = button(bar, "UserModelsTab", categories.OnUserModelsTabButtonClicked, 140, 0, 300, 120, "UserModelsTab").GetComponent<Image>();
            localized(categories.userModelsTabButtonImage.transform, "MY CATALOG");
            categories.closeButtonImage = button(bar, "CloseButton", categories.OnCloseButtonClicked, 460, 0, 120, 120).GetComponent<Image>();

            GameObject listObject = panel(parent, "ModelsListPanel");
            WorldModelsListPanel list = modelsListPanel = add<WorldModelsListPanel>(listObject);
            list.mainCamera = MainCamera;
            list.itemPrefab = ModelItemPrefab;
            image(listObject.transform, "Bg", 0, 0, 1080, 1920);
            ScrollRect models = scroll(listObject.transform, "ModelsPanel", 0, -100, 1080, 1720, 3, out RectTransform modelsContent);
            list.modelsScrollRect = models;
            list.modelsPanel = models.gameObject;
            list.modelsItemsParent = modelsContent;
            ScrollRect userModels = scroll(listObject.transform, "UserModelsPanel", 0, -100, 1080, 1720, 3, out RectTransform userContent);
            list.userModelsScrollRect = userModels;
            list.userModelsPanel = userModels.gameObject;
            list.userModelsItemsParent = userContent;
            Transform bar2 = panel(listObject.transform, "TopBar", 0, 860, 1080, 200).transform;
            list.topPanelNameBgImage = image(bar2, "NameBg", 0, 0, 700, 120);
            list.topPanelNameText = label(list.topPanelNameBgImage.transform, "Name", "", 0, 0, 680, 100);
            list.closeButton = button(bar2, "CloseButton", list.OnCloseButtonClicked, -470, 0, 120, 120).gameObject;
            list.closeUserModelsButton = button(bar2, "CloseUserModelsButton", list.OnCloseUserModelsButtonClicked, 470, 0, 120, 120).gameObject;
        }

        private static void wireCrossReferences()
        {
            Component[] components =
            {
                LoadingDialog, HomeDialog, HomeDialog.dailyGiftsPanel, DevDialog, PainterManager, PainterUI, WorldUI,
                WorldUI.modelsPanel, categoriesPanel, modelsListPanel, itemPanel
            };
            foreach (Component component in components)
            {
                VoxelPlayer.Build.FillNullFields(component);
            }
        }

        private static void localized(Transform parent, string key)
        {
            add<TextLocalized>(label(parent, "Label", key, 0, 0, 280, 80).gameObject);
        }

        private static ToggleButton toggleButton(GameObject gameObject, string spriteName, UnityAction click, UnityAction longClick)
        {
            ToggleButton result = add<ToggleButton>(gameObject);
            result.normalSprite = sprite(spriteName);
            result.selectedSprite = sprite(spriteName + "Selected");
            gameObject.GetComponent<Image>().sprite = result.normalSprite;
            result.clickEvent = new UnityEvent();
            result.clickEvent.AddPersistentListener(click);
            result.longClickEvent = new UnityEvent();
            result.longClickEvent.AddPersistentListener(longClick);
            return result;
        }

        private static Slider slider(Transform parent, string name, float min, float max, float y, UnityAction changed)
        {
            return place(VoxelPlayer.Build.Slider(parent, name, min, max, changed), 0, y, 800, 60);
        }

        private static Dropdown dropdown(Transform parent, string name, float x, string[] options, UnityAction changed)
        {
            Dropdown result = place(VoxelPlayer.Build.Dropdown(parent, name, changed), x, 120, 500, 100);
            foreach (string option in options)
            {
                result.options.Add(new Dropdown.OptionData(option));
            }
            result.RefreshShownValue();
            return result;
        }

        private static ScrollRect scroll(Transform parent, string name, float x, float y, float width, float height, int columns, out RectTransform content)
        {
            ScrollRect result = VoxelPlayer.Build.Scroll(parent, name, x, y, width, height, out content);
            if (columns > 0)
            {
                VoxelPlayer.Build.Grid(content.gameObject, columns).cellSize = new Vector2(300, 300);
            }
            return result;
        }

        private static GameObject panel(Transform parent, string name, float x = 0, float y = 0, float width = 1080, float height = 1920)
        {
            return VoxelPlayer.Build.Ui(name, parent, x, y, width, height);
        }

        private static T place<T>(T component, float x, float y, float width, float height) where T : Component
        {
            return VoxelPlayer.Build.Place(component, x, y, width, height);
        }

        private static Button button(Transform parent, string name, UnityAction onClick, float x, float y, float width, float height, string spriteName = null)
        {
            Button result = place(VoxelPlayer.Build.Button(parent, name, onClick), x, y, width, height);
            result.GetComponent<Image>().sprite = sprite(spriteName ?? name);
            return result;
        }

        private static Text label(Transform parent, string name, string text, float x, float y, float width = 600, float height = 80)
        {
            return place(VoxelPlayer.Build.Text(parent, name, text), x, y, width, height);
        }

        private static Image image(Transform parent, string name, float x, float y, float width, float height, string spriteName = null)
        {
            Image result = place(VoxelPlayer.Build.Image(parent, name), x, y, width, height);
            if (spriteName != null)
            {
                result.sprite = sprite(spriteName);
            }
            return result;
        }

        private static Sprite sprite(string name)
        {
            return VoxelPlayer.Build.Sprite(name);
        }

        private static GameObject uiPrefab(string name, float width, float height)
        {
            GameObject prefab = VoxelPlayer.Build.Prefab(name);
            ((RectTransform)prefab.transform).sizeDelta = new Vector2(width, height);
            return prefab;
        }

        private static GameObject makeModelItem()
        {
            GameObject prefab = uiPrefab("ModelItem", 220, 220);
            HomeModelItem item = add<HomeModelItem>(prefab);
            Transform mainPanel = panel(prefab.transform, "MainPanel", 0, 0, 220, 220).transform;
            item.mainPanel = mainPanel.gameObject;
            item.bgImage = image(mainPanel, "Bg", 0, 0, 220, 220);
            item.modelImage = image(mainPanel, "Model", 0, 0, 200, 200);
            item.modelImage.sprite = null;
            item.addToWorldButton = button(mainPanel, "AddToWorldButton", item.OnAddToWorldButtonClicked, 80, -80, 60, 60).gameObject;
            item.newIconImage = image(mainPanel, "NewIcon", -80, 80, 60, 40, "New").gameObject;
            item.freeIconImage = image(mainPanel, "FreeIcon", 80, 80, 60, 40, "Free").gameObject;
            item.freeAdIconImage = image(mainPanel, "FreeAdIcon", 80, 80, 60, 40, "FreeAd").gameObject;
            item.premiumIconImage = image(mainPanel, "PremiumIcon", 80, 80, 60, 40, "Premium");
            item.typeIconImage = image(mainPanel, "TypeIcon", -80, -80, 50, 50);
            item.waterIcon = sprite("WaterIcon");
            item.cloudIcon = sprite("CloudIcon");
            return prefab;
        }

        private static GameObject makeCategoryItem()
        {
            GameObject prefab = uiPrefab("CategoryItem", 1040, 560);
            CategoryItem item = add<CategoryItem>(prefab);
            Transform mainPanel = panel(prefab.transform, "MainPanel", 0, 0, 1040, 560).transform;
            item.mainPanel = mainPanel.gameObject;
            item.nameBgImage = image(mainPanel, "NameBg", -250, 240, 500, 80);
            item.nameText = label(item.nameBgImage.transform, "Name", "", 0, 0, 480, 70);
            button(mainPanel, "SeeAllButton", item.OnSeeAllButtonClicked, 400, 240, 200, 80);
            GameObject models = panel(mainPanel, "Models", 0, -40, 1040, 460);
            VoxelPlayer.Build.Grid(models, 3).cellSize = new Vector2(220, 220);
            item.modelsPanel = models.transform;
            item.itemPrefab = ModelItemPrefab;
            return prefab;
        }

        private static GameObject makeWorldModelItem()
        {
            GameObject prefab = uiPrefab("WorldModelItem", 200, 200);
            WorldModelsPanelItem item = add<WorldModelsPanelItem>(prefab);
            add<Image>(prefab).sprite = VoxelPlayer.Build.BlankSprite;
            add<Button>(prefab).onClick.AddPersistentListener(item.OnClick);
            Transform mainPanel = panel(prefab.transform, "MainPanel", 0, 0, 200, 200).transform;
            item.mainPanel = mainPanel.gameObject;
            item.bgImage = image(mainPanel, "Bg", 0, 0, 200, 200);
            item.modelImage = image(mainPanel, "Model", 0, 0, 180, 180);
            return prefab;
        }

        private static GameObject makeColorButton()
        {
            GameObject prefab = uiPrefab("ColorButton", 100, 100);
            ColorButton item = add<ColorButton>(prefab);
            item.buttonFrameIcon = sprite("Frame");
            item.buttonSelectedFrameIcon = sprite("FrameSelected");
            item.eraseIcon = sprite("Erase");
            item.eraseSelectedIcon = sprite("EraseSelected");
            item.hammerIcon = sprite("Hammer");
            item.hammerSelectedIcon = sprite("HammerSelected");
            item.colorImage = image(prefab.transform, "Color", 0, 0, 90, 90);
            item.frameImage = image(prefab.transform, "Frame", 0, 0, 100, 100, "Frame");
            item.iconImage = image(prefab.transform, "Icon", 0, 0, 70, 70);
            item.buttonText = label(prefab.transform, "Text", "", 0, 0, 90, 60);
            item.buttonTMText = place(add<TextMeshProUGUI>(panel(prefab.transform, "Number", 0, 0, 90, 60)), 0, 0, 90, 60);
            item.checkMarkIcon = image(prefab.transform, "CheckMark", 0, 0, 60, 60, "CheckMark").gameObject;
            item.checkMarkIcon.SetActive(false);
            item.countText = label(item.buttonTMText.transform, "Count", "", 0, -40, 90, 30);
            return prefab;
        }

        private static GameObject makeDailyGiftItem()
        {
            GameObject prefab = uiPrefab("DailyGiftItem", 140, 180);
            HomeDailyGiftItem item = add<HomeDailyGiftItem>(prefab);
            item.image = add<Image>(prefab);
            item.image.sprite = VoxelPlayer.Build.BlankSprite;
            add<Button>(prefab).onClick.AddPersistentListener(item.OnClicked);
            item.text = label(prefab.transform, "Text", "", 0, -70, 140, 40);
            item.missedImage = image(prefab.transform, "Missed", 0, 0, 80, 80, "Missed");
            item.gotItImage = image(prefab.transform, "GotIt", 0, 0, 80, 80, "GotIt");
            return prefab;
        }

        private static GameObject makeTutorialBulletItem()
        {
            GameObject prefab = uiPrefab("Bullet", 40, 40);
            TutorialBulletItem item = add<TutorialBulletItem>(prefab);
            item.image = add<Image>(prefab);
            item.bulletSprite = sprite("Bullet");
            item.bulletActiveSprite = sprite("BulletActive");
            item.image.sprite = item.bulletSprite;
            add<Button>(prefab).onClick.AddPersistentListener(item.OnClicked);
            return prefab;
        }

        private static GameObject makeTutorialVideoPlayer()
        {
            GameObject prefab = uiPrefab("TutorialVideoPlayer", 900, 1200);
            add<VideoPlayer>(prefab);
            place(add<RawImage>(panel(prefab.transform, "Video", 0, 0, 900, 1200)), 0, 0, 900, 1200);
            add<TutorialVideoPlayer>(prefab);
            return prefab;
        }
    }
}
