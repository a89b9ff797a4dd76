/*
 * Keeps one shared in-memory copy of the placed world items. It loads them from World.xml in the
 * persistent data path or, when that file is absent, from a bundled resource, and in that case
 * also writes out the default model files and icons. Callers get the object through GetInstance
 * and call Init before reading items; adding, removing or reporting a change sets a dirty flag.
 * Save rewrites the whole list as XML only when dirty, at most once per second unless forced.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using System.IO;

public class WorldData
{
  static WorldData instance = null;

  private bool isInit = false;
  private List<WorldItemData> itemsList = new List<WorldItemData>();
  /// <summary>
  /// Indexes the same items as itemsList by id, one item per id; Dictionary.Add throws if AddItem
  /// is given an id already present.
  /// </summary>
  private Dictionary<int, WorldItemData> existingItems = new Dictionary<int, WorldItemData>();
  private bool isDirty = false;
  private float lastSaveTime = 0;

  public class WorldItemData
  {
    public int id;
    public int x;
    public int y;
    public int rot;
    public float scale;
    public int val;
    public int locationId;
    /// <summary>
    /// Set by init() or the model constructor; left null when init() finds no model for the id.
    /// </summary>
    public ModelsManager.Model model;

    /// <summary>
    /// The model reference is not copied but looked up again by init(), which also re-clamps rot
    /// and scale.
    /// </summary>
    public WorldItemData(WorldItemData other)
    {
      this.id = other.id;
      this.x = other.x;
      this.y = other.y;
      this.rot = other.rot;
      this.scale = other.scale;
      this.val = other.val;
      this.locationId = other.locationId;
      init();
    }

    /// <summary>
    /// x, y and rot are required, while scale, val and locationId stay 0 when absent; a missing
    /// scale of 0 is then raised to model.scaleMin by init().
    /// </summary>
    public WorldItemData(int id, XMLNode n)
    {
      this.id = id;
      UtilsUnity.GetXmlAttr(n, "x", out this.x, "Missing field in card " + id + ":");
      UtilsUnity.GetXmlAttr(n, "y", out this.y, "Missing field in card " + id + ":");
      UtilsUnity.GetXmlAttr(n, "rot", out this.rot, "Missing field in card " + id + ":");

      if (n.attributes.ContainsKey("scale"))
        this.scale = Single.Parse(n.attributes["scale"]);

      if (n.attributes.ContainsKey("val"))
        this.val = int.Parse(n.attributes["val"]);

      if (n.attributes.ContainsKey("locationId"))
        this.locationId = int.Parse(n.attributes["locationId"]);

      init();
    }

    /// <summary>
    /// A new, unplaced item marked by x and y of -1. A rotMax of -1 means no upper limit, so 270 is
    /// used as the upper bound: with rotMin 0 and rotMax 180 the result is 180, and with rotMax -1
    /// it is 270.
    /// </summary>
    public WorldItemData(ModelsManager.Model model, int locationId = 0)
    {
      this.id = model.id;
      this.x = -1;
      this.y = -1;
      this.rot = Mathf.Clamp(270, model.rotMin, model.rotMax > -1 ? model.rotMax : 270);
      this.scale = model.scaleMax;
      this.val = 0;
      this.locationId = locationId;
      this.model = model;
    }

    private void init()
    {
      model = ModelsManager.GetInstance().GetModel(id);
      if (null == model)
      {
        Debug.Log("Failed to get model " + id);
        return;
      }

      // A limit of -1 disables that bound; for example rot 400 with rotMax 360 becomes 360.
      if (model.rotMin > -1 && this.rot < model.rotMin)
        this.rot = model.rotMin;
      else if (model.rotMax > -1 && this.rot > model.rotMax)
        this.rot = model.rotMax;

      if (this.scale < model.scaleMin)
        this.scale = model.scaleMin;
      else if (this.scale > model.scaleMax)
        this.scale = model.scaleMax;
    }

    public string DumpToXml()
    {
      string result = string.Empty;
      result = "\n\t<Item id=\"" + this.id + "\" x=\"" + this.x + "\" y=\"" +
          this.y + "\" rot=\"" + this.rot + "\" scale=\"" + this.scale +
          "\" val=\"" + this.val + "\" locationId=\"" + this.locationId + "\"/>";
      return result;
    }

  }; // class WorldItemData

  public static WorldData GetInstance()
  {
    if (instance == null)
      instance = new WorldData();
    return instance;
  }

  public bool IsInit()
  {
    return isInit;
  }

  public void Init()
  {
    bool firstLaunch = false;

    // Set before reading, so IsInit reports true from this point on.
    this.isInit = true;
    string worldXml = string.Empty;

    if (File.Exists(Application.persistentDataPath + "/World.xml"))
    {
      worldXml = File.ReadAllText(Application.persistentDataPath + "/World.xml");
    }
    else // first run let's inflate from default data and write to file
    {
      firstLaunch = true;
      TextAsset xmlAsset = (TextAsset)Resources.Load("XMLs/World");
      worldXml = xmlAsset.text;
    }

    XMLReader xmlReader = new XMLReader();
    XMLNode root = (XMLNode)xmlReader.read(worldXml).children[0];

    if (root.tagName == "?xml") // check if user file was saved without Items tag
    {
      // Takes the first child of the declaration node as the element whose children are the items.
      root = (XMLNode)((XMLNode)xmlReader.read(worldXml).children[0]).children[0];
    }

    itemsList.Clear();
    existingItems.Clear();

    foreach (XMLNode n in root.children)
    {
      // A missing id attribute throws. For repeated ids the first item is kept, and items whose
      // model is unknown are dropped, so the next save omits them.
      int id = int.Parse(n.attributes["id"]);
      if (existingItems.ContainsKey(id))
      {
        Debug.Log("Duplicate item " + id + " found in world!");
        continue;
      }

      if (ModelsManager.GetInstance().GetModel(id) == null)
      {
        continue;
      }

      var item = new WorldItemData(id, n);
      itemsList.Add(item);
      existingItems.Add(id, item);
    }

    // Marking dirty makes the next Save write World.xml, so later launches read the user file
    // instead.
    if (firstLaunch)
    {
      // we need to copy default voxel model files and icons to user model dir
      foreach(var entry in existingItems)
      {
        ModelsManager.Model fileModel = ModelsManager.GetInstance().GetModel(entry.Key);

        // get ICON Texture2D from resource
        Texture2D icon = Resources.Load<Texture2D>("IslandDefaultVoxModels/Icons/" + fileModel.srcFileName);
        if(null != icon)
        {
          File.WriteAllBytes(fileModel.GetUserModelIconFileName(), icon.EncodeToPNG());
        }
        else
        {
          Debug.Log("Failed to dump default island model icon " + fileModel.name);
        }

        // get VOX file from resource
        TextAsset voxFile = (TextAsset)Resources.Load("IslandDefaultVoxModels/" + fileModel.srcFileName);
        if (null != voxFile)
        {
          File.WriteAllBytes(fileModel.GetPVFileName(), voxFile.bytes);
        }
        else
        {
          Debug.Log("Failed to dump default island model file " + fileModel.name);
        }
      }

      isDirty = true;
    }

  }

  public void AddItem(WorldData.WorldItemData item)
  {
    this.existingItems.Add(item.id, item);
    this.itemsList.Add(item);
    isDirty = true;
  }
  public void RemoveItem(WorldData.WorldItemData item)
  {
    this.existingItems.Remove(item.id);
    this.itemsList.Remove(item);
    isDirty = true;
  }

  public void RemoveItem(ModelsManager.Model model)
  {
    this.existingItems.Remove(model.id);

    // Removes only the first item with that model id; the break also stops enumeration right after
    // the list is modified, which would otherwise throw.
    foreach (var item in itemsList)
    {
      if (item.model.id == model.id)
      {
        itemsList.Remove(item);
        break;
      }
    }
    isDirty = true;
  }

  /// <summary>
  /// Items are shared references that callers edit directly, so this only needs to flag the world
  /// for saving.
  /// </summary>
  public void ItemChanged(WorldData.WorldItemData item)
  {
    isDirty = true;
  }

  public bool IsItemExistInWorld(int id)
  {
    return existingItems.ContainsKey(id);
  }

  public void Save(bool forceSave=false)
  {
    if (!isDirty)
      return;

    // Example: last save at 10.3 s and a call at 10.8 s gives 0.5 < 1, so the call returns and
    // isDirty stays true for a later call.
    if (!forceSave && Time.time - lastSaveTime < 1f) // save limit once per sec
      return;

    isDirty = false;
    lastSaveTime = Time.time;

    string result = "<Items>";
    foreach (var i in itemsList)
    {
      result += i.DumpToXml();
    }
    result += "\n</Items>";

    // Overwrites the whole file with the current list.
    StreamWriter writer = new StreamWriter(Application.persistentDataPath + "/World.xml");
    writer.Write(result);
    writer.Close();
  }

  public int GetItemsCount()
  {
    return itemsList.Count;
  }

  public WorldItemData GetItem(int idx)
  {
    return itemsList[idx];
  }

  public List<WorldItemData> GetItemsList()
  {
    // Returns the live list, so changes made through it skip the dictionary and the dirty flag.
    return itemsList;
  }

} // class WorldData
