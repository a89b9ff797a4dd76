/*
 * Places one voxel model on the world grid or inside a WorldLocation, and handles pressing,
 * selecting and dragging it. Init parents the object, then either builds it at once or leaves the
 * build to Update after initDelay. The build (init) loads the model's file into a PicaVoxel Volume
 * and sizes the floor and collider from the model's footprint. A press shows hold progress and
 * selects the item after 0.25 s, unless the pointer moves 10 pixels first. Dragging a selected
 * free-standing item snaps it to grid cells. On release it is moved to the last free cell through
 * WorldManager.
 */
using System.IO;
using PicaVoxel;
using UnityEngine;

public class WorldItem : MonoBehaviour 
{
	public Renderer floor;
	public Transform floorBg;
	public Transform modelParent;

	public WorldData.WorldItemData item;
	/// <summary>
	/// Identifies this item to WorldManager's free-cell checks.
	/// </summary>
	public int instanceId;

	private BoxCollider boxCollider;
	private WorldManager wm;
	private GameObject picaVoxelInstance;
	private Volume volume;
	private bool animateInit;

	private bool isSelected;

	private bool mouseDownFlag;
	/// <summary>
	/// Set to 0 once the press resolves into a selection or a cancel, which stops the hold logic
	/// for the rest of that press.
	/// </summary>
	private float mouseDownTime;
	private Vector2 mouseDownPos;
	/// <summary>
	/// Grid offset from the item's own x/y to the pressed cell. It is subtracted while dragging, so
	/// the item keeps the same position relative to the pointer.
	/// </summary>
	private Vector2 mouseDownOffset;
	private Vector2 mouseDownLastFreeGridPos;
	/// <summary>
	/// (-1, -1) means no cell yet. The last grid position limits collision highlighting to cell
	/// changes; the last free position is where the item goes on release.
	/// </summary>
	private Vector2 mouseDownLastGridPos;
	/// <summary>
	/// -1 means no deferred build is pending; otherwise it is the Time.time at which Update calls
	/// init.
	/// </summary>
	private float initTime = -1f;

	private WorldLocation worldLocation;
	private float progress;

	/// <summary>
	/// Returns false, without changing any field, when the model file is missing. A zero initDelay
	/// builds at once; otherwise the model stays hidden until Update reaches initTime.
	/// </summary>
	public bool Init(int instanceId, WorldData.WorldItemData item, WorldManager wm, float initDelay = 0, bool animateInit = false, WorldLocation worldLocation = null)
	{
		if (!File.Exists (item.model.GetPVFileName ())) 
		{
			Debug.Log ("UserModel not found: " + item.model.GetPVFileName ());
			return false;
		}

		this.instanceId = instanceId;
		this.item = item;
		this.wm = wm;
		this.animateInit = animateInit;
		this.worldLocation = worldLocation;

		if (null == worldLocation) 
		{
			transform.SetParent (wm.itemsParent);
		} 
		else 
		{
			transform.SetParent (worldLocation.GetWorldItemParent ());
		}

		transform.localScale = Vector3.one;
		transform.localRotation = Quaternion.identity;

		if (initDelay == 0) 
		{
			init ();
		} 
		else 
		{
			this.initTime = Time.time + initDelay;
			modelParent.gameObject.SetActive (false);
		}

		return true;
	}

	public void Reload()
	{
		init ();
	}

	public void SetSelected(bool flag)
	{
		if (this.isSelected == flag)
			return;

		this.isSelected = flag;

		// Only selected free-standing items show the floor; items in a location never show it
		// here.
		if (flag && null == worldLocation)
			floor.gameObject.SetActive (true);
		else
			floor.gameObject.SetActive (false);
	}

	public void ShowFloor(bool show)
	{
		// A hide request is ignored while the item is selected, so the floor stays under the
		// selected item.
		if (this.isSelected && !show)
			return;
		
		floor.gameObject.SetActive (show);
	}

	public void UpdateScale()
	{
		modelParent.localScale = Vector3.one * item.scale;
	}

	public void UpdateRotation()
	{
		Vector3 r = modelParent.localEulerAngles;
		r.y = item.rot;
		modelParent.localEulerAngles = r;
	}

	public void ShowProgress(bool show)
	{
	}

	void OnMouseDown()
	{
		// Presses over UI are ignored, so taps on overlays do not reach the world.
		if (UtilsUnity.IsPointerOverUIObject ()) 
		{
			return;
		}

		if (null != worldLocation) 
		{
			worldLocation.OnMouseDown();
		}

		mouseDownFlag = true;
		mouseDownTime = Time.time;
		mouseDownPos = Input.mousePosition;
		mouseDownLastGridPos = new Vector2 (-1, -1);
		mouseDownLastFreeGridPos = new Vector2 (-1, -1);

		Ray ray = wm.worldCamera.cam.ScreenPointToRay (Input.mousePosition);

		float dist;
		if (wm.gridPlane.Raycast (ray, out dist)) 
		{
			Vector3 hitPoint = ray.GetPoint (dist);
			hitPoint = wm.itemsParent.InverseTransformPoint (hitPoint);

			// Rounds the hit to whole units and shifts it by half the footprint before converting
			// to a grid cell. Example: a 3 x 2 model hit at (4.4, 0, 7.6) becomes (5.5, 0, 9).
			hitPoint = new Vector3(Mathf.Round(hitPoint.x) + item.model.worldWidth / 2f, 0, Mathf.Round(hitPoint.z) + item.model.worldHeight / 2f);

			mouseDownOffset = wm.WorldToGrid (item, hitPoint);
			mouseDownOffset.x -= item.x;
			mouseDownOffset.y -= item.y;
		}
		else 
		{
			mouseDownOffset = Vector2.zero;	
		}
	}

	void Update()
	{
		if (initTime > 0 && initTime <= Time.time) 
		{
			initTime = -1;

			init ();
		}

		// How far the pointer may move, in pixels, and still count as a hold or tap.
		float minDistance = 10;

		if (this.mouseDownFlag) 
		{
			if (Input.GetMouseButton (0)) 
			{
				if (mouseDownTime > 0) 
				{
					float minSelectTime = 0.1f;
					float maxSelectTime = 0.25f;

					// Unselected and within 0.25 s: once 0.1 s has passed with the pointer still,
					// the progress indicator is shown. Moving 10 px cancels the press. Example: at
					// 0.175 s the progress is (0.175 - 0.1) / 0.15 = 0.5; before 0.1 s the value
					// is negative.
					if (!isSelected && (Time.time - mouseDownTime) <= maxSelectTime) 
					{
						if ((Time.time - mouseDownTime) >= minSelectTime && Vector3.Distance(Input.mousePosition, mouseDownPos) < minDistance) 
						{
							Vector3 pos = transform.position;
							// Places the indicator 1 unit from the item toward the camera.
							pos = Vector3.MoveTowards(pos, wm.worldCamera.transform.position, 1);
							wm.worldUI.ShowMouseDownProgressImage (true, pos);
						}
						else if(Vector3.Distance(Input.mousePosition, mouseDownPos) >= minDistance)
						{
							mouseDownTime = 0;
							mouseDownFlag = false;

							wm.worldUI.ShowMouseDownProgressImage (false, Vector3.zero);

							return;
						}

						wm.worldUI.UpdateMouseDownProgress ((Time.time - mouseDownTime - minSelectTime) / (maxSelectTime - minSelectTime));

						return;
					}

					// Reached once the hold passes 0.25 s, or at once if the item was already
					// selected. The world camera is disabled, so dragging moves the item instead
					// of the view.
					mouseDownTime = 0;
					wm.SelectItem (this);
					wm.EnableWorldCamera (false);
					wm.worldUI.ShowMouseDownProgressImage (false, Vector3.zero);

					LeanTween.cancel (modelParent.gameObject);

					if (null != worldLocation) 
					{
						worldLocation.OnItemSelected (this);
					} 
					else 
					{
						// Squashes the model to 70% of its scale, then bounces it back as
						// selection feedback.
						modelParent.localScale = Vector3.one * item.scale * 0.7f;

						LeanTween.scale (modelParent.gameObject, Vector3.one * item.scale, 0.75f).setEase (LeanTweenType.easeOutBounce);
					}
				}

				// Items in a location are never dragged.
				if (null != worldLocation) 
				{
					return;
				}

				if(Vector3.Distance(Input.mousePosition, mouseDownPos) >= minDistance)
				{
					wm.ShowGridHighlight (true);
				}

				Ray ray = wm.worldCamera.cam.ScreenPointToRay (Input.mousePosition);

				float dist;
				if (wm.gridPlane.Raycast (ray, out dist)) 
				{
					Vector3 hitPoint = ray.GetPoint (dist);
					hitPoint = wm.itemsParent.InverseTransformPoint (hitPoint);

					// Removes the press offset, clamps to world bounds, converts to a grid cell
					// and clamps again. The floor turns orange on a free cell and red on a blocked
					// one, and only free cells are remembered as the drop target.
					hitPoint = wm.ClampWorldPosition (item, new Vector3(hitPoint.x - mouseDownOffset.x + item.model.worldWidth / 2f, 0, hitPoint.z - mouseDownOffset.y + item.model.worldHeight / 2f));
					Vector2 gridPos = wm.WorldToGrid (item, hitPoint);
					gridPos = wm.ClampGridPosition (item, gridPos);

					if (wm.IsPositionFree (this.item, (int)gridPos.x, (int)gridPos.y, instanceId)) 
					{
						mouseDownLastFreeGridPos = gridPos;
						floor.material.color = new Color32 (255, 120, 0, 255);
					}
					else 
					{
						floor.material.color = new Color32 (255, 30, 0, 255);
					}

					// Collision highlighting is recomputed only when the cell changes.
					if ((int)gridPos.x != (int)mouseDownLastGridPos.x || (int)gridPos.y != (int)mouseDownLastGridPos.y) 
					{
						mouseDownLastGridPos = gridPos;
						wm.HighlightCollisions (this, (int)gridPos.x, (int)gridPos.y);
					}

					transform.localPosition = wm.GetItemPosition (item, (int)gridPos.x, (int)gridPos.y, false);

					scrollWorldCamera ();
				}
			} 
			else 
			{
				// On release the camera is re-enabled. Releasing without moving on an unselected
				// item clears the selection.
				wm.EnableWorldCamera (true);
				wm.worldUI.ShowMouseDownProgressImage (false, Vector3.zero);

				mouseDownFlag = false;

				if (Vector3.Distance(Input.mousePosition, mouseDownPos) < minDistance && !isSelected) 
				{
					wm.SelectItem (null);
				}

				if (null != worldLocation) 
				{
					return;
				}

				wm.ShowGridHighlight(false);
				wm.ResetCollisions(this);

				// The item moves only if the remembered cell is still free at release.
				if (wm.IsPositionFree (this.item, (int)mouseDownLastFreeGridPos.x, (int)mouseDownLastFreeGridPos.y, instanceId)) {
					wm.MoveItem (this, (int)mouseDownLastFreeGridPos.x, (int)mouseDownLastFreeGridPos.y);		
				}

				floor.material.color = new Color32(255, 120, 0, 255);
			}
		} else 
		{
			if (null == worldLocation) 
			{
				// When idle, the item closes 20% of the gap to its grid position each frame; for
				// example, a gap of 1 unit becomes 0.8 on the next frame.
				transform.localPosition = Vector3.Lerp (transform.localPosition, wm.GetItemPosition (this.item), 0.2f);
			}
		}
	}

	/// <summary>
	/// Pans the camera 0.15 units per frame while the pointer is within 100 px of the left or right
	/// edge, or within 300 px of the bottom or top.
	/// </summary>
	void scrollWorldCamera()
	{
		float scrollDelta = 0.15f;
		if (Input.mousePosition.x < 100) 
		{
			wm.worldCamera.TranslateX (-scrollDelta);
		} 
		else if (Input.mousePosition.x > Screen.width - 100) 
		{
			wm.worldCamera.TranslateX (scrollDelta);
		}

		if (Input.mousePosition.y < 300) 
		{
			wm.worldCamera.TranslateZ (-scrollDelta);
		} 
		else if (Input.mousePosition.y > Screen.height - 300) 
		{
			wm.worldCamera.TranslateZ (scrollDelta);
		}
	}

	/// <summary>
	/// Reload can run this again, so any previous voxel instance is destroyed before a new one is
	/// created.
	/// </summary>
	void init()
	{
		modelParent.gameObject.SetActive (true);

		floor.gameObject.transform.localScale = new Vector3(item.model.worldWidth, item.model.worldHeight, 1);
		floorBg.localScale = new Vector3(item.model.worldWidth, item.model.worldHeight, 1);
		// Items with a location id above 0 do not show the floor background.
		if (item.locationId > 0)
		{
			floorBg.gameObject.SetActive (false);
		}

		boxCollider = gameObject.GetComponent<BoxCollider> ();
		boxCollider.size = new Vector3 (item.model.worldWidth, item.model.modelHeight, item.model.worldHeight);
		modelParent.localScale = Vector3.one * item.scale;
		modelParent.localPosition = new Vector3 (0f, item.model.offsetY - 0.5f, 0f);

		Vector3 r = modelParent.localEulerAngles;
		r.y = item.rot;
		modelParent.localEulerAngles = r;

		if (null != picaVoxelInstance) 
		{
			Destroy (picaVoxelInstance.gameObject);
		}
		picaVoxelInstance = Instantiate(wm.picaVoxelPrefab);
		picaVoxelInstance.transform.SetParent (modelParent);
		picaVoxelInstance.transform.localPosition = Vector3.zero;
		picaVoxelInstance.transform.localScale = Vector3.one;
		picaVoxelInstance.transform.localEulerAngles = Vector3.zero;
		Destroy(picaVoxelInstance.transform.GetChild (0).gameObject);

		volume = picaVoxelInstance.GetComponent<Volume> ();
		volume.Material = wm.itemsMaterial;
		volume.SelfShadingIntensity = 0.2f;
		volume.MeshingMode = MeshingMode.Greedy;

		// The file holds a string tag, three axis sizes, a byte length and that many compressed
		// frame bytes. Image models are flat: x and y clamp to 1..128 and z to 1. Other models
		// clamp each axis to 1..64. A wrong tag only logs, and the volume's frame is left as it
		// was.
		var fileData = File.ReadAllBytes (item.model.GetPVFileName ());
		using (BinaryReader binaryReader = new BinaryReader (new MemoryStream (fileData))) 
		{
			string binType = binaryReader.ReadString ();
			if (binType != "SMVFormat") 
			{
				Debug.Log ("Invalid SMVFormat file format.");
			}
			else
			{
				int xSize, ySize, zSize;
				if (item.model.isImageModel) 
				{
					xSize = Mathf.Clamp (binaryReader.ReadInt32 (), 1, 128);
					ySize = Mathf.Clamp (binaryReader.ReadInt32 (), 1, 128);
					zSize = Mathf.Clamp (binaryReader.ReadInt32 (), 1, 1);
				} 
				else 
				{
					xSize = Mathf.Clamp (binaryReader.ReadInt32 (), 1, 64);
					ySize = Mathf.Clamp (binaryReader.ReadInt32 (), 1, 64);
					zSize = Mathf.Clamp (binaryReader.ReadInt32 (), 1, 64);
				}

				int byteLength = binaryReader.ReadInt32 ();
				var vfd = binaryReader.ReadBytes (byteLength);

				volume.XSize = xSize;
				volume.YSize = ySize;
				volume.ZSize = zSize;
				volume.DeleteFrame ();
				volume.AddFrame (0);
				volume.Frames [0].XSize = xSize;
				volume.Frames [0].YSize = ySize;
				volume.Frames [0].ZSize = zSize;
				// Centres the pivot on the x/z footprint with y at the bottom. Example: a 10 x 4 x
				// 6 volume gets a pivot of (10, 0, 6) times half the voxel size.
				volume.Pivot = new Vector3 (volume.XSize, 0f, volume.ZSize) * volume.VoxelSize / 2f;
				volume.UpdatePivot ();
				volume.Frames [0].FromCompressedByteArray (vfd);
				volume.CreateChunks ();
				volume.Frames [0].UpdateAllChunks ();
			}
		}

		Vector3 targetPos;
		if (null == worldLocation) 
		{
			targetPos = wm.GetItemPosition (item);
		}
		else 
		{
			targetPos = Vector3.zero;
		}

		// Animate init
		if (animateInit) 
		{
			// Cleared so a later Reload does not replay the drop animation.
			animateInit = false;

			transform.localScale = Vector3.one * 1.3f;
			LeanTween.scale (gameObject, Vector3.one, 1f).setEase (LeanTweenType.easeOutBounce);

			// The item drops from 1.5 units above its cell to local y 0 with a bounce. After 0.3 s
			// it plays a sound, or tells its location that the item was added.
			targetPos.y = 1.5f;
			transform.localPosition = targetPos;
			LeanTween.moveLocalY (gameObject, 0, 1f).setEase (LeanTweenType.easeOutBounce);

			LeanTween.delayedCall (gameObject, 0.3f, () => 
			{
				if (null == worldLocation) 
				{
					SoundsManager.GetInstance ().PlaySound (SoundsManager.SoundType.PlaceModelOnWorld);
				}
				else 
				{
					worldLocation.OnItemAdded (this);
				}
			});

		} 
		else 
		{
			transform.localScale = Vector3.one;
			transform.localPosition = targetPos;
		}
	}
}
