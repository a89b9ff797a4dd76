/*
 * Runs the voxel painting screen. Loading a model builds a fresh VoxelModel under this object,
 * resets the camera, and clears the undo history. Touch and mouse input then becomes painting,
 * orbiting, panning or pinch zoom. Button handlers and input write only "target" camera and model
 * values, and Update eases the "current" values and transforms toward them each frame. Show and
 * LoadModelItem open the screen. Closing or sharing first snaps the camera to its screenshot pose,
 * then saves through VoxelModel.SaveToFile and continues in its callback.
 */
using System.Collections.Generic;
using UnityEngine;
using PicaVoxel;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class PainterManager : MonoBehaviour {

	public Camera mainCamera;
	public Camera screenshotCamera;
	public Texture2D watermarkTexture;
	public ParticleSystemCubes particleSystemCubes;
	public ParticleSystem startPaintingEffect;
	public ParticleSystem paintEffect;
	public GameObject hintEffect;
	/// <summary>
	/// Hint position in the model's local space, so LateUpdate can keep the effect on the same
	/// voxel while the model moves.
	/// </summary>
	private Vector3 hintPos;

	public Button closeButton;
	public Text statusText;
	public Toggle optimizeToggle;

	public GameObject voxelModelPrefab;
	public VoxelModel voxelModel;
	/// <summary>
	/// modelItem and userModelItem are set by the two LoadModelItem overloads, which null the other
	/// one. Later code branches on modelItem being null to decide how to save and where to return.
	/// </summary>
	private HomeModelItem modelItem;
	private ModelsManager.Model userModelItem;
	private ModelsManager.Model model;
	/// <summary>
	/// True only when the model came from a HomeModelItem of Type.Model. It is passed with every
	/// model analytics event and gates the back-button event on close.
	/// </summary>
	private bool isNewModel = false;
	private bool openedFromWorld = false;

	private Vector3 mouseDownPos;

	/// <summary>
	/// Set by load to 86 for image models and 46 otherwise. The centre and screenshot resets reuse
	/// it.
	/// </summary>
	private float CameraDefaultFOV = 46;

	/// <summary>
	/// Each target value here is written by handlers and input, and Update moves the matching
	/// current value or camera property toward it.
	/// </summary>
	private float cameraTargetFieldOfView = 46;
	private Vector3 cameraTargetCenterPos = Vector3.zero;
	private Vector3 cameraCurrentCenterPos = Vector3.zero;
	private Vector2 cameraDefaultRotation = new Vector2(30, 30);
	private Vector2 cameraCurrentRotation;
	private Vector2 cameraTargetRotation;
	/// <summary>
	/// Time of the last rotation step; Update throttles rotation steps with it.
	/// </summary>
	private float lastCameraRotationTime = 0;
	
	private Vector3 voxelModelTargetPosition;
	private Vector3 voxelModelTargetRotation;
	private float perspectiveZoomSpeed = 0.15f;

	/// <summary>
	/// World offset from the pointer, projected at the model's depth, to the model's position,
	/// taken at press time. Panning adds it back so the grabbed point stays under the finger.
	/// </summary>
	private Vector3 mouseDownVoxelModelOffset;

	private bool mouseDownFlag = false;
	private float mouseDownTime = 0;
	private bool dragging = false;
	private bool mouseDownOnVoxel = false;

	private bool painting = false;
	private bool firstPaint = false;

	private static PainterManager instance = null;

	private bool modelIsFinishedFlag = false;

	private float lastPaintTime4Tutorial = 0;
	private float lastFindTutorialCheckTime = 0;

	/// <summary>
	/// Positions of broken voxels, newest last, used as an undo stack and capped at 100 entries.
	/// </summary>
	private List<Vector3> brokenVoxelsHistory = new List<Vector3>();
	/// <summary>
	/// Starts at -1 so the first finish is reported. Finishing the same model again is not reported
	/// until a different model has finished.
	/// </summary>
	private int lastFinishedModelId = -1;

	private bool eventFirstChooseColorSent = false;

	/// <summary>
	/// Returns null until Awake has run on the first instance.
	/// </summary>
	public static PainterManager GetInstance()
	{
		return instance;
	}

	private void Awake()
	{
		// Only the first instance stays. A later one is destroyed and leaves the static reference
		// as it is.
		if (null != instance)
		{
			Debug.Log("Only one instance of PainterManager is allowed!");
			Destroy(gameObject);
			return;
		}
		instance = this;
	}

	/// <summary>
	/// Showing starts the PaintScreen1 tutorial, and falls back to PaintScreen2 when StartTutorial
	/// returns false. Hiding destroys the model unless dontDestroyModel is set. Both paths clear
	/// the hint and re-arm the first-colour event.
	/// </summary>
	public void Show(bool show, bool dontDestroyModel = false)
	{
		gameObject.SetActive(show);
		PainterUI.GetInstance().Show(show);
		if (show)
		{
			SoundsManager.GetInstance().OnDialogOpened(SoundsManager.Dialog.Painter);
			if (!TutorialsManager.GetInstance().StartTutorial(TutorialsManager.Type.PaintScreen1))
			{
				TutorialsManager.GetInstance().StartTutorial(TutorialsManager.Type.PaintScreen2);
			}
		}
		if (!show && !dontDestroyModel)
		{
			ReleaseVoxelModel();
		}
		ResetHint();
		eventFirstChooseColorSent = false;
	}

	/// <summary>
	/// When the 101st entry is added, the oldest is removed, so the count stays at 100 and the
	/// earliest break can no longer be undone.
	/// </summary>
	public void AddBrokenVoxelToHistory(Vector3 pos)
	{
		brokenVoxelsHistory.Add(pos);
		PainterUI.GetInstance().undoButton.interactable = true;
		if (brokenVoxelsHistory.Count > 100)
		{
			brokenVoxelsHistory.RemoveAt(0);
		}
	}

	/// <summary>
	/// Loads a model from the world. isNewModel is false here whatever the model is.
	/// </summary>
	public void LoadModelItem(ModelsManager.Model item)
	{
		ResetHint();
		userModelItem = item;
		modelItem = null;
		isNewModel = false;
		openedFromWorld = true;
		load(item);
	}

	public void LoadModelItem(HomeModelItem item)
	{
		ResetHint();
		modelItem = item;
		userModelItem = null;
		isNewModel = (HomeModelItem.Type.Model == item.type);
		openedFromWorld = false;
		load(item.model);
	}

	public ModelsManager.Model GetModel()
	{
		return model;
	}

	/// <summary>
	/// Fires the open event, resets the booster and cubify UI, and applies the background colour to
	/// both cameras. It then empties the undo history and replaces any previous VoxelModel with a
	/// new prefab instance parented here. Current and target camera values are set equal, so Update
	/// does not animate after a load.
	/// </summary>
	private void load(ModelsManager.Model model)
	{
		modelIsFinishedFlag = false;
		BOManager.GetInstance().OnModelEvent("ModelOpened", model.id, isNewModel);

		PainterUI.GetInstance().UnselectColorBooster();
		PainterUI.GetInstance().ShowCubifyPanel(false, false);

		this.model = model;

		mainCamera.backgroundColor = model.bgColor;
		screenshotCamera.backgroundColor = model.bgColor;

		brokenVoxelsHistory.Clear();
		PainterUI.GetInstance().undoButton.interactable = false;

		if (voxelModel)
		{
			// Destroy takes effect at the end of the frame, but the field is replaced straight
			// away, so nothing here touches the old instance again.
			Destroy(voxelModel.gameObject);
		}
		voxelModel = Instantiate(voxelModelPrefab).GetComponent<VoxelModel>();
		voxelModel.transform.SetParent(transform);

		voxelModel.transform.position = Vector3.zero;
		voxelModel.transform.localScale = Vector3.one;

		voxelModelTargetPosition = voxelModel.transform.position;
		voxelModelTargetRotation = new Vector3(30, 60, 0);
		voxelModel.transform.localEulerAngles = voxelModelTargetRotation;

		if (model.isImageModel)
		{
			CameraDefaultFOV = 86;
			cameraDefaultRotation = new Vector2(0, 0);
		}
		else
		{
			CameraDefaultFOV = 46;
			cameraDefaultRotation = new Vector2(30, 30);
		}
		Camera.main.transform.localEulerAngles = new Vector3(0, 0, 0);
		cameraTargetFieldOfView = Camera.main.fieldOfView = CameraDefaultFOV;
		cameraCurrentRotation = cameraTargetRotation = cameraDefaultRotation;
		cameraCurrentCenterPos = cameraTargetCenterPos = Vector3.zero;
		UtilsUnity.OrbitCameraTo(Camera.main.transform, Vector3.zero, cameraCurrentRotation, -90, 90, true);

		// A home item of Type.Model loads only as MagicaVox. Any other item tries PicaVox first
		// and falls back to MagicaVox when LoadPicaVox returns false.
		if (modelItem)
		{
			if (HomeModelItem.Type.Model == modelItem.type)
			{
				voxelModel.LoadMagicaVox(modelItem.model);
			}
			else
			{
				if (!voxelModel.LoadPicaVox(modelItem.model))
				{
					voxelModel.LoadMagicaVox(modelItem.model);
				}
			}
		}
		else
		{
			if (!voxelModel.LoadPicaVox(userModelItem))
			{
				voxelModel.LoadMagicaVox(userModelItem);
			}
		}
		// Fade is (FOV - 40) / 20, clamped to 0..1. At FOV 46 that gives 0.3, at 60 or wider it
		// gives 1, and at 40 or narrower it gives 0. The same formula is repeated wherever the FOV
		// changes.
		voxelModel.SetNumbersFadeAmount(Mathf.Clamp((Camera.main.fieldOfView - 40) / 20, 0, 1));
	}

	/// <summary>
	/// A null button is allowed and clears the colour. The analytics event fires only for the first
	/// non-null choice after each Show.
	/// </summary>
	public void SetSelectedButton(ColorButton b)
	{
		ResetHint();
		PainterUI.GetInstance().SetSelectedButton(b);
		if (voxelModel)
		{
			voxelModel.SetCurrentColor(b);
		}
		if (!eventFirstChooseColorSent && null != b)
		{
			eventFirstChooseColorSent = true;
			EventsManager.GetInstance().OnEvent("ge_choose_color", b.id.ToString(), true);
		}
    }

    /// <summary>
    /// Outside cubify mode, the hidden dummy hammer button becomes the current colour. In cubify
    /// mode the hammer button is only deselected.
    /// </summary>
    public void OnHammerButtonClick()
	{
		if (!PainterUI.GetInstance().IsInCubifyMode())
		{
			SetSelectedButton(PainterUI.GetInstance().dummyHammerButton);
			PainterUI.GetInstance().hammerButton.SetSelected(true);
		}
		else
		{
			PainterUI.GetInstance().hammerButton.SetSelected(false);
        }
		TutorialsManager.GetInstance().StartTutorial(TutorialsManager.Type.HammerIcon);
	}

    public void OnHammerButtonLongClick()
	{
	}

	/// <summary>
	/// Pops the newest break and restores it. The button stays enabled only while entries remain.
	/// </summary>
	public void OnUndoButtonClicked()
	{
		ResetHint();
		if (brokenVoxelsHistory.Count > 0)
		{
			voxelModel.UndoVoxelBreak(brokenVoxelsHistory[brokenVoxelsHistory.Count - 1]);
			brokenVoxelsHistory.RemoveAt(brokenVoxelsHistory.Count - 1);
            PainterUI.GetInstance().undoButton.interactable = (brokenVoxelsHistory.Count > 0);
        }
    }

	/// <summary>
	/// The event is sent before the dialog, so it is recorded even when the user answers NO. Only
	/// YES recentres, rebuilds the model, clears the colour and empties the undo history.
	/// </summary>
	public void OnUndoButtonLongClick()
	{
		BOManager.GetInstance().OnModelEvent("ModelReconstruct", model.id, isNewModel);

		ResetHint();
		MessageDialog messageDialog = Instantiate(Resources.Load<GameObject>("UI/MessageDialog")).GetComponent<MessageDialog>();
		messageDialog.Init(
			"Are you sure you want to Reconstruct\nthe model?",
			() => {
				EventsManager.GetInstance().OnEvent("ge_rebuild_model", model.id.ToString());

				OnCenterButtonClicked();
				voxelModel.Reconstruct();
				SetSelectedButton(null);
				brokenVoxelsHistory.Clear();
				PainterUI.GetInstance().undoButton.interactable = false;
			},
			null,
			"YES",
			"NO"
		);
		return;
	}

	/// <summary>
	/// With no current colour, the default colour button is selected first. If there is none,
	/// nothing happens.
	/// </summary>
	public void OnShowHintButtonClicked()
	{
		if (null == voxelModel.GetCurrentColor())
		{
			ColorButton cb = PainterUI.GetInstance().GetDefaultColorButton();
			if (null == cb)
			{
				return;
			}
			SetSelectedButton(cb);
		}
		Vector3 camPos, voxelPos;
		if (voxelModel.ShowHint(out camPos, out voxelPos))
		{
			hintEffect.transform.SetParent(voxelModel.transform, true);
			hintEffect.transform.position = voxelPos;
            // The hint is stored in model space, then drawn 0.01 units toward the camera so the
            // voxel surface does not hide it.
            hintPos = voxelModel.transform.InverseTransformPoint(voxelPos);
            hintEffect.transform.position = Vector3.MoveTowards(voxelModel.transform.TransformPoint(hintPos), Camera.main.transform.position, 0.01f);

            hintEffect.SetActive(true);

			// The orientation looking along -camPos, toward the origin, becomes the orbit target.
			// Its pitch is clamped to ±90 and the FOV narrows to 15, and Update eases into the
			// close-up.
			Quaternion rot = Quaternion.LookRotation(-camPos, Vector3.up);
			cameraTargetRotation.x = UtilsUnity.ClampAngle(rot.eulerAngles.x, -90, 90);
			cameraTargetRotation.y = rot.eulerAngles.y;

			cameraTargetFieldOfView = 15;
			cameraTargetCenterPos = voxelPos;
        }
		else
		{
			ResetHint();
		}
    }

    /// <summary>
    /// The effect is moved back under this object before being hidden, so destroying the model does
    /// not destroy the effect with it.
    /// </summary>
    public void ResetHint()
    {
		if (hintEffect.activeSelf)
		{
			hintEffect.transform.SetParent(transform, true);
			hintEffect.SetActive(false);
		}
		if (null != voxelModel)
		{
			voxelModel.ResetHint();
		}
	}

    public void OnEraseButtonClick()
	{
		SetSelectedButton(PainterUI.GetInstance().dummyEraseButton);
		PainterUI.GetInstance().eraseButton.SetSelected(true);
	}

	/// <summary>
	/// The camera centre is reset and the event is sent before the user answers. On YES the model
	/// is destroyed and nulled first, so OnCloseButtonClicked takes its no-model branch and returns
	/// to the world without saving.
	/// </summary>
	public void OnEraseButtonLongClick()
	{
		BOManager.GetInstance().OnModelEvent("ModelReset", model.id, isNewModel);

		ResetHint();
		cameraTargetCenterPos = Vector3.zero;
		MessageDialog messageDialog = Instantiate(Resources.Load<GameObject>("UI/MessageDialog")).GetComponent<MessageDialog>();
		messageDialog.Init(
			"Are you sure you want to remove all colors\nfrom the model?",
			() => {
				EventsManager.GetInstance().OnEvent("ge_reset_model", model.id.ToString());

				WorldManager.GetInstance().ResetItem(model);
				Destroy(voxelModel.gameObject);
				voxelModel = null;
				OnCloseButtonClicked();
			},
			null,
			"YES",
			"NO"
		);
		return;
	}

	/// <summary>
	/// UserData is notified on every call. The spin lasts 2 seconds and turns 720 degrees, and the
	/// share dialog opens once it completes.
	/// </summary>
	public void OnModelFinished()
	{
		modelIsFinishedFlag = true;
		UserData.GetInstance().OnModelFinished();
		if (lastFinishedModelId != model.id)
		{
			lastFinishedModelId = model.id;
			BOManager.GetInstance().OnModelEvent("ModelFinished", model.id, isNewModel);
		}
		OnCenterButtonClicked();
		LeanTween.rotateAround(voxelModel.gameObject, Vector3.up, 720, 2).setEase(LeanTweenType.easeOutSine).setOnComplete(() =>
		{
			OnShareButtonClicked();
		});
	}

    /// <summary>
    /// Puts both cameras at the default FOV and rotation around the origin and snaps the model to
    /// the origin. It also clears the colour and fades numbers fully in. Current and target values
    /// are set together so Update leaves the pose alone.
    /// </summary>
    public void ResetCameraForScreenshot()
	{
		Camera.main.transform.localEulerAngles = new Vector3(0, 0, 0);
		cameraTargetFieldOfView = Camera.main.fieldOfView = CameraDefaultFOV;
		cameraCurrentRotation = cameraTargetRotation = cameraDefaultRotation;
        cameraCurrentCenterPos = cameraTargetCenterPos = Vector3.zero;
        UtilsUnity.OrbitCameraTo(Camera.main.transform, Vector3.zero, cameraCurrentRotation, -90, 90, true);

		screenshotCamera.transform.localEulerAngles = new Vector3(0, 0, 0);
		screenshotCamera.fieldOfView = CameraDefaultFOV;
		UtilsUnity.OrbitCameraTo(screenshotCamera.transform, Vector3.zero, cameraDefaultRotation, -90, 90, true);

		voxelModel.SetCurrentColor(null);
		voxelModel.SetNumbersFadeAmount(1);
		voxelModel.transform.position = voxelModelTargetPosition = Vector3.zero;
	}

	public void ReleaseVoxelModel()
	{
		ResetHint();
		if (voxelModel)
		{
			Destroy(voxelModel.gameObject);
			voxelModel = null;
		}
	}

	/// <summary>
	/// Saves only when the app is being paused and the model reports changes.
	/// </summary>
	private void OnApplicationPause(bool paused)
	{
		if (paused && null != voxelModel && voxelModel.IsDirty())
		{
			voxelModel.SaveVoxToFile();
		}
	}

	/// <summary>
	/// The close button is disabled until the asynchronous save calls back. The unfinished-model
	/// notification and the back event run immediately, not in the callback.
	/// </summary>
	public void OnCloseButtonClicked()
	{
		ResetHint();
		if (voxelModel)
        {
			closeButton.interactable = false;
			ResetCameraForScreenshot();
			// Read before SaveToFile runs, so the callback sees whether the model had changes when
			// closing began.
			bool wasDirty = voxelModel.IsDirty();

			voxelModel.SaveToFile(false, (tex, watermarkTex) =>
			{
				voxelModel.SetNumbersFadeAmount(Mathf.Clamp((Camera.main.fieldOfView - 40) / 20, 0, 1));
				closeButton.interactable = true;
				// For a home item, the thumbnail is updated only when a texture came back, and the
				// world opens on the model only if it had changed. A world item is updated when it
				// had changed, and the world always opens on it.
				if (null != modelItem)
				{
					if (null != tex)
					{
						WorldCategoriesPanel.GetInstance().OnModelItemChanged(modelItem, tex);
						WorldManager.GetInstance().OnModelChanged(modelItem.model);
					}
					if (wasDirty)
					{
						GameManager.GetInstance().ShowWorld(modelItem.model, false);
					}
					else
					{
						GameManager.GetInstance().ShowWorld();
					}
				}
				else
				{
					if (wasDirty)
					{
						WorldCategoriesPanel.GetInstance().OnModelItemChanged(userModelItem, tex);
						WorldManager.GetInstance().OnModelChanged(userModelItem);
					}
					GameManager.GetInstance().ShowWorld(userModelItem, false);
				}
				ReleaseVoxelModel();
			});
		}
		else
		{
			GameManager.GetInstance().ShowWorld();
		}
		if (!modelIsFinishedFlag)
		{
			NotificationsManager.GetInstance().OnUnfinishedModel();
		}
		if (isNewModel)
		{
			EventsManager.GetInstance().OnEvent("ge_back_button_from_painter", "true");
		}
	}

	/// <summary>
	/// Resets every target to the default view. The immediate orbit uses the current rotation
	/// around the origin, and Update then eases rotation, FOV and centre to the defaults.
	/// </summary>
	public void OnCenterButtonClicked()
	{
		ResetHint();
		voxelModelTargetPosition = Vector3.zero;
		voxelModelTargetRotation = new Vector3(30, 60, 0);
		cameraTargetFieldOfView = CameraDefaultFOV;
		cameraTargetRotation = cameraDefaultRotation;
		cameraTargetCenterPos = Vector3.zero;
		UtilsUnity.OrbitCameraTo(Camera.main.transform, Vector3.zero, cameraCurrentRotation, -90, 90, true);
    }

	/// <summary>
	/// The dialog is created before saving. After the save, the volume is rebuilt with greedy
	/// meshing and 0.2 self-shading for display. The callback passed to Init restores culled
	/// meshing without shading, if the model still exists.
	/// </summary>
	public void OnShareButtonClicked()
	{
        BOManager.GetInstance().OnModelEvent("ModelShareOpened", model.id, isNewModel);

        ResetHint();
        ShareDialog dlg = Instantiate(Resources.Load<GameObject>("UI/ShareDialog")).GetComponent<ShareDialog>();
		ResetCameraForScreenshot();
		bool wasDirty = voxelModel.IsDirty();
		voxelModel.SaveToFile(true, (tex, watermarkTex) =>
		{
			voxelModel.SetNumbersFadeAmount(Mathf.Clamp((Camera.main.fieldOfView - 40) / 20, 0, 1));
			if (wasDirty && null != tex)
			{
				if (null != modelItem)
				{
					WorldCategoriesPanel.GetInstance().OnModelItemChanged(modelItem, tex);
					WorldManager.GetInstance().OnModelChanged(modelItem.model);
				}
				else
				{
					WorldCategoriesPanel.GetInstance().Init();
				}
			}
			voxelModel.GetVolume().SelfShadingIntensity = 0.2f;
			voxelModel.GetVolume().MeshingMode = PicaVoxel.MeshingMode.Greedy;
			voxelModel.GetVolume().CreateChunks();
			dlg.Init(model, isNewModel, watermarkTex, voxelModel.gameObject, () =>
			{
				if (null != voxelModel)
				{
					voxelModel.GetVolume().MeshingMode = PicaVoxel.MeshingMode.Culled;
					voxelModel.GetVolume().SelfShadingIntensity = 0;
					voxelModel.GetVolume().CreateChunks();
				}
			});
		});
	}

	public void OnShowNumbersButtonClicked()
	{
		voxelModel.ToggleShowNumbers();
	}

    /// <summary>
    /// Repeated calls during one press are ignored. Only the first records the start time,
    /// position, whether it began on a voxel, and the drag offset.
    /// </summary>
    public void OnMouseDown()
	{
		if (null == voxelModel)
		{
			return;
		}
		if (!mouseDownFlag)
		{
			dragging = false;
			mouseDownOnVoxel = voxelModel.IsMouseOnVoxel();
			mouseDownFlag = true;
			mouseDownTime = Time.time;
			mouseDownPos = Input.mousePosition;

			Vector3 vp = Camera.main.WorldToScreenPoint(voxelModel.transform.position);
			// The pointer is projected at the model's own screen depth (vp.z), so the offset has
			// no depth error.
			mouseDownVoxelModelOffset = voxelModel.transform.position - Camera.main.ScreenToWorldPoint(new Vector3(mouseDownPos.x, mouseDownPos.y, vp.z));
        }
	}

	/// <summary>
	/// A tap is a press that began on a voxel, did not become a stroke, and moved under 10 pixels.
	/// It paints once. All press state is then cleared.
	/// </summary>
	public void OnMouseUp()
	{
		if (mouseDownOnVoxel && !painting && Vector2.Distance(Input.mousePosition, mouseDownPos) < 10)
		{
			bool colorBoosterUsed;
			voxelModel.PaintVoxel(false, out colorBoosterUsed);
		}
		mouseDownFlag = false;
		mouseDownOnVoxel = false;
		painting = false;
	}

	/// <summary>
	/// The first paint of a stroke uses the start effect. Later paints place the splash 2 units
	/// toward the camera and tint it with the painted colour.
	/// </summary>
	public void PlayPaintEffect(bool firstPaint, Vector3 pos, Color32 c)
	{
		lastPaintTime4Tutorial = Time.time;
		ResetHint();
		SoundsManager.GetInstance().PlaySound(SoundsManager.SoundType.PaintCube);
		if (firstPaint)
		{
			PlayStartPaintingEffect(pos, c);
		}
		else
		{
			pos = Vector3.MoveTowards(pos, Camera.main.transform.position, 2);
			paintEffect.transform.position = pos;
            var main = paintEffect.main;
            main.startColor = (Color)c;
			paintEffect.Play();
		}
	}

	/// <summary>
	/// The position is taken from the pointer on the camera's near clip plane, not from the pos
	/// argument, so the effect appears right in front of the camera.
	/// </summary>
	public void PlayStartPaintingEffect(Vector3 pos, Color32 c)
	{
		pos = Input.mousePosition;
		pos.z = Camera.main.nearClipPlane;
		pos = Camera.main.ScreenToWorldPoint(pos);
		startPaintingEffect.transform.position = pos;
        var main = startPaintingEffect.main;
        main.startColor = (Color)c;
        startPaintingEffect.Play();
    }

	void Update()
	{
        if (null == voxelModel)
		{
			return;
		}
        if (Input.GetKeyDown(KeyCode.Escape))
		{
			OnCloseButtonClicked();
		}

		// Checked again in case the close path has already released the model.
		if (null == voxelModel)
		{
			return;
		}

		// Checked at most once per second, and only after 5 seconds without painting. The
		// FindColor tutorial starts for non-image models when the current colour's GetCount is
		// between 1 and 5.
		if (Time.time - lastFindTutorialCheckTime >= 1f && Time.time - lastPaintTime4Tutorial >= 5)
		{
			lastFindTutorialCheckTime = Time.time;
			if (!model.isImageModel && null != voxelModel.GetCurrentColor()
				&& voxelModel.GetCurrentColor().GetCount() > 0
				&& voxelModel.GetCurrentColor().GetCount() < 6)
			{
				TutorialsManager.GetInstance().StartTutorial(TutorialsManager.Type.FindColor);
			}
		}

		// Each frame closes 10% of the gap. Centre easing stops within 0.1 units and FOV easing
		// within 1 degree.
		voxelModel.transform.position = Vector3.Lerp(voxelModel.transform.position, voxelModelTargetPosition, 0.1f);
		if (Vector3.Distance(cameraCurrentCenterPos, cameraTargetCenterPos) > 0.1f)
		{
			cameraCurrentCenterPos = Vector3.Lerp(cameraCurrentCenterPos, cameraTargetCenterPos, 0.1f);
			Camera.main.transform.LookAt(cameraCurrentCenterPos);
		}
		if (Mathf.Abs(cameraTargetFieldOfView - Camera.main.fieldOfView) >= 1)
		{
			Camera.main.fieldOfView = Mathf.Lerp(Camera.main.fieldOfView, cameraTargetFieldOfView, 0.1f);
			voxelModel.SetNumbersFadeAmount(Mathf.Clamp((Camera.main.fieldOfView - 40) / 20, 0, 1));
		}

		// Rotation steps come every 0.05 s while pressed and every 0.03 s otherwise. They close
		// 50% or 30% of the gap and stop within 1 degree. After release, a 10-degree gap becomes
		// 7, then 4.9, and so on.
		float CAMERA_ROTATION_INTERVAL = mouseDownFlag ? 0.05f : 0.03f;
		if (
            Time.time - lastCameraRotationTime >= CAMERA_ROTATION_INTERVAL && 
			Vector2.Distance(cameraCurrentRotation, cameraTargetRotation) > 1)
		{
			lastCameraRotationTime = Time.time;
			if (mouseDownFlag)
			{
				cameraCurrentRotation = Vector2.Lerp(cameraCurrentRotation, cameraTargetRotation, 0.5f);
			}
			else
			{
				cameraCurrentRotation = Vector2.Lerp(cameraCurrentRotation, cameraTargetRotation, 0.3f);
			}
			UtilsUnity.OrbitCameraTo(Camera.main.transform, cameraCurrentCenterPos, cameraCurrentRotation, -90, 90, true);
		}

		if (Input.touchCount == 2)
		{
			// Store both touches.
			Touch touchZero = Input.GetTouch(0);
			Touch touchOne = Input.GetTouch(1);

			// Find the position in the previous frame of each touch.
			Vector2 touchZeroPrevPos = touchZero.position - touchZero.deltaPosition;
			Vector2 touchOnePrevPos = touchOne.position - touchOne.deltaPosition;
			const float eps = 1;
			// This is a pan if a pan has already begun, or if both fingers moved (squared delta
			// over 1) in the same direction on both axes, which makes the products of their deltas
			// positive. Otherwise it is a pinch.
			if (dragging ||
				(
					Mathf.Abs(touchZero.deltaPosition.sqrMagnitude) > eps &&
					Mathf.Abs(touchOne.deltaPosition.sqrMagnitude) > eps &&
					touchZero.deltaPosition.x * touchOne.deltaPosition.x > 0 &&
					touchZero.deltaPosition.y * touchOne.deltaPosition.y > 0
				)
			)
			{
				dragging = true;
				float screenPoint = Camera.main.WorldToScreenPoint(voxelModel.transform.position).z;
				Vector3 vp = Input.mousePosition;
				voxelModelTargetPosition = Camera.main.ScreenToWorldPoint(new Vector3(vp.x, vp.y, screenPoint)) + mouseDownVoxelModelOffset;
			}
			else
			{
                // Find the magnitude of the vector (the distance) between the touches in each frame.
                float prevTouchDeltaMag = (touchZeroPrevPos - touchOnePrevPos).magnitude;
				float touchDeltaMag = (touchZero.position - touchOne.position).magnitude;

				// Find the difference in the distances between each frame.
				float deltaMagnitudeDiff = prevTouchDeltaMag - touchDeltaMag;

				// ... change the field of view based on the change in distance between the touches.
				if (Mathf.Abs(deltaMagnitudeDiff) > 2)
				{
					cameraTargetFieldOfView += deltaMagnitudeDiff * perspectiveZoomSpeed;

					// Clamp the field of view to the limits of the model type.
					if (model.isImageModel)
					{
						cameraTargetFieldOfView = Mathf.Clamp(cameraTargetFieldOfView, 12, 140);
					}
					else
					{
						cameraTargetFieldOfView = Mathf.Clamp(cameraTargetFieldOfView, 12, 80);
					}
				}
			}
		}
		else if (mouseDownFlag)
		{
			// A stroke paints every frame. Only its first call passes firstPaint and vibrates for
			// 50.
			if (painting)
			{
				bool colorBoosterUsed;
				voxelModel.PaintVoxel(firstPaint, out colorBoosterUsed);
				// When PaintVoxel reports the colour booster used, the stroke ends at once. The press
				// flag is cleared so later frames neither paint nor rotate until the next press.
				if (colorBoosterUsed)
				{
					mouseDownFlag = false;
					return;
				}
                if (firstPaint) Vibration.Vibrate(50);
				firstPaint = false;
			}
			else if (mouseDownOnVoxel)
			{
				// A press on a voxel becomes a stroke after 0.25 s within 10 px. Moving farther
				// cancels it, so later frames orbit or pan instead.
				if (Vector2.Distance(Input.mousePosition, mouseDownPos) > 10)
				{
					mouseDownOnVoxel = false;
				}
				else
				{
					if (Time.time - mouseDownTime >= 0.25f)
					{
						painting = true;
						firstPaint = true;
					}
				}
			}
			else if (!model.isImageModel)
			{
				float rotXFactor = 180;
				float rotYFactor = 180;
				// A swipe across the full screen width turns the camera 180 degrees. On a
				// 1080-wide screen, a 60 px upward move lowers the pitch by 10 degrees, clamped to
				// ±90.
				cameraTargetRotation.x = Mathf.Clamp(cameraTargetRotation.x - Input.touches[0].deltaPosition.y / Screen.width * rotYFactor, -90, 90);
				cameraTargetRotation.y = cameraTargetRotation.y + Input.touches[0].deltaPosition.x / Screen.width * rotXFactor;
			}
			else
			{
				// Image models cannot be orbited, so a one-finger drag pans them.
				dragging = true;
				float screenPoint = Camera.main.WorldToScreenPoint(voxelModel.transform.position).z;
				Vector3 vp = Input.mousePosition;
				voxelModelTargetPosition = Camera.main.ScreenToWorldPoint(new Vector3(vp.x, vp.y, screenPoint)) + mouseDownVoxelModelOffset;
			}
		}
		else if (model.isImageModel)
		{
			// When released, an image model's target stays within a quarter of the volume size
			// each way. An XSize of 64 allows ±16.
			float limitX = voxelModel.GetVolume().XSize / 4;
			float limitY = voxelModel.GetVolume().YSize / 4;
			voxelModelTargetPosition.x = Mathf.Clamp(voxelModelTargetPosition.x, -limitX, limitX);
			voxelModelTargetPosition.y = Mathf.Clamp(voxelModelTargetPosition.y, -limitY, limitY);
		}
	}

    /// <summary>
    /// Runs after Update has moved the model and camera. It keeps the hint on its voxel, 1 unit
    /// toward the camera.
    /// </summary>
    void LateUpdate()
    {
		if (hintEffect.activeInHierarchy)
		{
			hintEffect.transform.position = Vector3.MoveTowards(voxelModel.transform.TransformPoint(hintPos), Camera.main.transform.position, 1);
		}
    }
}
