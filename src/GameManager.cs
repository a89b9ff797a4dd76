/*
 * Coordinates the scene as its one allowed instance. Awake sets up dev-only features,
 * localization, frame rate and player prefs, then starts the loading dialog. Loading callbacks
 * hand control to the world view. The Show methods switch between the home dialog, painter and
 * world, recording the choice so ShowCurrentDialog can hide or reshow it. A resume after five or
 * more minutes closes popups, reloads user data and reruns loading, and Update refills the color
 * booster once a minute.
 */
using DevToDev.Analytics;
using System;
using UnityEngine;

public class GameManager : MonoBehaviour
{
    public string Domain = "http://203.0.113.80:7789/VoxelBlast";
    public string appVersion = "1.0";
    public string AppName = "VoxelBlast";
    public bool DevBuild = true; // build additional stuff for DEV purposes
    public bool EnableLocalization = true;
    public string LocalizationLanguageOverride = string.Empty; // ISO 639-1
    public bool ForceDevServerOnStartup;
    public FPSDisplay[] fpsDisplays;
    public LoadingDialog loadingDialog;
    public HomeDialog homeDialog;

    private enum Dialog { Home, Painter, World }
    private Dialog currentDialog;

    public static GameManager GetInstance()
    {
        return instance;
    }

    private void Awake()
    {
        // A second GameManager destroys its own game object and returns before any setup, so the
        // first instance stays in use.
        if (null != GameManager.instance)
        {
            Debug.Log("Only one instance of GameManager is allowed!");
            Destroy(gameObject);
            return;
        }

        GameManager.instance = this;

        DevDialog.GetInstance().SetServerDomain();

        foreach (FPSDisplay fpsDisplay in this.fpsDisplays)
        {
            fpsDisplay.enabled = this.DevBuild;
        }

        // The language override applies only in dev builds; other builds always pass an empty
        // string.
        LocalizationManager.GetInstance().Init(this.EnableLocalization, this.DevBuild ? this.LocalizationLanguageOverride : string.Empty);

        loadingDialog.gameObject.SetActive(true);
        Application.targetFrameRate = 60;
        ZPlayerPrefs.Initialize( "YOUR_PLAYER_PREFS_KEY", "YOUR_PLAYER_PREFS_SALT" );

        lastColorBoosterRefillCheckTime = Time.time;

        UserData.GetInstance().Init();
    }

    /// <summary>
    /// Set when the object is created, so a resume or Escape press within five minutes of startup
    /// does not trigger a reload.
    /// </summary>
    DateTime lastPauseTime = DateTime.Now;
    void OnApplicationPause( bool paused )
    {
        if (paused)
        {
            lastPauseTime = DateTime.Now;
        }
        else //restart from the loading screen after a long pause ...
        {
            // A pause of 4.9 minutes resumes in place. A pause of 5.0 minutes or more closes open
            // purchase and ad popups, reloads user data and reruns the loading dialog.
            if( ( DateTime.Now - lastPauseTime ).TotalMinutes >= 5 )
            {
                if (null != PurchaseDialog.GetInstance()) //might be opened
                {
					PurchaseDialog.GetInstance().Destroy();
                }
                if (null != AdModelPopupDialog.GetInstance()) //might be opened
                {
                    AdModelPopupDialog.GetInstance().Destroy();
                }
                UserData.GetInstance().Init(); //always reload userData (persistent ints etc.) ...
                loadingDialog.gameObject.SetActive(true);
                loadingDialog.Reload();
            }
        }
    }

    public void OnLoadingFinished()
    {
        BOManager.GetInstance().OnAppLoaded();
		WorldManager.GetInstance().Init();
        ShowWorld();
    }

    public void OnLoadingDialogClosed()
    {
        AdsManager.GetInstance().EnableAutoPopupAds(true);

        // The permission request runs only while the flag is still set. Clearing it first keeps
        // later closes of the loading dialog from asking again.
        if (UserData.GetInstance().firstRunFlagForHomeDialog)
        {
            UserData.GetInstance().firstRunFlagForHomeDialog = false;
            NotificationsManager.GetInstance().RequestPushNotificationsPermission("DON'T MISS ANOTHER\nFREE GIFT!", "allow push notifications\nso we can let you know\nwhen a free gift\nis available");
        }

        WorldCategoriesPanel.GetInstance().OnLoadingDialogClosed();
    }

	// Use this for initialization
	void Start()
    {
        AdsManager.GetInstance().Init();
    }

    public void ShowWorldForStressTest()
    {
        currentDialog = Dialog.World;
        ShowWorld(null,true);
    }

    public void ShowWorld()
    {
        currentDialog = Dialog.World;
        ShowWorld(null, false);
    }

    /// <summary>
    /// In stress-test mode the world is shown without loading a model. Otherwise newModel, even
    /// when null, is passed to Load. The painter is hidden either way.
    /// </summary>
    public void ShowWorld( ModelsManager.Model newModel = null,bool forStressTest = false )
    {
        currentDialog = Dialog.World;
        WorldManager.GetInstance().Show( true );
        if (!forStressTest)
        {
			WorldManager.GetInstance().Load(newModel);
		}
		PainterManager.GetInstance().Show( false, false );
    }

    public void ShowPainter(ModelsManager.Model model = null)
    {
        currentDialog = Dialog.Painter;

        PainterManager.GetInstance().Show(true, false);
        WorldManager.GetInstance().Show(false);

        if (null != model)
        {
            PainterManager.GetInstance().LoadModelItem(model);
        }
    }

    public void ShowHomeDialog()
    {
        currentDialog = Dialog.Home;

		// Before its first activation there is no instance to call Init and Show on.
		if( null == HomeDialog.GetInstance() )
        {
            homeDialog.gameObject.SetActive(true);
        }
        // Init comes first, as Show switches to the My models tab while the models grid is empty.
        HomeDialog.GetInstance().Init();
        HomeDialog.GetInstance().Show(true);

        WorldManager.GetInstance().Show(false);
        PainterManager.GetInstance().Show(false, false);
    }

    /// <summary>
    /// Acts on whichever view the last Show call recorded, so callers can hide and restore it
    /// without knowing which one it is. Here the painter gets true as its second argument.
    /// </summary>
    public void ShowCurrentDialog( bool show )
    {
        switch (currentDialog)
        {
            case Dialog.Home: HomeDialog.GetInstance().Show(show); break;
            case Dialog.Painter: PainterManager.GetInstance().Show(show, true); break;
            case Dialog.World: WorldManager.GetInstance().Show(show); break;
        }
    }

    static GameManager instance = null;
    private float lastColorBoosterRefillCheckTime;

    // Update is called once per frame
    void Update()
    {
        // In dev builds, Escape simulates a resume. It reloads only if at least five minutes have
        // passed since the last pause or since startup.
        if (this.DevBuild && Input.GetKeyDown(KeyCode.Escape))
        {
            OnApplicationPause(false);
        }

        //refill player's color booster every minute if empty ...
        if ( Time.time - lastColorBoosterRefillCheckTime >= 60.0f ) // 1 min = 60 s
        {
            // Resetting to the current time rather than adding 60 s means a slow frame pushes
            // later checks back instead of catching up.
            lastColorBoosterRefillCheckTime = Time.time;
            UserData.GetInstance().HandleColorBoosterRefill();
        }
    }
}
