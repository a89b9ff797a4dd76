// Does the Unity host's part: the dialog prefabs the game loads with Resources.Load("UI/..."), built in code as the prefab files would hold them.
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace VoxelPlayer
{
    public static class DialogPrefabs
    {
        public static void Register()
        {
            messageDialog();
            shareDialog();
            purchaseDialog();
            adsOrPurchaseDialog();
            adModelPopupDialog();
            adDialog();
            tutorialDialog();
            popupText();
            progressDialog();
            fbShareSuccessDialog();
            selectUserModelDialog();
        }

        // A prefab root with its own full-screen canvas at the screen centre.
        private static GameObject canvasPrefab(string name)
        {
            GameObject root = Build.Prefab(name);
            // Unity centres a root overlay canvas on the screen itself. Nothing does that here, so
            // the root is placed by hand.
            root.transform.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
            root.AddComponent<Canvas>();
            return root;
        }

        // A dialog prefab root: a canvas prefab with a background panel.
        private static GameObject dialog(string name)
        {
            GameObject root = canvasPrefab(name);
            root.AddComponent<CanvasScaler>();
            Image background = Build.Image(root.transform, "Background");
            background.rectTransform.sizeDelta = new Vector2(Screen.width, Screen.height);
            background.color = new Color(0, 0, 0, 0.5f);
            return root;
        }

        private static void register(GameObject prefab, Component component)
        {
            Build.FillNullFields(component);
            EngineHost.RegisterPrefab("UI/" + prefab.name, prefab);
        }

        private static Button button(Transform parent, string name, string label, float x, float y, UnityAction onClick)
        {
            Button result = Build.Place(Build.Button(parent, name, onClick), x, y, 300, 120);
            Build.Place(Build.Text(result.transform, "Text", label), 0, 0, 300, 120);
            return result;
        }

        private static Text text(Transform parent, string name, float y, float height = 120)
        {
            return Build.Place(Build.Text(parent, name), 0, y, 900, height);
        }

        private static Image image(Transform parent, string name, float x, float y, float size)
        {
            return Build.Place(Build.Image(parent, name), x, y, size, size);
        }

        private static void messageDialog()
        {
            GameObject root = dialog("MessageDialog");
            MessageDialog component = root.AddComponent<MessageDialog>();
            Transform panel = Build.Place(Build.Image(root.transform, "Panel"), 0, 0, 900, 700).transform;
            component.titleText = text(panel, "TitleText", 150, 300);
            component.yesButton = button(panel, "YesButton", "YES", -200, -200, component.OnYesButtonClicked);
            component.yesButtonText = component.yesButton.GetComponentInChildren<Text>();
            component.noButton = button(panel, "NoButton", "NO", 200, -200, component.OnCloseButtonClicked);
            component.noButtonText = component.noButton.GetComponentInChildren<Text>();
            register(root, component);
        }

        private static void shareDialog()
        {
            GameObject root = dialog("ShareDialog");
            ShareDialog component = root.AddComponent<ShareDialog>();
            component.titleText = text(root.transform, "TitleText", 800);
            component.image = image(root.transform, "Image", 0, 200, 800);
            component.worldButton = button(root.transform, "WorldButton", "WORLD", 0, -350, component.OnWorldButtonClicked).gameObject;
            button(root.transform, "SaveButton", "SAVE", -350, -550, component.OnSaveButtonClicked);
            button(root.transform, "ShareButton", "SHARE", 0, -550, component.OnShareInstagramButtonClicked);
            component.shareFacebookButton = button(root.transform, "ShareFacebookButton", "FACEBOOK", 350, -550, component.OnShareFacebookButtonClicked);
            component.shareFacebookButtonImage = component.shareFacebookButton.GetComponent<Image>();
            component.facebookNormalShareIcon = Build.Sprite("FacebookShareIcon");
            component.facebook3DShareIcon = Build.Sprite("Facebook3DShareIcon");
            button(root.transform, "CloseButton", "X", 420, 860, component.OnCloseButtonClicked);
            register(root, component);
        }

        private static void purchaseDialog()
        {
            GameObject root = dialog("PurchaseDialog");
            PurchaseDialog component = root.AddComponent<PurchaseDialog>();
            component.voxelModelUIPrefab = MainScene.Prefab("VoxelModelUI");
            component.logoImage = image(root.transform, "LogoImage", 0, 650, 400);
            component.titleText = text(root.transform, "TitleText", 380, 160);
            component.descText = text(root.transform, "DescText", 220, 160);
            component.scrollRect = Build.Scroll(root.transform, "InfoScroll", 0, -150, 1000, 1500, out RectTransform content);
            Build.Place(component.scrollRect.viewport, 0, -375, 1000, 750);
            Build.Place(content, 0, 0, 1000, 1600);
            component.viewport = component.scrollRect.viewport;
            component.content = content;
            component.scrollRect.onValueChanged.AddPersistentListener(component.OnScrollRectValueChanged);
            GameObject infoObject = Build.Ui("InfoText", content, 0, 0, 1000, 1600);
            component.infoText = infoObject.AddComponent<TextMeshProUGUI>();
            component.arrowUp = image(root.transform, "ArrowUp", 0, 120, 60).gameObject;
            component.arrowDown = image(root.transform, "ArrowDown", 0, -420, 60).gameObject;
            component.actionPanel = Build.Ui("ActionPanel", root.transform, 0, -650, 1000, 400).GetComponent<RectTransform>();
            button(component.actionPanel, "WeekButton", "WEEK", -330, 80, component.OnWeekButtonClicked);
            button(component.actionPanel, "MonthButton", "MONTH", 0, 80, component.OnMonthButtonClicked);
            button(component.actionPanel, "YearButton", "YEAR", 330, 80, component.OnYearButtonClicked);
            button(component.actionPanel, "RestoreButton", "RESTORE", 0, -100, component.OnRestoreButtonClicked);
            button(root.transform, "CloseButton", "X", 420, 860, component.OnCloseButtonClicked);
            register(root, component);
        }

        private static void adsOrPurchaseDialog()
        {
            GameObject root = dialog("AdsOrPurchaseDialog");
            AdsOrPurchaseDialog component = root.AddComponent<AdsOrPurchaseDialog>();
            Transform panel = Build.Place(Build.Image(root.transform, "Panel"), 0, 0, 900, 1200).transform;
            component.logoImage = image(panel, "LogoImage", 0, 380, 300);
            component.titleText = text(panel, "TitleText", 160);
            component.descText = text(panel, "DescText", 0, 200);
            component.purchaseButton = button(panel, "PurchaseButton", "PREMIUM", 0, -340, component.OnPurchaseButtonClicked).gameObject;
            component.adButton = button(panel, "AdButton", "WATCH", 0, -170, component.OnAdButtonClicked).GetComponent<RectTransform>();
            button(panel, "CloseButton", "X", 380, 530, component.OnCloseButtonClicked);
            register(root, component);
        }

        private static void adModelPopupDialog()
        {
            GameObject root = dialog("AdModelPopupDialog");
            AdModelPopupDialog component = root.AddComponent<AdModelPopupDialog>();
            component.voxelModelUIPrefab = MainScene.Prefab("VoxelModelUI");
            component.panelImage = Build.Place(Build.Image(root.transform, "PanelImage"), 0, 0, 900, 1400);
            component.logoImage = image(component.panelImage.transform, "LogoImage", 0, 350, 400);
            component.actionPanel = Build.Ui("ActionPanel", component.panelImage.transform, 0, -300, 900, 500).GetComponent<RectTransform>();
            button(component.actionPanel, "AdButton", "WATCH", 0, 100, component.OnAdButtonClicked);
            button(component.actionPanel, "PurchaseButton", "PREMIUM", 0, -80, component.OnPurchaseButtonClicked);
            button(component.panelImage.transform, "CloseButton", "X", 380, 630, component.OnCloseButtonClicked);
            register(root, component);
        }

        private static void adDialog()
        {
            GameObject root = dialog("AdDialog");
            AdDialog component = root.AddComponent<AdDialog>();
            GameObject cameraObject = Build.Node("AdCamera", root.transform);
            component.adCamera = cameraObject.AddComponent<Camera>();
            component.adImage = Build.Place(Build.Image(root.transform, "AdImage"), 0, 0, 1000, 1600);
            component.adImage.gameObject.AddComponent<Button>().onClick.AddPersistentListener(component.OnClick);
            component.uiPanel = Build.Ui("UiPanel", root.transform, 0, 0, Screen.width, Screen.height);
            component.closeButton = button(component.uiPanel.transform, "CloseButton", "X", 420, 860, component.OnCloseButtonClicked);
            component.countDownImage = image(component.uiPanel.transform, "CountDownImage", 420, 860, 100);
            component.countDownText = Build.Place(Build.Text(component.countDownImage.transform, "CountDownText"), 0, 0, 100, 100);
            register(root, component);
        }

        private static void tutorialDialog()
        {
            GameObject root = dialog("TutorialDialog");
            TutorialDialog component = root.AddComponent<TutorialDialog>();
            component.bulletItemPrefab = MainScene.Prefab("TutorialBulletItem");
            component.tutorialVideoPlayerPrefab = MainScene.Prefab("TutorialVideoPlayer");
            component.videosParent = Build.Ui("VideosParent", root.transform, 0, 100, 1000, 1400).transform;
            Image swipePanel = Build.Place(Build.Image(root.transform, "SwipePanel"), 0, 100, 1000, 1400);
            EventTrigger trigger = swipePanel.gameObject.AddComponent<EventTrigger>();
            trigger.triggers.Add(Build.TriggerEntry(EventTriggerType.PointerDown, component.OnMouseDown));
            component.mainPanel = Build.Ui("MainPanel", root.transform, 0, 0, Screen.width, Screen.height);
            Transform panel = component.mainPanel.transform;
            component.titleText = text(panel, "TitleText", 850);
            component.bulletsPanel = Build.Ui("BulletsPanel", panel, 0, -680, 600, 60).transform;
            component.replayButton = button(panel, "ReplayButton", "REPLAY", -250, -830, component.OnReplayButtonClicked).gameObject;
            button(panel, "CloseButton", "CLOSE", 250, -830, component.OnCloseButtonClicked);
            component.mainPanel.SetActive(false);
            register(root, component);
        }

        private static void popupText()
        {
            GameObject root = canvasPrefab("PopupText");
            PopupText component = root.AddComponent<PopupText>();
            component.canvasGroup = root.AddComponent<CanvasGroup>();
            component.panel = Build.Ui("Panel", root.transform, 0, 0, 900, 150).GetComponent<RectTransform>();
            component.text = Build.Place(Build.Text(component.panel, "Text"), 0, 0, 900, 150);
            register(root, component);
        }

        private static void progressDialog()
        {
            GameObject root = dialog("ProgressDialog");
            ProgressDialog component = root.AddComponent<ProgressDialog>();
            component.bgImage = Build.Place(Build.Image(root.transform, "BgImage"), 0, 0, 900, 900);
            component.logoImage = image(component.bgImage.transform, "LogoImage", 0, 200, 300);
            component.titleText = text(component.bgImage.transform, "TitleText", -20, 200);
            component.loadingImage = image(component.bgImage.transform, "LoadingImage", 0, -250, 150);
            button(component.bgImage.transform, "CloseButton", "X", 380, 380, component.OnCloseButtonClicked);
            register(root, component);
        }

        private static void fbShareSuccessDialog()
        {
            GameObject root = dialog("FBShareSuccessDialog");
            FBShareSuccessDialog component = root.AddComponent<FBShareSuccessDialog>();
            Transform panel = Build.Place(Build.Image(root.transform, "Panel"), 0, 0, 900, 600).transform;
            text(panel, "TitleText", 100, 200).text = "Shared successfully!";
            button(panel, "CloseButton", "OK", 0, -180, component.OnCloseButtonClicked);
            register(root, component);
        }

        private static void selectUserModelDialog()
        {
            GameObject root = dialog("SelectUserModelDialog");
            SelectUserModelDialog component = root.AddComponent<SelectUserModelDialog>();
            component.itemPrefab = MainScene.Prefab("HomeModelItem");
            component.modelsPanel = Build.Ui("ModelsPanel", root.transform, 0, -60, 1000, 1500);
            Build.Scroll(component.modelsPanel.transform, "Scroll", 0, 0, 1000, 1500, out RectTransform content);
            Build.Grid(content.gameObject, 3);
            component.modelsItemsParent = content;
            text(root.transform, "TitleText", 820).text = "Select a model";
            button(root.transform, "CloseButton", "X", 420, 860, component.OnCloseButtonClicked);
            register(root, component);
        }
    }
}
