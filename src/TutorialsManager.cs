/*
 * Singleton that shows each tutorial type at most once per player, opening a TutorialDialog with
 * the video set configured for that type in the inspector. Shown types are held in memory and
 * persisted as PlayerPrefs ints keyed "Tut" plus the enum name, which Awake reloads. StartTutorial
 * checks the enabled flag, the shown set and the configuration before marking the type shown,
 * creating the dialog from Resources and notifying two other managers. It returns true only when a
 * dialog was actually opened.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Video;

public class TutorialsManager : MonoBehaviour
{
    [Serializable]
    public class TutorialVideoInfo 
    { 
        public string title;                        //<-- название видео клипа
        public VideoClip videoClip;                 //<-- виодео клип
    }
 
    [Serializable]
    public class TutorialInfo
    {
        public TutorialVideoInfo[] videosInfo;      //<-- площадка для видео клипов
    }

    public enum Type
    {
        PaintScreen1,
        PaintScreen2,
        HammerIcon,
        ColorBooster,
        IslandScreen,
        FindColor
    }

    public bool reset;                              //<-- чекер для тестов. ставим галку и в игре очищается список показанных туториалов

    public TutorialInfo PaintScreen1;
    public TutorialInfo PaintScreen2;
    public TutorialInfo HammerIcon;
    public TutorialInfo ColorBooster;
    public TutorialInfo IslandScreen;
    public TutorialInfo FindColor;

    public bool isEnabled = true;

    /// <summary>
    /// Only the presence of a key matters; the stored value is always true.
    /// </summary>
    Dictionary<Type, bool> showedTutorials = new Dictionary<Type, bool>();

    private static TutorialsManager instance = null;

    public static TutorialsManager GetInstance()
    {
        return instance;
    }

    void Awake()
    {
        if (null != instance)
        {
            Debug.Log("Only one instance of TutorialsManager is allowed!");
            Destroy(gameObject);
            return;
        }
        instance = this;

        foreach (Type type in Enum.GetValues(typeof(Type))) 
        {
            // A stored 1 marks the type as shown; missing keys read as 0.
            if (PlayerPrefs.GetInt("Tut" + type.ToString(), 0) == 1)
            {
                showedTutorials.Add(type, true);
            }
        }
    }
    
    /// <summary>
    /// Clears both the persisted flags and the in-memory set, so every type can be shown again.
    /// </summary>
    public void ResetTutorials() 
    {
        foreach (Type type in Enum.GetValues(typeof(Type)))
        {
            PlayerPrefs.SetInt("Tut" + type.ToString(), 0);
        }

        showedTutorials.Clear();
    }
    

    public bool StartTutorial(Type type)
    {
        if (!isEnabled)
        {
            return false;
        }        

        if (showedTutorials.ContainsKey(type))                      //<-- Проверяем, показывался ли уже туториал этого типа
        {
            return false;
        }

        TutorialInfo tutorialInfo = getInfo(type);                  //<-- через getInfo определяем, какие видеоклипы нужно показать для этого типа

        // A missing or empty configuration is logged and not marked shown, so later calls keep
        // trying.
        if (null == tutorialInfo || tutorialInfo.videosInfo.Length == 0)
        {
            Debug.Log("Missing " + type.ToString() + " tutorial info!");
            return false;
        }

        // The type counts as shown as soon as the dialog is created, not when it is finished.
        showedTutorials.Add(type, true);
        PlayerPrefs.SetInt("Tut" + type.ToString(), 1);

        // Loads the prefab at UI/TutorialDialog from a Resources folder; each call creates a new
        // instance.
        TutorialDialog tutorialDialog = Instantiate(Resources.Load<GameObject>("UI/TutorialDialog")).GetComponent<TutorialDialog>();
        tutorialDialog.Init(tutorialInfo);                                                  

        BOManager.GetInstance().OnTutorialOpened(type);
        EventsManager.GetInstance().OnTutorialOpened(type);

        return true;
    }

    /// <summary>
    /// Maps each enum value to its inspector field; any other value returns null, which
    /// StartTutorial rejects.
    /// </summary>
    TutorialInfo getInfo(Type type)
    {
        switch (type)
        {
            case Type.PaintScreen1:
                return PaintScreen1;
            case Type.PaintScreen2:
                return PaintScreen2;
            case Type.HammerIcon:
                return HammerIcon;
            case Type.ColorBooster:
                return ColorBooster;
            case Type.IslandScreen:
                return IslandScreen;
            case Type.FindColor:
                return FindColor;
        }
        return null;
    }

    // Update is called once per frame
    void Update()
    {
        // Inspector checkbox polled each frame; it clears only the in-memory set, so the
        // PlayerPrefs flags remain and are reloaded on the next Awake.
        if (reset)
        {
            reset = false;

            showedTutorials.Clear();
        }
    }
}
