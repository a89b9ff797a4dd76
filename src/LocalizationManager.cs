/*
 * Loads a JSON table of key/value strings from Resources for the device language and uses it to
 * translate UI text. GetInstance lazily creates one shared manager, and Init must run on it before
 * Set or Get translate anything. Calling Init again rebuilds the table. Set and Get leave text
 * unchanged when the manager is missing or disabled, or when the key is absent.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class LocalizationManager  {

	private static LocalizationManager instance = null;

	[System.Serializable]
	public class LocalizationItem
	{
		public string key;
		public string value;
	}

	[System.Serializable]
	public class LocalizationData
	{
		public LocalizationItem[] items;
	}

	private Dictionary<string, string> stringTable;

	private bool isEnabled;

	// Constructor
	public LocalizationManager() { }

	public static LocalizationManager GetInstance ()	{
		if (instance == null){
			instance = new LocalizationManager ();
		}
		return instance;
	}

	public void Init(bool enabled, string languageOverride = "")
	{
		// The table is replaced before the file loads, so a failed load leaves it empty and every
		// lookup returns its input unchanged.
		stringTable = new Dictionary<string, string>();
		isEnabled = enabled;

		string lang = getLangFileName(UtilsUnity.GetLanguage());
		// The override replaces the mapped name as it is, so it must already be a file name such
		// as French, not a code like fr.
		if (!string.IsNullOrEmpty(languageOverride))
		{
			lang = languageOverride;
			Debug.Log("LocalizationManager languageOverride: " + lang);
		}

		DevDialog.GetInstance().AddTextLine("LocalizationManager: " + lang);

		TextAsset jsonData = (TextAsset)Resources.Load("Localization/" + lang);
		if (null == jsonData) 
		{
			Debug.Log("Failed to load Localization/" + lang + " file");
			DevDialog.GetInstance().AddTextLine("Failed to load Localization/" + lang + " file");
			return;
		}

		LocalizationData data = JsonUtility.FromJson<LocalizationData>(jsonData.text);
		for (int i = 0; i < data.items.Length; i++) {
			// The first entry for a key wins, and later duplicates are only logged.
			if (!stringTable.ContainsKey(data.items[i].key)) {
				stringTable.Add(data.items[i].key, data.items[i].value);
			} else {
				Debug.Log("LocalizationManager: duplicate item: " + data.items[i].key);
			}
		}
	}

	public static void Set(Text text)
	{
		if (null == instance)
		{
			Debug.Log("LocalizationManager not initialized!");
			return;
		}

		if (!instance.isEnabled)
			return;

		// The displayed text is itself the lookup key, so a second call looks up the translated
		// string and usually leaves it alone.
		if (instance.stringTable.ContainsKey(text.text))
		{
			text.text = instance.stringTable[text.text];
		}
	}

	public static string Get(string text)
	{
		if (null == instance)
		{
			Debug.Log("LocalizationManager not initialized!");
			return text;
		}

		if (!instance.isEnabled)
			return text;

		if (instance.stringTable.ContainsKey(text))
		{
			return instance.stringTable[text];
		}

		return text;
	}

	static string getLangFileName(string lang)
	{
		// Matching ignores case and accepts either a code or a full name, so "DE" and "german"
		// both give German; an unknown value is returned in its original case as the file name.
		switch (lang.ToLower())
		{
		case "zh":
		case "chinesesimplified":
			return "Chinese";
		case "en":
		case "english":
			return "English";
		case "fr":
		case "french":
			return "French";
		case "de":
		case "german":
			return "German";
		case "it":
		case "italian":
			return "Italian";
		case "ja":
		case "japanese":
			return "Japanese";
		case "ko":
		case "korean":
			return "Korean";
		case "pt":
		case "portuguese":
			return "Portuguese";
		case "ru":
		case "russian":
			return "Russian";
		case "es":
		case "spanish":
			return "Spanish";
		case "sv":
		case "swedish":
			return "Swedish";
		case "th":
		case "thai":
			return "Thai";
		case "tr":
		case "turkish":
			return "Turkish";
		case "vi":
		case "vietnamese":
			return "Vietnamese";
		default:
			return lang;
		}
	}
}
