/*
 * Runs the app's startup loading screen: an optional one-second splash, then a coroutine that
 * extracts bundled model files, fetches the models XML from the server, saves it over the local
 * copy and downloads any models whose files are still missing. Every path ends in loadFinished,
 * which either closes the dialog after a short progress animation or, if the panel was already
 * hidden, hands off to the categories panel. Update acts as a watchdog: each network step sets
 * currentDownloadTTL, and a step that outlasts downloadTimeout forces the finish early while the
 * work continues in the background. Reload restarts the whole sequence.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class LoadingDialog : MonoBehaviour
{
    public bool showSplashOnStartFlag;
    public Sprite splashBgSprite;
    public Sprite loadingBgSprite;
    public Image bgImage;
    public GameObject mainPanel;
    public Text loadingText;
    public GameObject playButton;
    public GameObject progressImage;
    public Image progressFullImage;

    /// <summary>
    /// Set once the watchdog in Update has forced loadFinished, so it forces at most once per
    /// Reload and loadModels keeps the progress bar hidden afterwards.
    /// </summary>
    bool forceStarted = false;
    /// <summary>
    /// True while the load coroutines still have work; close uses it to hide only the visuals and
    /// keep the object, and with it the running coroutines, active.
    /// </summary>
    bool loadingInProgress = false;
    /// <summary>
    /// Guards GameManager.OnLoadingFinished so it is called once per Reload even though
    /// loadFinished can run twice, once forced and once at the real end.
    /// </summary>
    bool loadingFinishedWasCalledFlag = false;

    float downloadTimeout = 1f; // sec
    /// <summary>
    /// Time.time deadline for the current step; -1, or any value not above 0, disarms the watchdog.
    /// Example: a request starting at Time.time 10 sets 11, and if it is still pending after 11 the
    /// dialog finishes without waiting.
    /// </summary>
    float currentDownloadTTL = -1;

    /// <summary>
    /// Creates the local folders for bundled and user models and their icons before any loading
    /// writes into them.
    /// </summary>
    void Awake()
    {
        if (!Directory.Exists(Application.persistentDataPath + "/VoxModels"))
            Directory.CreateDirectory(Application.persistentDataPath + "/VoxModels");
        if (!Directory.Exists(Application.persistentDataPath + "/VoxModels/Icons"))
            Directory.CreateDirectory(Application.persistentDataPath + "/VoxModels/Icons");
        if (!Directory.Exists(Application.persistentDataPath + "/UserModels"))
            Directory.CreateDirectory(Application.persistentDataPath + "/UserModels");
        if (!Directory.Exists(Application.persistentDataPath + "/UserModels/Icons"))
            Directory.CreateDirectory(Application.persistentDataPath + "/UserModels/Icons");
    }

    /// <summary>
    /// Puts the panel back in its initial state and restarts loading, with the ad banner hidden.
    /// </summary>
    public void Reload()
    {
        AdsManager.GetInstance().ShowBanner(false);
        playButton.SetActive(false);
        progressImage.SetActive(false);
        loadingText.gameObject.SetActive(false);
        bgImage.gameObject.SetActive(true);
        mainPanel.SetActive(true);

        // Resetting these lets the watchdog and the one-time finish notification work again on a
        // repeated Reload.
        forceStarted = false;
        downloadTimeout = 1f;
        currentDownloadTTL = -1;
        loadingFinishedWasCalledFlag = false;

        if (showSplashOnStartFlag)
        {
            bgImage.sprite = splashBgSprite;
            // Cancels any pending delayed call on this object, such as an earlier splash timer or
            // the close scheduled by loadFinished, so only this one fires.
            LeanTween.cancel(gameObject);
            LeanTween.delayedCall(gameObject, 1f, () =>
            {
                startLoading();
            });
        }
        else startLoading();
    }

    /// <summary>
    /// Switches from the splash to the loading look with an empty bar and starts the load
    /// coroutine.
    /// </summary>
    void startLoading()
    {
        loadingInProgress = true;
        bgImage.sprite = loadingBgSprite;
        loadingText.gameObject.SetActive(true);
        progressFullImage.fillAmount = 0;
        progressImage.SetActive(true);
        StartCoroutine(load());
    }
    void Start()
    {
        AdsManager.GetInstance().ShowBanner(false);
        Reload();
    }
    /// <summary>
    /// Watchdog: fires only when a deadline is set and has passed.
    /// </summary>
    private void Update()
    {
        if (!forceStarted && currentDownloadTTL > 0 && currentDownloadTTL < Time.time)
        {
            forceStarted = true;
            loadFinished();
        }
    }

    /// <summary>
    /// First pass dumps each known model's files to persistent storage, moving the bar one model at
    /// a time (3 of 12 done gives 0.25); models that fail are removed only after the loop.
    /// </summary>
    IEnumerator load()
    {
        ModelsManager.GetInstance().Init();

        int i = 0;
        loadingText.text = LocalizationManager.Get("Initializing...");
        List<ModelsManager.Model> modelsList = ModelsManager.GetInstance().GetModelsList();
        List<ModelsManager.Model> models2RemoveList = new List<ModelsManager.Model>();
        foreach (ModelsManager.Model m in modelsList)
        {
            if (!m.DumpFilesToPeristent())
            {
                models2RemoveList.Add(m);
            }
            ++i;
            progressFullImage.fillAmount = (float)i/(float)(modelsList.Count);
        }
        foreach (ModelsManager.Model m in models2RemoveList)
        {
            ModelsManager.GetInstance().RemoveModel(m);
        }
        loadingText.text = LocalizationManager.Get("Loading...");
        progressFullImage.fillAmount = 0;

        currentDownloadTTL = Time.time + downloadTimeout;
        string url = GameManager.GetInstance().Domain + "/ModelsV2.xml";
        WWW www = new WWW(url);
        yield return www;
        // On a request error or an XML that fails validation, loading ends with the data already
        // on disk.
        if (string.IsNullOrEmpty(www.error))
        {
            if (ModelsManager.GetInstance().IsValidModelsXml(www.text))
            {
                // Keeps the previous XML as a backup; the old backup is deleted first because
                // File.Move throws when the destination exists.
                if(File.Exists(Application.persistentDataPath + "/Models_bk.xml"))
                    File.Delete(Application.persistentDataPath + "/Models_bk.xml");
                if (File.Exists(Application.persistentDataPath + "/Models.xml"))
                    File.Move(Application.persistentDataPath + "/Models.xml", Application.persistentDataPath + "/Models_bk.xml");
                StreamWriter w = new StreamWriter(Application.persistentDataPath + "/Models.xml");
                w.Write(www.text);
                w.Close();
                loadModels();
            }
            else
            {
                Debug.Log("Invalid models XML loaded from " + url + " (" + www.text + ")");
                DevDialog.GetInstance().AddTextLine("Invalid models XML loaded from " + url);
                loadingInProgress = false;
                loadFinished();
            }
        }
        else
        {
            Debug.Log("Failed to load " + url + " (" + www.error + ")");
            DevDialog.GetInstance().AddTextLine("Failed to load " + url + " (" + www.error + ")");
            loadingInProgress = false;
            loadFinished();
        }
    }

    public void OnPlayButtonClicked()
    {
        close();
    }

    /// <summary>
    /// Runs ModelsManager.Init again after the new XML is written, collects each model whose files
    /// cannot be dumped locally, plus today's daily model when it also lacks files, and downloads
    /// them, or finishes at once if none is missing.
    /// </summary>
    void loadModels()
    {
        currentDownloadTTL = Time.time + downloadTimeout;

        // Once the watchdog has forced the finish the dialog is already closing, so the bar is not
        // shown again.
        if (!forceStarted) {
            progressImage.SetActive(true);
        }
        progressFullImage.fillAmount = 0;
        ModelsManager.GetInstance().Init();

        List<ModelsManager.Model> modelsList = ModelsManager.GetInstance().GetModelsList();
        List<ModelsManager.Model> model2DownloadList = new List<ModelsManager.Model>();
        foreach (ModelsManager.Model m in modelsList)
        {
            if (!m.DumpFilesToPeristent())
            {
                model2DownloadList.Add(m);
            }
        }
        // The daily model is chosen from today's date as yyyy/MM/dd and the whole days elapsed
        // since HomeDailyGiftsPanel.AppStartDate.
        ModelsManager.Model dailyModel = ModelsManager.GetInstance().GetDailyModel(System.DateTime.Now.ToString("yyyy/MM/dd"), (System.DateTime.Now - HomeDailyGiftsPanel.AppStartDate).Days);
        if (dailyModel != null && !dailyModel.DumpFilesToPeristent())
        {
            model2DownloadList.Add(dailyModel);
        }
        if (model2DownloadList.Count > 0)
        {
            StartCoroutine(downloadModels(model2DownloadList));
        }
        else
        {
            loadingInProgress = false;
            progressFullImage.fillAmount = 0;
            loadFinished();
        }
    }

    /// <summary>
    /// Downloads the models one after another; the deadline is reset before each, so the timeout
    /// applies per model, not to the whole batch. A failed model is removed from ModelsManager and
    /// the bar still advances, e.g. 2 of 4 gives 0.5.
    /// </summary>
    IEnumerator downloadModels(List<ModelsManager.Model> models2Download)
    {
        int i = 0;
        foreach (ModelsManager.Model m in models2Download)
        {
            Debug.Log("downloadModel: " + m.name);
            currentDownloadTTL = Time.time + downloadTimeout;
            yield return m.Download();
            if (m.downloadFailedFlag)
            {
                Debug.Log("Failed to download " + m.name + " model (" + m.srcFileName + "), removing " + m.id + " from models list");
                DevDialog.GetInstance().AddTextLine("Failed to download " + m.name + " model (" + m.srcFileName + "), removing it from models list");
                ModelsManager.GetInstance().RemoveModel(m);
            }
            ++i;
            progressFullImage.fillAmount = (float)i / (float)models2Download.Count;
        }
        loadingInProgress = false;
        loadFinished();
    }

    /// <summary>
    /// Shared end of every loading path: clearing the deadline disarms the watchdog, and categories
    /// are rebuilt from the current model set.
    /// </summary>
    void loadFinished()
    {
        currentDownloadTTL = -1;
        ModelsManager.GetInstance().InitCategories();
        // The main panel is hidden only when close ran while loading was still in progress; this
        // later call then notifies the categories panel and deactivates the dialog.
        if (!mainPanel.activeInHierarchy)
        {
            WorldCategoriesPanel.GetInstance().OnModelsXmlLoaded();
            gameObject.SetActive(false);
        }
        else
        {
            if (!loadingFinishedWasCalledFlag)
            {
                loadingFinishedWasCalledFlag = true;
                GameManager.GetInstance().OnLoadingFinished();
            }
            // Fills the bar to full over 1.25 s after a 0.25 s delay, so it completes just as the
            // close below fires at 1.5 s.
            if (progressFullImage.fillAmount < 1)
            {
                LeanTween.cancel(progressFullImage.gameObject);
                LeanTween.value(progressFullImage.gameObject, progressFullImage.fillAmount, 1, 1.25f)
                    .setOnUpdate((float v) => { progressFullImage.fillAmount = v; })
                    .setDelay(0.25f);
            }
            // A second call while the panel still shows replaces the pending close, so it runs once.
            LeanTween.cancel(gameObject);
            LeanTween.delayedCall(gameObject, 1.5f, () =>
            {
                loadingText.gameObject.SetActive(false);
                progressImage.SetActive(false);
                OnPlayButtonClicked();
            });
        }
    }

    /// <summary>
    /// While loading is still running only the visuals are hidden, since deactivating the object
    /// would stop its coroutines; the later loadFinished deactivates it. GameManager is told of the
    /// close either way.
    /// </summary>
    void close()
    {
        if (loadingInProgress)
        {
            bgImage.gameObject.SetActive(false);
            mainPanel.SetActive(false);
        }
        else gameObject.SetActive(false);
        GameManager.GetInstance().OnLoadingDialogClosed();
    }
}
