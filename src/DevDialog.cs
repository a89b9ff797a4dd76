/*
 * Holds developer tools: server choice, language override, debug counters, and buttons that change
 * user data, ads, tutorials and models. SetServerDomain picks a server id from startup flags or
 * saved preferences, sets GameManager's domain and, in dev builds, the language override. Changing
 * the server saves the choice, deletes the cached model lists and files, and reloads the models
 * and the category panel. The singleton is set in the constructor.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.IO;

public class DevDialog : MonoBehaviour
{
    // Singleton instance.
    private static DevDialog instance = null;

    /// <summary>
    /// Starts at 2, the production case in SetServerDomain; Awake copies it into the dropdown.
    /// </summary>
    private int serverId = 2;
    public Text serverNameText;
    public string serverName;
    /// <summary>
    /// In the code shown, only OnPaintAllModelsButtonClicked sets this.
    /// </summary>
    public bool markModelsAsPainted = false;
    public Text text;
    public Text finishedModelsCountText;
    public Text paintedVoxelsCountText;
    public Text subButtonText;
    public Dropdown serverDropdown;
    public Dropdown languageDropdown;
    public Toggle showIslandProgressToggle;

    public static DevDialog GetInstance()
    {
        return instance;
    }

    /// <summary>
    /// Registered in the constructor, so the instance exists before Awake. A later copy leaves the
    /// instance alone and is destroyed in its Awake, since a constructor may not destroy.
    /// </summary>
    public DevDialog()
    {
        if (null != instance)
        {
            Debug.Log("Only one instance of DevDialog is allowed!");
            return;
        }
        instance = this;
    }

    public void SetServerDomain()
    {
        // A forced dev server comes first; other non-dev builds always use 2; only dev builds read
        // the saved ServerId, which defaults to 2.
        if (GameManager.GetInstance().ForceDevServerOnStartup)
        {
            serverId = 0;
        }
        else if (!GameManager.GetInstance().DevBuild)
        {
            serverId = 2;
        }
        else
        {
            serverId = PlayerPrefs.GetInt("ServerId", 2);
        }
        string domain;
        switch (serverId)
        {
            case 0:
                serverName = "Dev Server";
                domain = PlayerPrefs.GetString("DevServerDomain", "http://203.0.113.10:7789/VoxelBlast");
                break;
            case 1:
                serverName = "Test Server";
                domain = "https://voxel-test.example";
                break;
            case 2:
                serverName = "Production Server";
                domain = "https://voxel.example";
                break;
            // Any other saved id gets the same settings as the dev server.
            default:
                Debug.Log("Invalid serverId " + serverId + ", fallback to Dev Server");
                serverName = "Dev Server";
                domain = PlayerPrefs.GetString("DevServerDomain", "http://203.0.113.10:7789/VoxelBlast");
                break;
        }
        serverNameText.text = serverName;
        GameManager.GetInstance().Domain = domain;

        if (GameManager.GetInstance().DevBuild)
        {
            // Index 0 means no override; any other index uses that dropdown option's text as the
            // language.
            languageDropdown.value = PlayerPrefs.GetInt("LanguageOverride", 0);
            if (0 == languageDropdown.value)
            {
                GameManager.GetInstance().LocalizationLanguageOverride = string.Empty;
            }
            else
            {
                GameManager.GetInstance().LocalizationLanguageOverride = languageDropdown.options[languageDropdown.value].text;
            }
        }
    }

    private void Awake()
    {
        if (this != instance)
        {
            Destroy(gameObject);
            return;
        }
        // Setting the value fires OnServerChanged, which returns early because the ids match, so
        // no data is deleted here.
        serverDropdown.value = serverId;
    }

    public void AddTextLine(string str)
    {
        if (GameManager.GetInstance().DevBuild)
        {
            // Appends only in dev builds, so other builds keep an empty log.
            text.text += str + "\n";
        }
    }

    public void Open()
    {
        finishedModelsCountText.text = "Finished Models: " + UserData.GetInstance().finishedModelsCount;
        paintedVoxelsCountText.text = "Painted Voxels: " + UserData.GetInstance().paintedVoxelsCount;
        gameObject.SetActive(true);
        subButtonText.text = "Subscription " + (UserData.GetInstance().IsSubscribed() ? "On" : "Off");
    }

    public void OnSubButtonClicked()
    {
        if (UserData.GetInstance().IsSubscribed())
        {
            UserData.GetInstance().ResetSubscription();
        }
        else
        {
            // Toggles the subscription, turning it on with argument 7, then refreshes premium
            // icons and the world UI to match.
            UserData.GetInstance().OnSubscriptionPurchased(7);
        }
        WorldCategoriesPanel.GetInstance().UpdatePremiumIcons();
        WorldManager.GetInstance().worldUI.Show(true);
        subButtonText.text = "Subscription " + (UserData.GetInstance().IsSubscribed() ? "On" : "Off");
    }

    public void OnColorBoosterButtonClicked()
    {
        // Raises the cap to 50 before adding 10 boosters.
        UserData.GetInstance().MaxColorBoosters = 50;
        UserData.GetInstance().colorBoostersCount += 10;
        UtilsUnity.ShowMessageDialog("ColorBoosterCount = " + UserData.GetInstance().colorBoostersCount);
    }

    public void OnResetAdsButtonClicked()
    {
        OnCloseButtonClicked();
        AdsDataManager.GetInstance().ResetViewsData();
    }

    public void OnResetTutorialsButtonClicked()
    {
        OnCloseButtonClicked();
        TutorialsManager.GetInstance().ResetTutorials();
    }

    public void OnReloadModelsButtonClicked()
    {
        OnCloseButtonClicked();
        // Same reload order as a server change, without deleting cached files.
        ModelsManager.GetInstance().Init();
        WorldCategoriesPanel.GetInstance().Init();
        GameManager.GetInstance().loadingDialog.gameObject.SetActive(true);
        GameManager.GetInstance().loadingDialog.Reload();
    }

    public void OnToggleFPSButtonClicked()
    {
        OnCloseButtonClicked();
        foreach (FPSDisplay fpsDisplay in GameManager.GetInstance().fpsDisplays)
        {
            fpsDisplay.enabled = !fpsDisplay.enabled;
        }
    }

    public void OnPaintAllModelsButtonClicked()
    {
        markModelsAsPainted = true;
        List<ModelsManager.Model> modelsList = ModelsManager.GetInstance().GetModelsList();
        foreach (ModelsManager.Model model in modelsList)
        {
            // Sets colorIt on every model in the list.
            model.colorIt = true;
        }
        OnCloseButtonClicked();
    }

    public void OnStressTestWorld100ButtonClicked()
    {
        OnCloseButtonClicked();
        GameManager.GetInstance().ShowWorldForStressTest();
        WorldManager.GetInstance().StressTest(100);
    }

    public void OnStressTestWorld50ButtonClicked()
    {
        OnCloseButtonClicked();
        GameManager.GetInstance().ShowWorldForStressTest();
        WorldManager.GetInstance().StressTest(50);
    }

    public void OnServerChanged()
    {
        // Returns early when the dropdown already shows the current server, including when Awake
        // sets it.
        if (serverId == serverDropdown.value)
        {
            return;
        }

        // Hide dropdown list.
        Destroy(serverDropdown.GetComponentInChildren<Canvas>().gameObject);

        serverId = serverDropdown.value;
        // Saved before SetServerDomain because in dev builds that method reads ServerId back from
        // preferences.
        PlayerPrefs.SetInt("ServerId", serverId);
        SetServerDomain();

        // Delete ModelsList.
        if (File.Exists(Application.persistentDataPath + "/Models.xml"))
        {
            File.Delete(Application.persistentDataPath + "/Models.xml");
        }
        if (File.Exists(Application.persistentDataPath + "/Models_bk.xml"))
        {
            File.Delete(Application.persistentDataPath + "/Models_bk.xml");
        }

        // Delete cache and user files.
        UtilsUnity.DeleteFilesInFolder(Application.persistentDataPath + "/VoxModels/Icons");
        UtilsUnity.DeleteFilesInFolder(Application.persistentDataPath + "/VoxModels");
        UtilsUnity.DeleteFilesInFolder(Application.persistentDataPath + "/UserModels/Icons");
        UtilsUnity.DeleteFilesInFolder(Application.persistentDataPath + "/UserModels");

        // Reload everything.
        ModelsManager.GetInstance().Init();
        WorldCategoriesPanel.GetInstance().Init();
        GameManager.GetInstance().loadingDialog.gameObject.SetActive(true);
        GameManager.GetInstance().loadingDialog.Reload();

        OnCloseButtonClicked();
    }

    public void OnLanguageChanged()
    {
        // Saves only a changed index; SetServerDomain applies it the next time it runs, which is
        // why the message asks for a restart.
        if (PlayerPrefs.GetInt("LanguageOverride", 0) != languageDropdown.value)
        {
            PlayerPrefs.SetInt("LanguageOverride", languageDropdown.value);
            UtilsUnity.ShowMessageDialog("Please Exit, kill and restart the game.");
        }
    }

    public void OnShowIslandProgressToggleChanged()
    {
        WorldManager.GetInstance().ShowProgressOnItems(showIslandProgressToggle.isOn);
    }

    public void OnCloseButtonClicked()
    {
        // Closing only deactivates the object; the singleton and its fields stay for the next
        // Open.
        gameObject.SetActive(false);
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            OnCloseButtonClicked();
        }
    }
}
