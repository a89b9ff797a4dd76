/*
 * Runs the island world. It holds a 30x30 occupancy grid of instance ids, a dictionary of placed
 * WorldItems, and the registered sky and sea WorldLocation slots, each holding at most one item.
 * Load rebuilds an ItemsParent from WorldData one item per frame and drops saved entries that no
 * longer fit. AddNewModel picks a grid spot or slot, moves the camera there and adds the item when
 * the move ends. Placing, moving or removing an item updates the grid or slot, the items
 * dictionary and WorldData, then saves.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WorldManager : MonoBehaviour 
{
	/// <summary>
	/// Set in the first Awake, and later copies destroy themselves; GetInstance returns null before
	/// that Awake.
	/// </summary>
	private static WorldManager instance = null;

	public WorldCamera		worldCamera;
	public Camera			mainCamera;
	public WorldUI			worldUI;

	public Transform		world;
	public WorldGrid		worldGrid;

	public Plane			gridPlane;

	public GameObject		worldItemPrefab;

	public Material			itemsMaterial;

	public GameObject		picaVoxelPrefab;

	public Transform		itemsParent;
	/// <summary>
	/// Placed items, keyed by the item.id passed to WorldItem.Init. GetItemAtPosition and
	/// RemoveItem look entries up by instanceId.
	/// </summary>
	private Dictionary<int, WorldItem> items = new Dictionary<int, WorldItem>();

	// World grid of size width x height
	public const int GridWidth = 30;
	public const int GridHeight = 30;
	/// <summary>
	/// Row-major cells: (x, y) is at x + y * GridWidth, so (2, 1) is index 32. A cell holds 0 when
	/// free and the occupying item's instanceId otherwise.
	/// </summary>
	private int[] grid = new int[GridWidth * GridHeight];

	/// <summary>
	/// Slots keyed by their id. An item's locationId above 0 names one of these; 0 means the ground
	/// grid.
	/// </summary>
	private Dictionary<int, WorldLocation> worldLocations = new Dictionary<int, WorldLocation>();

	/// <summary>
	/// Once set, later Load calls skip the rebuild and only close the loading panel and place a
	/// pending model.
	/// </summary>
	private bool isInit;


	public static WorldManager GetInstance()
	{
		return instance;
	}

	void Awake()
	{
		if (null != instance)
		{
			Debug.Log("Only one instance of WorldManager is allowed!");
			Destroy(this.gameObject);
			return;
		}

		instance = this;
	}

	public void RegisterWorldLocation(WorldLocation wl)
	{
		// A second location with the same id is logged and ignored, and the first one keeps the
		// key.
		if (!worldLocations.ContainsKey(wl.id))
		{
			worldLocations.Add(wl.id, wl);
		}
		else
		{
			Debug.Log("Duplicate WorldLocation with id " + wl.id + " Found!");
		}
	}

	public WorldLocation GetWorldLocation(int locationId)
	{
		if (!worldLocations.ContainsKey(locationId))
		{
			Debug.Log("Non Existing location id: " + locationId);
			return null;
		}

		return worldLocations[locationId];
	}

	public void Init()
	{
		// Makes sure WorldData is loaded, then sizes the grid mesh to 30x30 with matching texture
		// tiling so one tile covers one cell.
		ShowWorld(true);

		if (!WorldData.GetInstance().IsInit())
		{
			WorldData.GetInstance().Init();
		}

		WorldCategoriesPanel.GetInstance().Init();

		worldGrid.transform.localScale = new Vector3(GridWidth, 1, GridHeight);
		worldGrid.gridHighlight.GetComponent<Renderer>().sharedMaterial.mainTextureScale = new Vector2(GridWidth, GridHeight);

		// Ground plane at y = 0, facing up, in world space.
		gridPlane = new Plane(Vector3.up, new Vector3(0, 0, 0));
	}


	public void Show(bool show)
	{
		if (show)
		{
			BOManager.GetInstance().OnWorldEvent("WorldOpened", 1);
			SoundsManager.GetInstance().OnDialogOpened(SoundsManager.Dialog.World);
			TutorialsManager.GetInstance().StartTutorial(TutorialsManager.Type.IslandScreen);
		}

		// The world camera and the main camera swap, so only one of them is active.
		worldCamera.gameObject.SetActive(show);
		mainCamera.gameObject.SetActive(!show);
		this.gameObject.SetActive(show);

		worldUI.Show(show);

		
		// Clears any selection and the item panel on every show or hide.
		SelectItem(null);
		if (!WorldCategoriesPanel.GetInstance().IsVisible())
		{
			ShowWorld(true);
		}
	}

	public void ShowWorld(bool show)
	{
		world.gameObject.SetActive(show);
	}

	public void OnModelChanged(ModelsManager.Model model)
	{
		if (items.ContainsKey(model.id))
		{
			items[model.id].Reload();
		}
	}

	/// <summary>
	/// Returns false only when no free grid spot or slot is found. A model already in the world is
	/// reloaded and scrolled to, and the call returns true. With locationId 0 the search starts at
	/// a random cell; otherwise the named slot must exist and be empty.
	/// </summary>
	public bool AddNewModel(ModelsManager.Model model, int locationId = 0)
	{
		if (!items.ContainsKey(model.id))
		{
			WorldData.WorldItemData item = new WorldData.WorldItemData(model, locationId);
			if (0 == locationId)
			{
				// On success FindFreePosition writes the found x and y back into item through ref.
				if (FindFreePosition(ref item, UnityEngine.Random.Range(0, WorldManager.GridWidth), UnityEngine.Random.Range(0, WorldManager.GridHeight)))
				{
					ScrollToItem(item, () => {
						// The item is added only when the camera move calls back. A new
						// WorldItemData built from item is passed with addToWorldData set, so
						// WorldData stores and saves it.
						WorldItem newItem = AddItem(new WorldData.WorldItemData(item), 0, true, true);
						if (null == newItem)
						{
							Debug.Log("Failed to add item " + item.model.name + " at " + item.x + "," + item.y);
						}

						WorldCategoriesPanel.GetInstance().OnModelAddedToWorld(model);
					});
					if (4 == WorldData.GetInstance().GetItemsCount())
					{
						EventsManager.GetInstance().OnEvent("ge_add_model_island_5", model.id.ToString(), true);
					}
					else if (9 == WorldData.GetInstance().GetItemsCount())
					{
						EventsManager.GetInstance().OnEvent("ge_add_model_island_10", model.id.ToString(), true);
					}
					else
					{
						EventsManager.GetInstance().OnEvent("ge_add_model_island", model.id.ToString(), true);
					}
				}
				else
				{
					Debug.Log("Failed to add new model " + model.name + " to the grid!");
					UtilsUnity.ShowMessageDialog("No more space.");
					return false;
				}
			}
			else
			{
				if (worldLocations.ContainsKey(locationId) && (null == worldLocations[locationId].GetWorldItem()))
				{
					ScrollToItem(item, () => {
						WorldItem newItem = AddItem(new WorldData.WorldItemData(item), 0, true, true);
						if (null == newItem)
						{
							Debug.Log("Failed to add item " + item.model.name + " to locationId " + locationId);
						}

						WorldCategoriesPanel.GetInstance().OnModelAddedToWorld(model);
					});
					if (ModelsManager.Model.WorldLocationType.Sky == worldLocations[locationId].type)
					{
						EventsManager.GetInstance().OnEvent("ge_add_model_sky", model.id.ToString(), true);
					}
					else
					{
						EventsManager.GetInstance().OnEvent("ge_add_model_sea", model.id.ToString(), true);
					}
				}
				else
				{
					Debug.Log("Failed to add new model " + model.name + " to locationId " + locationId);
					UtilsUnity.ShowMessageDialog("No more space.");
					return false;
				}
			}
		}
		else
		{
			// alerady in world, move to it
			items[model.id].Reload();
			ScrollToItem(items[model.id].item);
		}

		return true;
	}

	public void ShowGridHighlight(bool show)
	{
		worldGrid.gridHighlight.SetActive(show);
	}

	public void EnableWorldCamera(bool enable)
	{
		worldCamera.Enable(enable);
	}

	public void ShowProgressOnItems(bool show)
	{
		foreach (KeyValuePair<int, WorldItem> kp in items)
		{
			kp.Value.ShowProgress(show);
		}
	}

	public void ScrollToItem(WorldData.WorldItemData item, Action endMoveCallback = null)
	{
		Vector3 alignedItemPos;
		// A slot target is the slot position pulled back 10 units along -z, with the FOV set to
		// 65. An unknown slot falls back to the origin.
		if (item.locationId > 0)
		{
			WorldLocation wl = GetWorldLocation(item.locationId);
			if (null != wl)
			{
				alignedItemPos = wl.transform.position;
				alignedItemPos.z = alignedItemPos.z - (0.5f * 20);
				worldCamera.SetTargetFOV(65);
			}
			else
			{
				alignedItemPos = Vector3.zero;
			}
		}
		else
		{
			alignedItemPos = GetItemPosition(item);
			// GetItemPosition returns a point local to itemsParent, so it is turned into world
			// space before the 15-unit pull-back.
			alignedItemPos = itemsParent.TransformPoint(alignedItemPos);
			alignedItemPos.z = alignedItemPos.z - (0.5f * 30);
		}

		worldCamera.MoveTo(alignedItemPos, endMoveCallback);
	}

	public void Load(ModelsManager.Model newModel)
	{
		StartCoroutine(load(newModel));
	}

	IEnumerator load(ModelsManager.Model newModel)
	{
		if (!isInit)
		{
			// The first call rebuilds everything from WorldData; later calls go straight to
			// closing the panel.
			worldUI.ShowLoadingPanel(true);

			isInit = true;

			if (null != itemsParent)
			{
				Clear();
			}

			items.Clear();
			// A fresh grid and a new ItemsParent; Clear has destroyed the previous parent object.
			grid = new int[GridWidth * GridHeight];
			itemsParent = new GameObject("ItemsParent").transform;
			itemsParent.SetParent(world);
			// Shifts by half the grid, so local cell (0, 0) sits at (-15, 1.02, -15) under world
			// and the grid is centred on it.
			itemsParent.localPosition = new Vector3(-(GridWidth / 2f), 1.02f, -(GridHeight / 2f));
			itemsParent.localRotation = Quaternion.identity;
			itemsParent.localScale = Vector3.one;

			float initDelay = 0.5f;

			List<WorldData.WorldItemData> missingItems = new List<WorldData.WorldItemData>();
			int counter = 0;
			foreach (WorldData.WorldItemData item in WorldData.GetInstance().GetItemsList())
			{
				// An item fails if its model is missing, its slot or cells are taken, its id is
				// already placed, or Init fails. Failed items are collected and removed from
				// WorldData after the loop, then saved, so the list is not changed while it is
				// enumerated.
				if (null == AddItem(item))
				{
					missingItems.Add(item);
					Debug.Log("Failed to add item " + item.model.name + " at " + item.x + "," + item.y);
				}
				counter++;
				worldUI.UpdateLoadingProgress(((float)counter) / WorldData.GetInstance().GetItemsCount());
				// Yielding places one item per frame, so the progress bar can redraw between
				// items.
				yield return null;
				initDelay += 0.1f;
			}

			if (missingItems.Count > 0)
			{
				foreach (WorldData.WorldItemData item in missingItems)
				{
					WorldData.GetInstance().RemoveItem(item);
				}
				WorldData.GetInstance().Save(true);
				missingItems.Clear();
			}
		}

		worldUI.ShowLoadingPanel(false);
		WorldCategoriesPanel.GetInstance().OnWorldLoadingDialogClosed();

		// GetFreeLocation returns 0 for grid models or when no slot of that type is free. With 0,
		// AddNewModel searches the ground grid instead.
		if ( (null != newModel) && !WorldData.GetInstance().IsItemExistInWorld(newModel.id))
		{
			WorldCategoriesPanel.GetInstance().Show(false, false);
			AddNewModel(newModel, GetFreeLocation(newModel.worldLocationType));
			newModel = null;
		}
	}

	public void StressTest(int maxCount)
	{
		StartCoroutine(stressTest(maxCount));
	}

	public int GetFreeLocation(ModelsManager.Model.WorldLocationType type)
	{
		if (ModelsManager.Model.WorldLocationType.Grid == type)
		{
			// Grid-type models always go to the ground grid, and 0 is also returned when no
			// matching spot is free.
			return 0;
		}

		// Returns the first empty matching slot in dictionary enumeration order.
		foreach (WorldLocation wl in worldLocations.Values)
		{
			if ( (wl.type == type) && (null==wl.GetWorldItem()) )
			{
				return wl.id;
			}
		}

		return 0;
	}

	/// <summary>
	/// Fills the grid with 3x3 clones of the user's models, offsetting ids by 10000 and stepping
	/// the offset by another 10000 each time the list wraps, so ids (below 10000) never clash.
	/// </summary>
	IEnumerator stressTest(int maxCount)
	{
		worldUI.ShowLoadingPanel(true);

		isInit = true;

		if (null != itemsParent)
		{
			Clear();
		}

		items.Clear();
		grid = new int[GridWidth * GridHeight];
		itemsParent = new GameObject("ItemsParent").transform;
		itemsParent.SetParent(world);
		itemsParent.localPosition = new Vector3(-(GridWidth / 2f), 1.02f, -(GridHeight / 2f));
		itemsParent.localRotation = Quaternion.identity;
		itemsParent.localScale = Vector3.one;

		List<ModelsManager.Model> modelsList = ModelsManager.GetInstance().GetUserModelsList();
		if (0 == modelsList.Count)
		{
			UtilsUnity.ShowMessageDialog("No user models found!");
			worldUI.ShowLoadingPanel(false);
			yield break;
		}

		int counter = 0;
		int modelIdx = 0;
		int modelIdOffset = 10000;
		ModelsManager.Model cloneModel = new ModelsManager.Model(modelsList[modelIdx]);
		cloneModel.id += modelIdOffset;
		cloneModel.worldHeight = cloneModel.worldWidth = 3;
		WorldData.WorldItemData item = new WorldData.WorldItemData(cloneModel, 0);
		// Steps three cells per axis to tile 3x3 footprints, giving at most 10 x 10 = 100 clones
		// on the 30x30 grid, fewer when maxCount is lower.
		for (int x = 0; x < GridWidth && counter < maxCount; x += 3)
		{
			for (int y = 0; y < GridHeight && counter < maxCount; y += 3)
			{
				counter++;
				item.x = x;
				item.y = y;
				if (null == AddItem(item))
				{
					Debug.Log("Failed to add item " + item.model.name + " at " + item.x + "," + item.y);
				}
				worldUI.UpdateLoadingProgress(((float)counter) / maxCount);
				yield return null;

				modelIdx++;
				if (counter > maxCount)
				{
					break;
				}

				// With two models the ids run m0+10000, m1+10000, m0+20000, m1+20000, and so on.
				if (modelIdx >= modelsList.Count)
				{
					modelIdOffset += 10000;
					modelIdx = 0;
				}
				cloneModel = new ModelsManager.Model(modelsList[modelIdx]);
				cloneModel.id += modelIdOffset;
				cloneModel.worldHeight = cloneModel.worldWidth = 3;
				item = new WorldData.WorldItemData(cloneModel, 0);

			}
		}
		
		worldUI.ShowLoadingPanel(false);
	}

	public void SelectItem(WorldItem wi)
	{
		// Passing null, or an item not in the dictionary, deselects every item; the item panel
		// gets the same value.
		foreach(WorldItem _wi in items.Values)
		{
			if (_wi == wi)
			{
				_wi.SetSelected(true);
			}
			else
			{
				_wi.SetSelected(false);
			}
		}

		ItemPanel.GetInstance().SetItem(wi);
	}

	public void Clear()
	{
		if (null != itemsParent)
		{
			GameObject.Destroy(itemsParent.gameObject);
			itemsParent = null;
		}
	}

	// Use this for initialization
	void Start () 
	{
	}
	
	// Update is called once per frame
	void Update () 
	{
		// Each Escape press closes only the first open panel in this order. With none open it goes
		// to OnCloseButtonClicked.
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			// While its user-models tab is selected, this panel is passed over and the check moves
			// on to the next one.
			if (WorldModelsListPanel.GetInstance().IsVisible() && !WorldModelsListPanel.GetInstance().IsUserModelsTabSelected())
			{
				WorldModelsListPanel.GetInstance().OnCloseButtonClicked();
			}
			else if (WorldCategoriesPanel.GetInstance().IsVisible())
			{
				WorldCategoriesPanel.GetInstance().OnCloseButtonClicked();
			}
			else if (ItemPanel.GetInstance().IsVisible())
			{
				ItemPanel.GetInstance().OnCloseButtonClicked();
			}
			else if (WorldModelsPanel.GetInstance().IsVisible())
			{
				WorldModelsPanel.GetInstance().Close();
			}
			else
			{
				OnCloseButtonClicked();
			}
		}
	}

	public void OnGridClicked()
	{
		if (worldCamera.IsEnabled())
		{
			SelectItem(null);
		}
	}

	public void OnShareButtonClicked()
	{
		BOManager.GetInstance().OnWorldEvent("WorldShareOpened", 1);

		StartCoroutine(takeScreenshot((Texture2D tex) => {
			GameObject shareDialogGo = Instantiate(Resources.Load("UI/ShareDialog") as GameObject);
			ShareDialog shareDialog = shareDialogGo.GetComponent<ShareDialog>();
			shareDialog.Init(null, false, tex, null, null);
		}));
	}

	public void OnAddButtonClicked()
	{
		GameObject worldModelsListDialogGo = Instantiate(Resources.Load("UI/SelectUserModelDialog") as GameObject);
	}

	public void OnCloseButtonClicked()
	{
		// World data is saved on every call. The quit prompt appears only when Escape went down
		// this frame, as when the call comes from Update.
		WorldData.GetInstance().Save();

		if (Input.GetKeyDown(KeyCode.Escape))
		{
			GameObject messageDialogGo = Instantiate(Resources.Load("UI/MessageDialog") as GameObject);
			MessageDialog messageDialog = messageDialogGo.GetComponent<MessageDialog>();
			messageDialog.Init("Are you sure you want to stop coloring?", ()=> {
				bool result;
				// When isInit is set on this manager, YES sends the Android activity to the
				// background with moveTaskToBack; otherwise the application quits.
				if (AppsFlyerManager.GetInstance().isInit)
				{
					AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
					AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
					result = activity.Call<bool>("moveTaskToBack", true);
				}
				else
				{
					Application.Quit();
				}
			} , null, "YES", "NO");

		}
	}

	public Vector3 GridToWorld(int x, int y)
	{
		return new Vector3(x, 0, y);
	}

	public Vector3 GetItemPosition(WorldData.WorldItemData item)
	{
		return GetItemPosition(item, item.x, item.y);
	}

	public Vector3 GetWorldLocationPos(int locationId)
	{
		WorldLocation wl = GetWorldLocation(locationId);
		if (null != wl)
		{
			return wl.transform.position;
		}

		return Vector3.zero;
	}

	//! GridToWorld(x,y) is located at the static-shape center point, which is not the center of the model's AABB box.
	//! adjust position so model spread correctly on grid from x,y	 
	public Vector3 GetItemPosition(WorldData.WorldItemData item, int newX, int newY, bool clamp = false)
	{
		if (clamp)
		{
			// Clamping keeps the footprint on the grid: a 3-wide model asked for x 28 gets 27.
			newX = Mathf.Clamp(newX, 0, GridWidth - item.model.worldWidth);
			newY = Mathf.Clamp(newY, 0, GridHeight - item.model.worldHeight);
		}

		Vector3 worldPos = GridToWorld(newX, newY);
		// Adds half the footprint so the result is the model's centre: a 3x2 model at cell (4, 6)
		// maps to local (5.5, 0, 7).
		worldPos.x += (item.model.worldWidth / 2f);
		worldPos.z += (item.model.worldHeight / 2f);
		return worldPos;
	}

	//! clamp to grid boundries
	public Vector2 ClampGridPosition(WorldData.WorldItemData item, Vector2 pos)
	{
		pos.x = Mathf.Clamp(pos.x, 0, GridWidth - item.model.worldWidth);
		pos.y = Mathf.Clamp(pos.y, 0, GridHeight - item.model.worldHeight);
		return pos;
	}

	//! clamp to grid boundries
	public Vector3 ClampWorldPosition(WorldData.WorldItemData item, Vector3 pos)
	{
		// Keeps the centre at least half a footprint from each edge, so a 3-wide centre stays
		// within 1.5 to 28.5.
		pos.x = Mathf.Clamp(pos.x, item.model.worldWidth / 2f, GridWidth - (item.model.worldWidth / 2f));
		pos.y = 0;
		pos.z = Mathf.Clamp(pos.z, item.model.worldHeight / 2f, GridHeight - (item.model.worldHeight / 2f));
		return pos;
	}

	public Vector2 WorldToGrid(WorldData.WorldItemData item, Vector3 pos)
	{
		// Inverse of GetItemPosition: centre (5.5, 7) on a 3x2 model gives cell (4, 6).
		// Mathf.RoundToInt rounds halves to even, so 4.5 becomes 4.
		return new Vector2(Mathf.RoundToInt(pos.x - (item.model.worldWidth / 2f)), Mathf.RoundToInt(pos.z - (item.model.worldHeight / 2f)));
	}

	public WorldItem AddItem(WorldData.WorldItemData item, float initDelay = 0, bool animateInit = false, bool addToWorldData = false)
	{
		// Checks run in order: item and model exist, then the slot exists and is empty or the grid
		// footprint is free, then the id is not already placed. Any failure logs and returns null
		// before anything is created.
		if ( (null == item) || (null == item.model))
		{
			Debug.Log("Not an existing model, cancel AddItem");
			return null; 
		}

		WorldLocation itemLocation = null;
		if ( item.locationId > 0 )
		{
			itemLocation = GetWorldLocation(item.locationId);
			if ((null == itemLocation) || itemLocation.GetWorldItem() != null)
			{
				Debug.Log("AddItem: locationId " + item.locationId + " not free!");
				return null;
			}
		}
		else if (!IsPositionFree(item))
		{
			Debug.Log("AddItem: Not a free position!");
			return null;
		}

		if (items.ContainsKey(item.id))
		{
			Debug.Log("AddItem: Duplicate item with id " + item.id);
			return null;
		}

		WorldItem worldItem = Instantiate(worldItemPrefab).GetComponent<WorldItem>();
		// On a failed Init the new object is destroyed and null is returned. On success the item
		// is registered and either stamped into the grid or handed to its slot.
		if (worldItem.Init(item.id, item, this, initDelay, animateInit, itemLocation))
		{
			items.Add(item.id, worldItem);
			if (null == itemLocation)
			{
				AddItemToGrid(worldItem);
			}
			else
			{
				itemLocation.SetWorldItem(worldItem);
			}

			// Load leaves this false because its items already come from WorldData.
			if (addToWorldData)
			{
				WorldData.GetInstance().AddItem(item);
				WorldData.GetInstance().Save();
			}

			return worldItem;
		}

		Destroy(worldItem.gameObject);

		return null;
	}

	public void ResetItem(ModelsManager.Model model)
	{
		// If the model is placed, the WorldItem overload removes it and deletes its file.
		// Otherwise only the file is deleted and the panel is told.
		foreach (WorldItem wi in items.Values)
		{
			if (wi.item.model.id == model.id)
			{
				ResetItem(wi);
				return;
			}
		}

		File.Delete(model.GetPVFileName());

		WorldCategoriesPanel.GetInstance().OnModelReset(model);
	}

	public void RemoveItem(WorldItem wi)
	{
		if (wi.item.locationId == 0)
		{
			RemoveItemFromGrid(wi);
		}
		else if (worldLocations.ContainsKey(wi.item.locationId))
		{
			worldLocations[wi.item.locationId].SetWorldItem(null);
		}
		else
		{
			Debug.Log("Non Existing location id: " + wi.item.locationId);
		}

		// Removes the dictionary entry by instanceId, then drops the item from WorldData, saves,
		// and notifies the categories panel.
		items.Remove(wi.instanceId);
		Destroy(wi.gameObject);

		WorldData.GetInstance().RemoveItem(wi.item);
		WorldData.GetInstance().Save();

		WorldCategoriesPanel.GetInstance().OnModelRemovedFromWorld(wi.item.model);
	}

	public void ResetItem(WorldItem wi)
	{
		RemoveItem(wi);
		File.Delete(wi.item.model.GetPVFileName());
		WorldCategoriesPanel.GetInstance().OnModelReset(wi.item.model);
	}

	public void MoveItem(WorldItem wi, int newX, int newY)
	{
		// The target is not checked here, and AddItemToGrid overwrites cells, so callers must
		// first confirm it with IsPositionFree using this item's instanceId.
		RemoveItemFromGrid(wi);
		
		wi.item.x = newX;
		wi.item.y = newY;

		AddItemToGrid(wi);

		WorldData.GetInstance().ItemChanged(wi.item);
		WorldData.GetInstance().Save();
	}

	public void AddItemToGrid(WorldItem wi)
	{
		// The footprint must already lie inside the grid, as IsPositionFree ensures, or the index
		// leaves the array.
		for (int y = wi.item.y; y < wi.item.y + wi.item.model.worldHeight; ++y)
		{
			for (int x = wi.item.x; x < wi.item.x + wi.item.model.worldWidth; ++x)
			{
				grid[x + (y * GridWidth)] = wi.instanceId;
			}
		}
	}

	public void RemoveItemFromGrid(WorldItem wi)
	{
		for (int y = wi.item.y; y < wi.item.y + wi.item.model.worldHeight; ++y)
		{
			for (int x = wi.item.x; x < wi.item.x + wi.item.model.worldWidth; ++x)
			{
				// Only cells still holding this instanceId are cleared. Any other value is logged
				// and left as is, so another item's cells are not wiped.
				if (grid[x + (y * GridWidth)] == wi.instanceId)
				{
					grid[x + (y * GridWidth)] = 0;
				}
				else
				{
					Debug.Log("Failed to remove model " + wi.item.model.id + " from " + x + "," + y);
				}
			}
		}
	}

	public WorldItem GetItemAtPosition(int x, int y)
	{
		if (x < 0 || x >= GridWidth)
		{
			return null;
		}

		if (y < 0 || y >= GridHeight)
		{
			return null;
		}

		// Returns null when the cell's value has no matching item in the dictionary.
		int instanceId = grid[x + (y * GridWidth)];
		if (items.ContainsKey(instanceId))
		{
			return items[instanceId];
		}

		return null;
	}

	public void HighlightCollisions(WorldItem item, int newX, int newY)
	{
		// Clears the floors of all other items first, then shows the floor of each other item
		// under the footprint at newX, newY. Off-grid cells give null and are skipped.
		ResetCollisions(item);
		for (int y = newY; y < newY + item.item.model.worldHeight; ++y)
		{
			for (int x = newX; x < newX + item.item.model.worldWidth; ++x)
			{
				WorldItem wi = GetItemAtPosition(x, y);
				if ((null != wi) && (wi != item))
				{
					wi.ShowFloor(true);
				}
			}
		}
	}

	public void ResetCollisions(WorldItem item)
	{
		foreach (WorldItem wi in items.Values)
		{
			if (wi != item)
			{
				wi.ShowFloor(false);
			}
		}
	}

	public bool IsPositionFree(WorldData.WorldItemData item, int instanceId = 0)
	{
		return IsPositionFree(item, item.x, item.y, instanceId);
	}

	public bool IsPositionFree(WorldData.WorldItemData item, int newX, int newY, int instanceId = 0)
	{
		// A 3-wide model fits at x 27, since 27 + 3 = 30, but not at x 28.
		if (newX < 0 || (newX + item.model.worldWidth) > GridWidth)
		{
			return false;
		}

		if (newY < 0 || (newY + item.model.worldHeight) > GridHeight)
		{
			return false;
		}

		for (int y = newY; y < newY + item.model.worldHeight; ++y)
		{
			for (int x = newX; x < newX + item.model.worldWidth; ++x)
			{
				if (grid[x + (y * GridWidth)] > 0)
				{
					// An occupied cell passes only when it holds the given instanceId, so an item
					// being moved does not block itself. The default 0 treats every occupied cell
					// as blocked.
					if ( (0==instanceId) || (grid[x + (y * GridWidth)] != instanceId))
					{
						return false;
					}
				}
			}
		}

		return true;
	}

	public bool FindFreePosition(ref WorldData.WorldItemData item, int startX, int startY)
	{
		// Scans each row from startX and the rows from startY, wrapping back to 0 past the edge.
		// Returns the first fitting spot, or false once the scan is back at startY.
		int y = startY;
		do
		{
			int x = startX;
			do
			{
				if (IsPositionFree(item, x, y))
				{
					item.x = x;
					item.y = y;
					return true;
				}
				x++;
				if (x > GridWidth)
				{
					x = 0;
				}
			} while (x != startX);
			y++;
			if (y > GridHeight)
			{
				y = 0;
			}
		} while (y != startY);

		return false;
	}

	private IEnumerator takeScreenshot(Action<Texture2D> callback)
	{
		worldUI.ShowWatermarek(true);

		var rect = new Rect(0, 0, Screen.width, Screen.height);
		// Waits until the frame, with the watermark, has finished rendering, so ReadPixels copies
		// the whole screen.
		yield return new WaitForEndOfFrame();
		var tex = new Texture2D((int)rect.width, (int)rect.height, TextureFormat.RGB24, false);
		tex.ReadPixels(rect, 0, 0);
		tex.Apply();

		// The watermark is hidden again before the callback runs, so it shows only in the captured
		// texture.
		worldUI.ShowWatermarek(false);

		callback(tex);
	}
}
