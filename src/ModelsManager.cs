/*
 * Loads model and category definitions from XML and keeps them in one shared manager. Init first
 * reads the bundled Resources/XMLs/Models text only to get a minimum version. It then tries
 * Models_dev.xml, Models.xml and Models_bk.xml in persistent data, then the bundled text, and
 * keeps the first one init accepts. After that it appends UserModels.xml. Each Model is one XML
 * element; missing attributes keep the field defaults, and the Model can copy or download its icon
 * and vox/png files while tracking pending and failed flags. The manager holds the id dictionary,
 * a list sorted by descending id, user models, dated daily models and categories whose lists
 * InitCategories refills; modelsList stays null until an init succeeds.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// GetInstance lazily creates one shared instance, but the public constructor still allows separate
/// ones.
/// </summary>
public class ModelsManager
{
	/// <summary>
	/// Settings for one placeable model. Fields with initializers are the values used when the XML
	/// element lacks that attribute.
	/// </summary>
	public class Model
	{
		/// <summary>
		/// Values are explicit because DumpToXml writes (int)type and Enum.Parse accepts either
		/// "Premium" or "3" when reading it back.
		/// </summary>
		public enum Type
		{
			Free	= 1,
			VideoAd	= 2,
			Premium	= 3
		}

		/// <summary>
		/// InitCategories uses Sky and Water to add models to those custom categories; Grid models
		/// get neither.
		/// </summary>
		public enum WorldLocationType
		{
			Grid = 0,
			Water = 1,
			Sky = 2
		}

		public int id;
		public int categoryId;
		public string name;
		public string fileName;
		public string srcFileName;
		public int worldWidth;
		public int worldHeight;
		public int modelHeight = 4;
		public int rotMin = 0;
		public int rotMax = 360;
		public float scaleMin = 0.5f;
		public float scaleMax = 1.0f;
		public float offsetY = 0.0f;
		public bool cubify;
		public bool colorIt = false;
		public bool optimize = true;
		public Type type = Type.Free;
		public bool isNew = false; // should Appear on the "New" category
		public int worldId = 1; // which world should this model be used on
		/// <summary>
		/// GetDailyModel replaces this with a value in [0, 1) for seeded daily models; -1 is the
		/// unset default.
		/// </summary>
		public float hueModifier = -1.0f; // only used for randomization
		public Color bgColor = new Color32(220, 217, 205, 255); // beige default
		public WorldLocationType worldLocationType = WorldLocationType.Grid;
		public bool isImageModel = false;
		/// <summary>
		/// Download clears this at start and sets it if either request fails; GetDailyModel skips
		/// models with it set.
		/// </summary>
		public bool downloadFailedFlag = false; // used to prevent retries on failing to dowload from url
		/// <summary>
		/// Set by DumpFilesToPeristent when a bundled file is missing, and cleared by its success
		/// or by a Download with no failures; InitCategories and GetDailyModel leave such models
		/// out.
		/// </summary>
		public bool pendingDownloadFlag = false; // used to mark model as unavailable on offline mode and schedule a download for it
		/// <summary>
		/// Stays null unless the XML gives colors2Ignore; the bool values are unused, so the
		/// dictionary acts as a set of Color32 keys matched on exact 8-bit channels.
		/// </summary>
		private Dictionary<Color32, bool> colors2Ignore;
		/// <summary>
		/// When above 1, it is recorded in PlayerPrefs under "mv_" + srcFileName after a file is
		/// written, and DumpFilesToPeristent compares it against that record.
		/// </summary>
		public int version = 1;

		/// <summary>
		/// Copies every field except colors2Ignore, so the copy falls back to the white-only rule
		/// in IsColorInIgnoredColors.
		/// </summary>
		public Model(Model other)
		{
			id = other.id;
			categoryId = other.categoryId;
			name = other.name;
			fileName = other.fileName;
			srcFileName = other.srcFileName;
			worldWidth = other.worldWidth;
			worldHeight = other.worldHeight;
			modelHeight = other.modelHeight;
			rotMin = other.rotMin;
			rotMax = other.rotMax;
			scaleMin = other.scaleMin;
			scaleMax = other.scaleMax;
			offsetY = other.offsetY;
			cubify = other.cubify;
			colorIt = other.colorIt;
			optimize = other.optimize;
			type = other.type;
			isNew = other.isNew;
			worldId = other.worldId;
			hueModifier = other.hueModifier;
			bgColor = other.bgColor;
			worldLocationType = other.worldLocationType;
			isImageModel = other.isImageModel;
			downloadFailedFlag = other.downloadFailedFlag;
			pendingDownloadFlag = other.pendingDownloadFlag;
			version = other.version;
		}

		/// <summary>
		/// name, worldWidth and worldHeight go through UtilsUnity.GetXmlAttr; every other attribute
		/// is optional. fileName falls back to name and srcFileName falls back to fileName, so an
		/// element with only name="Tree" gets "Tree" for all three. Parse errors throw out of the
		/// constructor, and the callers' try/catch turns them into a failed load.
		/// </summary>
		public Model(int id, XMLNode n)
		{
			this.id = id;
			if (n.attributes.ContainsKey("categoryId")) { categoryId = int.Parse(n.attributes["categoryId"]); }
			UtilsUnity.GetXmlAttr(n, "name", out name, "Missing field in model " + id + ":");
			if (n.attributes.ContainsKey("fileName"))
			{
				fileName = n.attributes["fileName"];
			}
			else
			{
				fileName = name;
			}
			if (n.attributes.ContainsKey("srcFileName"))
			{
				srcFileName = n.attributes["srcFileName"];
			}
			else
			{
				srcFileName = fileName;
			}
			UtilsUnity.GetXmlAttr(n, "worldWidth", out worldWidth, "Missing field in model " + id + ":");
			UtilsUnity.GetXmlAttr(n, "worldHeight", out worldHeight, "Missing field in model " + id + ":");
			if (n.attributes.ContainsKey("modelHeight")) { modelHeight = int.Parse(n.attributes["modelHeight"]); }
			if (n.attributes.ContainsKey("rotMin")) { rotMin = int.Parse(n.attributes["rotMin"]); }
			if (n.attributes.ContainsKey("rotMax")) { rotMax = int.Parse(n.attributes["rotMax"]); }
			if (n.attributes.ContainsKey("scaleMin")) { scaleMin = float.Parse(n.attributes["scaleMin"]); }
			if (n.attributes.ContainsKey("scaleMax")) { scaleMax = float.Parse(n.attributes["scaleMax"]); }
			if (n.attributes.ContainsKey("offsetY")) { offsetY = float.Parse(n.attributes["offsetY"]); }
			// Flags are true only for the integer 1: "1" gives true, "0" or "2" give false, and
			// "true" throws a FormatException.
			if (n.attributes.ContainsKey("cubify")) { cubify = int.Parse(n.attributes["cubify"]) == 1; }
			if (n.attributes.ContainsKey("colorIt")) { colorIt = int.Parse(n.attributes["colorIt"]) == 1; }
			if (n.attributes.ContainsKey("optimize")) { optimize = int.Parse(n.attributes["optimize"]) == 1; }
			// An unknown name throws, but an undefined number such as "7" parses to (Type)7
			// without an error.
			if (n.attributes.ContainsKey("type")) { type = (Type)Enum.Parse(typeof(Type), n.attributes["type"]); }
			if (n.attributes.ContainsKey("isNew")) { isNew = int.Parse(n.attributes["isNew"]) == 1; }
			if (n.attributes.ContainsKey("worldId")) { worldId = int.Parse(n.attributes["worldId"]); }
			if (n.attributes.ContainsKey("hueModifier")) { hueModifier = float.Parse(n.attributes["hueModifier"]); }
			// Entries are split on commas and each is parsed by ColorUtility.TryParseHtmlString.
			// Unparseable or duplicate entries are logged and skipped, and the model still loads.
			if (n.attributes.ContainsKey("colors2Ignore"))
			{
				string[] stringColors = n.attributes["colors2Ignore"].Split(',');
				colors2Ignore = new Dictionary<Color32, bool>();
				for(int i=0; i< stringColors.Length; i++)
				{
					Color parsedHtmlColor;
					if (ColorUtility.TryParseHtmlString(stringColors[i], out parsedHtmlColor))
					{
						// The parsed Color is converted to Color32 for the key, so two strings
						// naming the same 8-bit color count as duplicates.
						if (!colors2Ignore.ContainsKey(parsedHtmlColor))
						{
							colors2Ignore.Add(parsedHtmlColor, true);
						}
						else
						{
							Debug.Log("Found duplicate color to ignore " + stringColors[i] + " in model " + id);
							DevDialog.GetInstance().AddTextLine("Found duplicate color to ignore " + stringColors[i] + " in model " + id);
						}
					}
					else
					{
						Debug.Log("ColorUtility.TryParseHtmlString failed on " + stringColors[i] + " in model " + id);
						DevDialog.GetInstance().AddTextLine("ColorUtility.TryParseHtmlString failed on " + stringColors[i] + " in model " + id);
					}
				}
			}
			// If the value does not parse, the beige default from the field initializer is kept.
			if (n.attributes.ContainsKey("bgColor"))
			{
				Color parsedHtmlColor;
				if (ColorUtility.TryParseHtmlString(n.attributes["bgColor"], out parsedHtmlColor))
				{
					bgColor = parsedHtmlColor;
				}
				else
				{
					Debug.Log("ColorUtility.TryParseHtmlString failed on bgColor " + n.attributes["bgColor"] + " in model " + id);
					DevDialog.GetInstance().AddTextLine("ColorUtility.TryParseHtmlString failed on bgColor " + n.attributes["bgColor"] + " in model " + id);
				}
			}
			if (n.attributes.ContainsKey("version")) { version = int.Parse(n.attributes["version"]); }
			if (n.attributes.ContainsKey("isImageModel")) { isImageModel = int.Parse(n.attributes["isImageModel"]) == 1; }
			if (n.attributes.ContainsKey("worldLocationType")) { worldLocationType = (WorldLocationType)Enum.Parse(typeof(WorldLocationType), n.attributes["worldLocationType"]); }
		}

		/// <summary>
		/// Builds one Model element, with a leading newline and tab, for saveUserModels. Booleans
		/// are written as 0/1 and type as its number, which the XML constructor reads back. bgColor
		/// is written as #RRGGBB without alpha. isNew, worldLocationType, isImageModel,
		/// colors2Ignore, version and the flags are not written, so they come back as defaults when
		/// UserModels.xml is reloaded.
		/// </summary>
		public string DumpToXml()
		{
			string xml = "\n\t<Model id=\"" + id.ToString() +
						"\" categoryId=\"" + categoryId +
						"\" name=\"" + name +
						"\" fileName=\"" + fileName +
						"\" srcFileName=\"" + srcFileName +
						"\" worldWidth=\"" + worldWidth +
						"\" worldHeight=\"" + worldHeight +
						"\" modelHeight=\"" + modelHeight +
						"\" rotMin=\"" + rotMin +
						"\" rotMax=\"" + rotMax +
						"\" scaleMin=\"" + scaleMin +
						"\" scaleMax=\"" + scaleMax +
						"\" offsetY=\"" + offsetY +
						"\" cubify=\"" + Convert.ToInt32(cubify) +
						"\" colorIt=\"" + Convert.ToInt32(colorIt) +
						"\" optimize=\"" + Convert.ToInt32(optimize) +
						"\" type=\"" + (int)type +
						"\" worldId=\"" + worldId +
						"\" hueModifier=\"" + hueModifier +
						"\" bgColor=\"#" + ColorUtility.ToHtmlStringRGB(bgColor) +
						"\"/>";
			return xml;
		}

		/// <summary>
		/// Without a colors2Ignore list, only opaque white (255,255,255,255) counts as ignored;
		/// with a list, white is ignored only if the list contains it.
		/// </summary>
		public bool IsColorInIgnoredColors(Color32 c)
		{
			if (null == colors2Ignore)
			{
				return (c == Color.white);
			}
			else
			{
				return colors2Ignore.ContainsKey(c);
			}
		}

		/// <summary>
		/// Uses the same relative path that DumpFilesToPeristent loads from Resources and Download
		/// requests from the domain; for example, srcFileName "Tree" gives
		/// ".../VoxModels/Tree.vox", or ".../VoxModels/Tree.png" for an image model.
		/// </summary>
		public string GetVoxFileName()
		{
			if (isImageModel)
			{
				return Application.persistentDataPath + "/VoxModels/" + srcFileName + ".png";
			}
			else
			{
				return Application.persistentDataPath + "/VoxModels/" + srcFileName + ".vox";
			}
		}

		public string GetIconFileName()
		{
			return Application.persistentDataPath + "/VoxModels/Icons/" + srcFileName + ".png";
		}

		/// <summary>
		/// Image models use srcFileName with .png, others use fileName with .pv, so a seeded daily
		/// model named "Daily X" gets its own .pv. GetUserModelsList checks whether this file
		/// exists.
		/// </summary>
		public string GetPVFileName()
		{
			if (isImageModel)
			{
				return Application.persistentDataPath + "/UserModels/" + srcFileName + ".png";
			}
			else
			{
				return Application.persistentDataPath + "/UserModels/" + fileName + ".pv";
			}
		}

		/// <summary>
		/// Keyed by fileName, unlike GetIconFileName, which uses srcFileName.
		/// </summary>
		public string GetUserModelIconFileName()
		{
			return Application.persistentDataPath + "/UserModels/Icons/" + fileName + ".png";
		}

		// Returns true if all files exist
		public bool DumpFilesToPeristent()
		{
			// The icon is handled first, so a missing icon resource returns false before the model
			// file is checked. Any exception, such as WriteAllBytes failing on a missing VoxModels
			// directory, is logged and returns false without touching pendingDownloadFlag.
			try
			{
				if (!File.Exists(GetIconFileName()))
				{
					Texture2D t2d = Resources.Load<Texture2D>("VoxModels/Icons/" + srcFileName);
					if (null != t2d)
					{
						File.WriteAllBytes(GetIconFileName(), t2d.EncodeToPNG());
					}
					else
					{
						pendingDownloadFlag = true;
						return false;
					}
				}
				if (!File.Exists(GetVoxFileName()))
				{
					// The model is loaded as a TextAsset and its raw bytes are written unchanged.
					TextAsset textAsset = (TextAsset)Resources.Load("VoxModels/" + srcFileName);
					if (null != textAsset)
					{
						File.WriteAllBytes(GetVoxFileName(), textAsset.bytes);
						// Records the written version so the next call's version check passes.
						if (version > 1)
						{
							PlayerPrefs.SetInt("mv_" + srcFileName, version);
						}
					}
					else
					{
						pendingDownloadFlag = true;
						return false;
					}
				}
				else
				{
					// file exist, check version on models and in res
					if (version > 1)
					{
						// Returns 0 if nothing was ever recorded. For example, version 3 against a
						// record of 2 returns false, so a stale file counts as not ready;
						// pendingDownloadFlag is not set on this path.
						int localVersion = PlayerPrefs.GetInt("mv_" + srcFileName, 0);

						if (localVersion < version)
						{
							return false;
						}
					}
				}

				// Cleared only once both files are present and current.
				pendingDownloadFlag = false;

				return true;
			}
			catch (Exception e)
			{
				Debug.Log(e.Message);
				DevDialog.GetInstance().AddTextLine(e.Message);
				return false;
			}

		}

		/// <summary>
		/// A coroutine that must be driven by Unity, for example through StartCoroutine. It fetches
		/// the icon and then the model from GameManager's Domain, using the same relative paths as
		/// the local files. A failed icon request is logged and flagged, but the model request
		/// still runs.
		/// </summary>
		public IEnumerator Download()
		{
			// Reset so that a retry reports only its own failures.
			downloadFailedFlag = false;
			var url = GameManager.GetInstance().Domain + "/VoxModels/Icons/" + srcFileName + ".png";
			var www = new WWW(url);
			yield return (www);
			if (string.IsNullOrEmpty(www.error))
			{
				File.WriteAllBytes(GetIconFileName(), www.bytes);
			}
			else
			{
				Debug.Log("Failed to download " + url);
				DevDialog.GetInstance().AddTextLine("Failed to download " + url);
				downloadFailedFlag = true;
			}
			if (isImageModel)
			{
				url = GameManager.GetInstance().Domain + "/VoxModels/" + srcFileName + ".png";
			}
			else
			{
				url = GameManager.GetInstance().Domain + "/VoxModels/" + srcFileName + ".vox";
			}
			www = new WWW(url);
			yield return (www);
			if (string.IsNullOrEmpty(www.error))
			{
				File.WriteAllBytes(GetVoxFileName(), www.bytes);
				// The version is recorded only when the model file itself downloaded.
				if (version > 1)
				{
					PlayerPrefs.SetInt("mv_" + srcFileName, version);
				}
			}
			else
			{
				Debug.Log("Failed to download " + url);
				DevDialog.GetInstance().AddTextLine("Failed to download " + url);
				downloadFailedFlag = true;
			}

			// pendingDownloadFlag is cleared only if both requests succeeded.
			if (!downloadFailedFlag)
			{
				pendingDownloadFlag = false;
			}
		}
	}

	/// <summary>
	/// A category built from a Categories XML element. InitCategories refills its models list, and
	/// one model can sit in several categories at once.
	/// </summary>
	public class Category
	{
		public int id;
		public string name;
		public Color color = new Color32(75, 75, 75, 255);
		public List<Model> models = new List<Model>();

		public Category(int id, string name, Color color)
		{
			this.id = id;
			this.name = name;
			this.color = color;
		}
		/// <summary>
		/// Removes the first model with a matching id. The return right after Remove is needed
		/// because continuing a foreach over a modified List throws.
		/// </summary>
		public void RemoveModel(Model m)
		{
			foreach (Model m1 in models)
			{
				if (m1.id == m.id)
				{
					models.Remove(m1);
					return;
				}
			}
		}

		public void AddModel(Model m)
		{
			models.Add(m);
		}
	}

	/// <summary>
	/// Snapshot of models.Values sorted by descending id, rebuilt on each init; null before the
	/// first successful one.
	/// </summary>
	private List<Model> modelsList;
	private static ModelsManager instance = null;
	private Dictionary<int, Model> models = new Dictionary<int, Model>();
	/// <summary>
	/// Keyed by date string (for example "2018_03_28" in the XML). This holds explicit daily models
	/// from XML plus seeded ones cached by GetDailyModel.
	/// </summary>
	private Dictionary<string, Model> dailyModels = new Dictionary<string, Model>();
	/// <summary>
	/// Loaded from UserModels.xml and written back in full by saveUserModels.
	/// </summary>
	private List<Model> userModels = new List<Model>();
	/// <summary>
	/// Filled by init only when models are not being loaded into a user list.
	/// </summary>
	private List<Model> modelsWithoutUserModels = new List<Model>(); // only used for daily model generation!
	/// <summary>
	/// Replaced wholesale by loadCategories whenever a file has a Categories element.
	/// </summary>
	private Dictionary<int, Category> categories = new Dictionary<int, Category>();

	public ModelsManager()
	{
	}

	public static ModelsManager GetInstance()
	{
		if (instance == null)
		{
			instance = new ModelsManager();
		}
		return instance;
	}

	/// <summary>
	/// Each holds the id of the category with that exact name ("New", "Sky", "Water", "3D", "2D",
	/// "Other"), or -1 if it was not found. loadCategories sets these and a non-append init resets
	/// them.
	/// </summary>
	public int CustomCategoryIdNew = -1;
	public int CustomCategoryIdSky = -1;
	public int CustomCategoryIdWater = -1;
	public int CustomCategoryId3D = -1;
	public int CustomCategoryId2D = -1;
	public int CustomCategoryOther = -1;

	/// <summary>
	/// Set from the root version attribute of any XML read here, including UserModels.xml and
	/// IsValidModelsXml; set to 0 when the bundled resource is missing.
	/// </summary>
	public float version = 1.0f;

	/// <summary>
	/// The main load resets state, and then user models are appended with appendModels true, which
	/// skips the version check and InitCategories. User models therefore reach category lists only
	/// when InitCategories is called again.
	/// </summary>
	public void Init()
	{
		modelsWithoutUserModels.Clear();
		initModels();

		userModels.Clear();
		if (File.Exists(Application.persistentDataPath + "/UserModels.xml"))
		{
			init(File.ReadAllText(Application.persistentDataPath + "/UserModels.xml"),
				Application.persistentDataPath + "/UserModels.xml",
				-1.0f, userModels, true);
		}
	}

	void initModels()
	{
		TextAsset XMLFile;
		XMLFile = (TextAsset)Resources.Load("XMLs/Models");
		if (null == XMLFile)
		{
			Debug.Log("Failed to load XMLs/Models file");
			version = 0.0f;
			return;
		}

		// Returns -1 if the bundled XML has no version or fails to parse, which turns off the
		// min-version check for the files below.
		float minXmlVersion = getModelsXmlVersion(XMLFile.text);

		if (File.Exists(Application.persistentDataPath + "/Models_dev.xml"))
		{
			Debug.Log("Loading dev models");
			// Only a successful dev load runs sanityCheckXml.
			if (init(File.ReadAllText(Application.persistentDataPath + "/Models_dev.xml"),
				Application.persistentDataPath + "/Models_dev.xml", minXmlVersion))
			{
				Debug.Log("Loading dev models successfull!");
				sanityCheckXml();
				return;
			}
		}

		// Each non-append init clears models, dailyModels and the custom ids first, so partial
		// results from a rejected file do not carry over.
		if (File.Exists(Application.persistentDataPath + "/Models.xml"))
		{
			string persistentXmlStr = File.ReadAllText(Application.persistentDataPath + "/Models.xml");

			if (init(persistentXmlStr, Application.persistentDataPath + "/Models.xml", minXmlVersion))
			{
				return;
			}
		}

		if (File.Exists(Application.persistentDataPath + "/Models_bk.xml"))
		{
			if (init(File.ReadAllText(Application.persistentDataPath + "/Models_bk.xml"),
				Application.persistentDataPath + "/Models_bk.xml", minXmlVersion))
			{
				return;
			}
		}
		// No minimum is passed here, so the bundled text is never rejected for its version.
		if (init(XMLFile.text, "Resources/XMLs/Models"))
		{
			return;
		}
		Debug.Log("Failed to load Models.xml");
	}

	/// <summary>
	/// A dry run that builds Model objects only to see whether they parse, then discards them.
	/// Categories are not checked, and a daily model without a date fails at once. Returns true
	/// only if at least one plain model element parsed. It overwrites the manager's version as a
	/// side effect. lineCounter counts root child elements, not text lines.
	/// </summary>
	public bool IsValidModelsXml(string xmlStr)
	{
		int lineCounter = 0;
		int successfullModelLoadCount = 0;

		try
		{
			XMLReader xmlr = new XMLReader();
			// If the first node is the "?xml" declaration, the code takes the models element as
			// that node's first child.
			XMLNode modelsNode = (XMLNode)xmlr.read(xmlStr).children[0];
			if(modelsNode.tagName == "?xml")
			{
				modelsNode = (XMLNode)((XMLNode)xmlr.read(xmlStr).children[0]).children[0];
			}

			if (modelsNode.attributes.ContainsKey("version"))
			{
				version = float.Parse(modelsNode.attributes["version"]);
			}

			foreach (XMLNode n in modelsNode.children)
			{
				++lineCounter;
				if (n.tagName == "DailyModels")
				{
					// <DailyModels>
					// <dailyModel id="1001" date="2018_03_28"/>
					// </DailyModels>
					foreach (XMLNode dailyModelNode in n.children)
					{
						int id = int.Parse(dailyModelNode.attributes["id"]);
						if (dailyModelNode.attributes.ContainsKey("date"))
						{
							Model dailyModel = new Model(id, dailyModelNode);
						}
						else
						{
							Debug.Log("Missing date in daily model " + id);
							return false;
						}
					}
				}
				else if (n.tagName == "Categories")
				{
					continue;
					// <Categories>
					// <Category id="1" name="Some name" color="#a3ff1c"/>
					// </Categories>
				}
				else
				{
					int id = int.Parse(n.attributes["id"]);
					Model m = new Model(id, n);
					++successfullModelLoadCount;
				}
			}

			return successfullModelLoadCount > 0;
		}
		catch (Exception e)
		{
			Debug.Log("Failed to parse XML at line " + lineCounter + " (" + e.Message + ")");
			DevDialog.GetInstance().AddTextLine("Failed to parse XML at line " + lineCounter + " (" + e.Message + ")");
			return false;
		}
	}

	/// <summary>
	/// Returns -1 when the attribute is missing or parsing throws for any reason.
	/// </summary>
	private float getModelsXmlVersion(string xmlStr)
	{
		try
		{
			XMLReader xmlr = new XMLReader();
			XMLNode modelsNode = (XMLNode)xmlr.read(xmlStr).children[0];
			if (modelsNode.tagName == "?xml")
			{
				modelsNode = (XMLNode)((XMLNode)xmlr.read(xmlStr).children[0]).children[0];
			}

			if (modelsNode.attributes.ContainsKey("version"))
			{
				return float.Parse(modelsNode.attributes["version"]);
			}

		}
		catch (Exception)
		{
		}

		return -1.0f;
	}

	/// <summary>
	/// Sorts by descending id: ids 3, 10 and 7 become 10, 7, 3. CompareTo avoids the overflow that
	/// subtracting ids could cause.
	/// </summary>
	private static Comparison<Model> modelIdDescendingComparison = (Model a, Model b) => {
		return b.id.CompareTo(a.id);
	};

	/// <summary>
	/// A non-null userModels marks a user file: the version check is skipped and models go into
	/// that list instead of modelsWithoutUserModels. appendModels keeps current state and skips
	/// InitCategories. Returns false on a version rejection or any exception, and an exception can
	/// come after some models were already added.
	/// </summary>
	private bool init(string xmlStr, string fileName, float minXmlVersion = -1.0f, List<Model> userModels = null, bool appendModels = false)
	{
		if (!appendModels)
		{
			models.Clear();
			dailyModels.Clear();
			modelsWithoutUserModels.Clear();
			CustomCategoryIdNew = -1;
			CustomCategoryIdSky = -1;
			CustomCategoryIdWater = -1;
			CustomCategoryId3D = -1;
			CustomCategoryId2D = -1;
			CustomCategoryOther = -1;
		}
		int lineCounter = 0;
		try
		{
			XMLReader xmlr = new XMLReader();
			XMLNode modelsNode = (XMLNode)xmlr.read(xmlStr).children[0];
			if (modelsNode.tagName == "?xml")
			{
				modelsNode = (XMLNode)((XMLNode)xmlr.read(xmlStr).children[0]).children[0];
			}

			if (modelsNode.attributes.ContainsKey("version"))
			{
				float modelsXmlVersion = float.Parse(modelsNode.attributes["version"]);
				// For example, a minimum of 1.5 rejects a file with version 1.2. A root with no
				// version attribute is never rejected.
				if(userModels == null && minXmlVersion >= 0 && modelsXmlVersion < minXmlVersion)
				{
					Debug.Log("XML version (" + modelsXmlVersion + ") lower than min version (" + minXmlVersion + ") in " + fileName);
					DevDialog.GetInstance().AddTextLine("XML version (" + modelsXmlVersion + ") lower than min version (" + minXmlVersion + ") in " + fileName);
					return false;
				}
				version = modelsXmlVersion;
			}

			foreach (XMLNode n in modelsNode.children)
			{
				++lineCounter;
				if (n.tagName == "DailyModels")
				{
					// <DailyModels>
					// <dailyModel id="1" date="2018_03_28"/>
					// </DailyModels>
					foreach (XMLNode dailyModelNode in n.children)
					{
						int id = int.Parse(dailyModelNode.attributes["id"]);
						if (dailyModelNode.attributes.ContainsKey("date"))
						{
							// Dictionary.Add throws on a repeated date, and the outer catch then
							// fails the whole file.
							dailyModels.Add(dailyModelNode.attributes["date"], new Model(id, dailyModelNode));
						}
						else
						{
							Debug.Log("Missing date in daily model " + id);
							DevDialog.GetInstance().AddTextLine("Missing date in daily model " + id);
						}
					}
				}
				else if (n.tagName == "Categories")
				{
					// <Categories>
					// <Category id="1" name="Some name" color="#a3ff1c"/>
					// </Categories>
					loadCategories(n);
				}
				else
				{
					// Any other tag is treated as a model. A missing id throws and fails the load.
					// For a duplicate id the first one wins, so a user model whose id matches a
					// catalog model is logged and skipped.
					int id = int.Parse(n.attributes["id"]);
					if (!models.ContainsKey(id))
					{
                        Model m = new Model(id, n);
						models.Add(id, m);
						if (userModels != null)
						{
							userModels.Add(m);
						}
						else
						{
							modelsWithoutUserModels.Add(m);
						}
					}
					else
					{
						Debug.Log("Duplicate model with id: " + id);
						DevDialog.GetInstance().AddTextLine("Duplicate model with id: " + id);
					}
				}
			}

			// Rebuilt from every model in the dictionary, including any appended user models.
			modelsList = new List<Model>(models.Values);
			modelsList.Sort(modelIdDescendingComparison);
			if(!appendModels)
			{
				InitCategories();
			}
			
			return true;
		}
		catch (Exception e)
		{
			Debug.Log("Failed to load " + fileName + " at line " + lineCounter + " (" + e.Message + ")");
			DevDialog.GetInstance().AddTextLine("Failed to load " + fileName + " at line " + lineCounter + " (" + e.Message + ")");
			return false;
		}
	}

	/// <summary>
	/// Refills every category list from modelsList, so the lists keep descending id order, and
	/// pending models are skipped. A model can join New if isNew; Sky or Water by location; 2D if
	/// it is an image model, otherwise 3D; and its own category, or Other when its id is unknown.
	/// If no 2D category exists, an image model falls through to 3D. For example, a new Sky image
	/// model with categoryId 4 lands in New, Sky, 2D and 4.
	/// </summary>
	public void InitCategories()
	{
		foreach (KeyValuePair<int, Category> kvp in categories)
		{
			kvp.Value.models.Clear();
		}

		// Put models in category
		foreach (Model m in modelsList)
		{
			if (m.pendingDownloadFlag) { continue; }

			if (m.isNew && CustomCategoryIdNew != -1)
			{
				categories[CustomCategoryIdNew].models.Add(m);
			}

			if (m.worldLocationType == Model.WorldLocationType.Sky && CustomCategoryIdSky != -1)
			{
				categories[CustomCategoryIdSky].models.Add(m);
			}
			else if (m.worldLocationType == Model.WorldLocationType.Water && CustomCategoryIdWater != -1)
			{
				categories[CustomCategoryIdWater].models.Add(m);
			}

			if (m.isImageModel && CustomCategoryId2D != -1)
			{
				categories[CustomCategoryId2D].models.Add(m);
			}
			else if (CustomCategoryId3D != -1)
			{
				categories[CustomCategoryId3D].models.Add(m);
			}

			if (categories.ContainsKey(m.categoryId))
			{
				categories[m.categoryId].models.Add(m);
			}
			else if (CustomCategoryOther != -1)
			{
				categories[CustomCategoryOther].models.Add(m);
			}
			else
			{
				Debug.Log("Unknown categoryId " + m.categoryId + " in model " + m.id + " and no 'Other' category exist");
				DevDialog.GetInstance().AddTextLine("Unknown categoryId " + m.categoryId + " in model " + m.id + " and no 'Other' category exist");
			}
		}
	}


	/// <summary>
	/// Rewrites the whole file from userModels on every change, wrapping the elements in a
	/// UserModels root that init reads back with each child treated as a model.
	/// </summary>
	void saveUserModels()
	{
		string xmlStr = "<UserModels>";
		foreach (Model m in userModels)
		{
			xmlStr += m.DumpToXml();
		}
		xmlStr += "\n</UserModels>";
		if (File.Exists(Application.persistentDataPath + "/UserModels.xml")) { File.Delete(Application.persistentDataPath + "/UserModels.xml"); }
		StreamWriter sw = new StreamWriter(Application.persistentDataPath + "/UserModels.xml");
		sw.Write(xmlStr);
		sw.Close();
	}

	/// <summary>
	/// Returns false if the id already exists. On success the model joins models, userModels and
	/// the end of modelsList, which is not re-sorted. Categories and modelsWithoutUserModels are
	/// not touched, so the daily pick pool stays unchanged. Daily ids are 5000 + day, so day 12
	/// gives 5012.
	/// </summary>
	public bool AddDailyModel2UsersModels(Model model)
	{
		if (!models.ContainsKey(model.id))
		{
			models.Add(model.id, model);
			modelsList.Add(model);
			userModels.Add(model);
			saveUserModels();
			return true;
		}
		else
		{
			Debug.Log("AddDailyModel2UsersModels failed: User already has model ID " + model.id);
		}

		return false;
	}

	/// <summary>
	/// Touches only userModels and the saved file, not the models dictionary, modelsList or
	/// categories.
	/// </summary>
	public void AddUserModel(Model model)
	{
		userModels.Add(model);
		saveUserModels();
	}
	/// <summary>
	/// List.Remove matches by reference. If the model is absent nothing is removed, but the file is
	/// still rewritten.
	/// </summary>
	public void RemoveUserModel(Model model)
	{
		userModels.Remove(model);
		saveUserModels();
	}

	/// <summary>
	/// An existing entry has its id overwritten with 5000 + dayNumberFromAppLaunch on every call,
	/// so calling with the default -1 gives 4999. Otherwise a model is picked from non-user catalog
	/// models that are not image, failed or pending. The pick is seeded by the day number, so the
	/// same day, candidate order and runtime give the same model and hue. The result is cached
	/// under the date, and later calls return that same object.
	/// </summary>
	public Model GetDailyModel(string date, int dayNumberFromAppLaunch = -1)
	{
		if (dailyModels.ContainsKey(date))
		{
			dailyModels[date].id = 5000 + dayNumberFromAppLaunch;
			return dailyModels[date];
		}
		else
		{
			if (-1 == dayNumberFromAppLaunch)
			{
				return null;
			}

			// Generate a seeded model
			List<Model> candidates = new List<Model>();
			foreach(Model m in modelsWithoutUserModels)
			{
				if (!m.isImageModel && !m.downloadFailedFlag && !m.pendingDownloadFlag)
				{
					candidates.Add(m);
				}
			}
			if(0 == candidates.Count)
			{
				Debug.Log("No models found to generate seeded daily model!");
				DevDialog.GetInstance().AddTextLine("No models found to generate seeded daily model!");
				return null;
			}
			System.Random rnd = new System.Random(dayNumberFromAppLaunch);
			// Next() is non-negative, so the modulo gives an index in range; for example, 7
			// candidates and a draw of 100 give index 2.
			int modelIndex = rnd.Next() % candidates.Count;
			// Works on a copy so the catalog model keeps its own id and settings.
			Model seededDailyModel = new Model(candidates[modelIndex]);
			seededDailyModel.id = 5000 + dayNumberFromAppLaunch;
			seededDailyModel.hueModifier = (float)rnd.NextDouble();
			seededDailyModel.isNew = false;
			seededDailyModel.type = Model.Type.Free;
			seededDailyModel.colorIt = false;
			seededDailyModel.cubify = true;
			// srcFileName keeps the candidate's srcFileName, which names the .vox and icon files it
			// reads, while the renamed fileName ("Daily " + name) names this copy's own .pv and icon
			// files.
			seededDailyModel.srcFileName = candidates[modelIndex].srcFileName;
			seededDailyModel.fileName = "Daily " + seededDailyModel.name;
			dailyModels.Add(date, seededDailyModel);

			return seededDailyModel;
		}
	}

	/// <summary>
	/// Includes appended user models and any daily models added through AddDailyModel2UsersModels.
	/// </summary>
	public int GetModelsCount()
	{
		return models.Count;
	}

	public Model GetModel(int id)
	{
		if (!models.ContainsKey(id))
		{
			Debug.Log("No model found with id " + id);
			DevDialog.GetInstance().AddTextLine("No model found with id " + id);
			return null;
		}
		return models[id];
	}

	public bool HasModel(int id)
	{
		return models.ContainsKey(id);
	}

	/// <summary>
	/// Matches by id and removes the first match from modelsList and from userModels; each break is
	/// needed because a foreach cannot continue after the list is modified. The model is also
	/// removed from WorldData, the dictionary and every category. UserModels.xml is not rewritten,
	/// and modelsWithoutUserModels is not touched.
	/// </summary>
	public void RemoveModel(Model m)
	{
		foreach (Model m1 in modelsList)
		{
			if (m1.id == m.id)
			{
				modelsList.Remove(m1);
				break;
			}
		}
		foreach (Model m1 in userModels)
		{
			if (m1.id == m.id)
			{
				userModels.Remove(m1);
				break;
			}
		}
		WorldData.GetInstance().RemoveItem(m);
		models.Remove(m.id);
		foreach (KeyValuePair<int, Category> kvp in categories)
		{
			kvp.Value.RemoveModel(m);
		}
	}

	public List<Model> GetModelsList()
	{
		return modelsList;
	}

	/// <summary>
	/// Checks the file system for each model on every call and keeps modelsList order.
	/// </summary>
	public List<Model> GetUserModelsList()
	{
		List<Model> ret = new List<Model>();
		foreach (Model m in modelsList)
		{
			if (File.Exists(m.GetPVFileName()))
			{
				ret.Add(m);
			}
		}
		return ret;
	}

	/// <summary>
	/// Category ids in ascending order.
	/// </summary>
	public List<int> GetCategoriesSorted()
	{
		List<int> keys = new List<int>(categories.Keys);
		keys.Sort((int a, int b) =>
		{
			return a.CompareTo(b);
		});
		return keys;
	}

	public Category GetCategory(int id)
	{

		if (categories.ContainsKey(id))
		{
			return categories[id];
		}

		Debug.Log("GetCategory with non existing category id " + id);

		return null;
	}

	/// <summary>
	/// Clears categories but not the custom ids, which a non-append init resets. Each element needs
	/// a name and a parseable color; otherwise it is logged and skipped, while a missing id throws
	/// into init's catch. Custom ids come from exact names, so a category named "Sky" with id 7
	/// sets CustomCategoryIdSky to 7. For a duplicate id the first one wins.
	/// </summary>
	private void loadCategories(XMLNode n)
	{
		categories.Clear();

		foreach (XMLNode cn in n.children)
		{
			int id = int.Parse(cn.attributes["id"]);
			if (cn.attributes.ContainsKey("name"))
			{
				string name = cn.attributes["name"];
				if (cn.attributes.ContainsKey("color"))
				{
					Color color;
					if (ColorUtility.TryParseHtmlString(cn.attributes["color"], out color))
					{
						if (false == categories.ContainsKey(id))
						{
							categories.Add(id, new Category(id, name, color));
							if (name == "New") { CustomCategoryIdNew = id; }
							else if (name == "Sky") { CustomCategoryIdSky = id; }
							else if (name == "Water") { CustomCategoryIdWater = id; }
							else if (name == "3D") { CustomCategoryId3D = id; }
							else if (name == "2D") { CustomCategoryId2D = id; }
							else if (name == "Other") { CustomCategoryOther = id; }
						}
						else
						{
							Debug.Log("Duplicate category found with id " + id);
							DevDialog.GetInstance().AddTextLine("Duplicate category found with id " + id);
						}
					}
					else
					{
						Debug.Log("ColorUtility.TryParseHtmlString failed on color " + cn.attributes["color"] + " in category " + id);
						DevDialog.GetInstance().AddTextLine("ColorUtility.TryParseHtmlString failed on color " + cn.attributes["color"] + " in category " + id);
					}
				}
				else
				{
					Debug.Log("Missing color in category " + id);
					DevDialog.GetInstance().AddTextLine("Missing color in category " + id);
				}
			}
			else
			{
				Debug.Log("Missing name in category " + id);
				DevDialog.GetInstance().AddTextLine("Missing name in category " + id);
			}
		}
	}

	/// <summary>
	/// Only logs statistics: counts per type, category list sizes (already filled by InitCategories
	/// inside init), the largest world width and height, and the model count. It separately logs
	/// any model whose width or height is below 1.
	/// </summary>
	private void sanityCheckXml()
	{
		int maxWorldWidth = 0;
		int maxWorldHeight = 0;

		Dictionary<Model.Type, int> typeCount = new Dictionary<Model.Type, int>();
		foreach (Model m in models.Values)
		{
			maxWorldWidth = Mathf.Max(maxWorldWidth, m.worldWidth);
			maxWorldHeight = Mathf.Max(maxWorldHeight, m.worldHeight);
			if (m.worldHeight < 1 || m.worldWidth < 1 )
			{
				Debug.Log("m.worldHeight = " + m.worldHeight + ", m.worldWidth = " + m.worldWidth);
			}
			if(!typeCount.ContainsKey(m.type))
			{
				typeCount.Add(m.type, 1);
			}
			else
			{
				typeCount[m.type]++;
			}
		}

		foreach (var kvp in typeCount)
		{
			Debug.Log(kvp.Key.ToString() + " => " + kvp.Value.ToString());
		}

		Debug.Log("------------- Categories -------------");
		foreach (KeyValuePair<int, Category> kvp in categories)
		{
			Debug.Log(kvp.Key + ". " + kvp.Value.name + " => " + kvp.Value.models.Count);
		}
		Debug.Log("------------- END OF: Categories -------------");

		Debug.Log("maxWorldWidth = " + maxWorldWidth + ", maxWorldHeight = " + maxWorldHeight);
		Debug.Log("Models Count: " + models.Count);
	}
}
