/*
 * Drives the catalog panel that slides up over the world. It builds one CategoryItem row for each
 * category that has models, switches between the built-in and user model tabs, and forwards model
 * events to every row and then to WorldModelsListPanel. Other code reaches it through the static
 * instance set in Awake, so Init needs ModelsManager's categories and the WorldManager and
 * WorldModelsListPanel instances to exist already. Showing and hiding slide the RectTransform
 * between y 0 and y -1280 and toggle the world, so at the end of a slide only one of the two is
 * visible. Clicking a model opens it in the painter, or for unsubscribed users may route it
 * through a purchase or ad dialog first.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;

public class WorldCategoriesPanel : MonoBehaviour
{

	public WorldDailyGiftButton dailyGiftButton;
	public Image topBarModelButtonImage;
	public Image closeButtonImage;
	public Sprite modelsTabSprite;
	public Sprite modelsTabSelectedSprite;
	public Image modelsTabButtonImage;
	public Sprite userModelsTabSprite;
	public Sprite userModelsTabSelectedSprite;
	public Image userModelsTabButtonImage;
	public GameObject itemPrefab;
	public Transform categoriesItemsParent;
	public GameObject categoriesPanel;
	public ScrollRect categoriesScrollRect;

	/// <summary>
	/// Set by the first Awake only; GetInstance returns null before any Awake has run.
	/// </summary>
	private static WorldCategoriesPanel instance = null;
	private List<CategoryItem> categoriesItems = new List<CategoryItem>();
	private TabType selectedTab;
	private RectTransform rectTransform;
	/// <summary>
	/// Holds the target of the last Show call. It is written before any tween starts, so the open
	/// tween's completion callback can see whether a later Show(false) has overridden it.
	/// </summary>
	private bool isVisible;
	/// <summary>
	/// Update plays the top bar button wiggle once Time.time passes this value.
	/// OnWorldLoadingDialogClosed pushes it 1.5 s ahead, and each wiggle pushes it 6 s ahead.
	/// </summary>
	private float nextTopBarModelAnimationTime;

	private enum TabType
	{
		Models = 0,
		UserModels = 1
	};

	public static WorldCategoriesPanel GetInstance()
	{
		return instance;
	}

	void Awake() 
	{
		// A second copy destroys its own GameObject and returns, so the first one stays the
		// instance.
		if (null != instance) 
		{
			Debug.Log ("Only one instance of WorldCategoriesPanel is allowed!");
			Destroy (gameObject);
			return;
		}
		instance = this;

		rectTransform = GetComponent<RectTransform>();
	}

	/// <summary>
	/// Rebuilds the rows from scratch, so a repeat call such as OnModelsXmlLoaded does not
	/// duplicate them. Unity's Destroy takes effect at the end of the frame, so the list is cleared
	/// by hand as well.
	/// </summary>
	public void Init()
	{
		foreach (Transform item in categoriesItemsParent.transform) 
		{
			Destroy(item.gameObject);
		}
		categoriesItems.Clear ();

		List<int> cs = ModelsManager.GetInstance().GetCategoriesSorted ();
		// i counts every sorted id, including skipped empty categories, so the i < 4 flag follows
		// sorted position rather than row count. Example: if the id at position 1 is empty, rows
		// are made for positions 0, 2 and 3, and all three get true.
		int i = 0;
		Canvas worldUICanvas = WorldManager.GetInstance().worldUI.GetComponent<Canvas>();
		foreach (int id in cs) 
		{
			ModelsManager.Category category = ModelsManager.GetInstance ().GetCategory (id);
			if (category != null && category.models.Count > 0) {
				CategoryItem cat = Instantiate(itemPrefab).GetComponent<CategoryItem>();
				cat.Init (worldUICanvas, categoriesItemsParent, id, i < 4);
				categoriesItems.Add (cat);
			}

			i++;
		}

		WorldModelsListPanel.GetInstance().InitUserModels ();

		// The models list starts hidden, with no animation.
		WorldModelsListPanel.GetInstance().Show (false, false);
	}

	public bool IsVisible ()
	{
		return this.isVisible;
	}

	/// <summary>
	/// Cancels any running tween on the panel first, so an open and a close cannot fight over the
	/// position. Opening hides the world only after the 0.75 s slide ends, and only if the panel is
	/// still meant to be visible. Closing shows the world at once, so it is already there while the
	/// panel slides down.
	/// </summary>
	public void Show(bool show, bool animate = true)
	{
		isVisible = show;

		LeanTween.cancel (gameObject);
		if(animate)
		{
			if (show) 
			{
				SoundsManager.GetInstance ().PlaySound (SoundsManager.SoundType.PopupOpen);

				LeanTween.moveY(rectTransform, 0f, 0.75f).setEase(LeanTweenType.easeInOutSine).setOnComplete(() => 
				{
					if(this.isVisible)
						WorldManager.GetInstance().ShowWorld (false);
				});
			}
			else 
			{
				SoundsManager.GetInstance ().PlaySound (SoundsManager.SoundType.PopupClose);

				WorldManager.GetInstance().ShowWorld (true);
				LeanTween.moveY(rectTransform, -1280f, 0.75f).setEase(LeanTweenType.easeInOutSine);
			}
		}
		else
		{
			WorldManager.GetInstance().ShowWorld (!show);
			// Without animation the panel jumps straight to its end state: y 0 on screen, y -1280
			// off screen.
			rectTransform.anchoredPosition = new Vector2 (0, show ? 0 : -1280);
		}
	}

	public void OnLoadingDialogClosed() 
	{
		dailyGiftButton.Init ();
		dailyGiftButton.OnLoadingDialogClosed ();

		LeanTween.cancel (gameObject);
		// The panel starts part-way up at y -830, then after 0.5 s slides down to the hidden y
		// -1280. isVisible is left unchanged here.
		rectTransform.anchoredPosition = new Vector2 (0, -830);
		LeanTween.moveY(rectTransform, -1280f, 0.75f).setEase(LeanTweenType.easeInOutSine).setDelay(0.5f);
	}

	public void OnWorldLoadingDialogClosed() 
	{
		nextTopBarModelAnimationTime = Time.time + 1.5f;
	}

	public void OnModelsTabButtonClicked()
	{
		setSelectedTab (TabType.Models);
		
		// The built-in tab only asks the models list panel to close itself. The user tab, by
		// contrast, opens the user models list.
		WorldModelsListPanel.GetInstance().OnCloseButtonClicked();

		SoundsManager.GetInstance ().PlaySound (SoundsManager.SoundType.ButtonClick);
	}

	public void OnUserModelsTabButtonClicked()
	{
		setSelectedTab (TabType.UserModels);

		WorldModelsListPanel.GetInstance().ShowUserModels();

		SoundsManager.GetInstance ().PlaySound (SoundsManager.SoundType.ButtonClick);
	}

	/// <summary>
	/// Exactly one of the two tab buttons gets its selected sprite.
	/// </summary>
	void setSelectedTab(TabType tab)
	{
		selectedTab = tab;
		modelsTabButtonImage.sprite = tab == TabType.Models ? modelsTabSelectedSprite : modelsTabSprite;
		userModelsTabButtonImage.sprite = tab == TabType.UserModels ? userModelsTabSelectedSprite : userModelsTabSprite;
	}

	public void OnModelItemClicked(HomeModelItem item)
	{
		// Only unsubscribed users are gated, and only for plain Model items. A premium model opens
		// the unlock purchase dialog. A video ad model opens the ad popup, whose callback records
		// the watch and then opens the model. Both cases return early, without the click sound.
		// Every other case opens the model directly.
		if (!UserData.GetInstance().IsSubscribed()) 
		{
			if(item.model.type == ModelsManager.Model.Type.Premium && item.type == HomeModelItem.Type.Model)
			{
				UtilsUnity.OpenPurchaseDialog(PurchaseDialog.Type.UnlockEverything, item.model);
				return;
			}
			else if(item.model.type == ModelsManager.Model.Type.VideoAd && item.type == HomeModelItem.Type.Model)
			{
				// The choice is recorded before the popup appears; the watch is recorded only in
				// the popup's callback.
				UserData.GetInstance().OnAdModelChosen();

				GameObject adModelPopupDialog = Instantiate(Resources.Load<GameObject>("UI/AdModelPopupDialog"));
				adModelPopupDialog.GetComponent<AdModelPopupDialog>().Init(
					() => {
						UserData.GetInstance().OnAdModelWatched();

						openModel(item);
					}
					,item.model);

				return;
			}
		}

		SoundsManager.GetInstance ().PlaySound (SoundsManager.SoundType.ButtonClick);

		openModel(item);
	}

	public void AddNewModel(ModelsManager.Model model, bool moveToHeadOfList = true, bool openInPainter = false)
	{
		// The list panel is updated first because its returned HomeModelItem is what openModel
		// needs when openInPainter is set.
		HomeModelItem item = WorldModelsListPanel.GetInstance().AddNewModel(model, moveToHeadOfList);

		foreach(CategoryItem categItem in categoriesItems)
		{
			categItem.AddNewModel(model);
		}

		if(openInPainter)
		{
			openModel(item);
		}
	}

	/// <summary>
	/// The world is hidden before the painter is loaded and shown.
	/// </summary>
	void openModel(HomeModelItem item)
	{
		WorldManager.GetInstance().Show(false);

		PainterManager.GetInstance().LoadModelItem(item);

		GameManager.GetInstance ().ShowPainter (null);
	}

	public void OnModelsXmlLoaded()
	{
		Init();
	}

	/// <summary>
	/// Both overloads send the change to every category row first and then to the list panel; one
	/// takes a model, the other a list item.
	/// </summary>
	public void OnModelItemChanged(ModelsManager.Model model, Texture2D newScreenshot)
	{
		foreach (CategoryItem cat in categoriesItems) 
		{
			cat.OnModelItemChanged (model, newScreenshot);
		}

		WorldModelsListPanel.GetInstance().OnModelItemChanged (model, newScreenshot);
	}

	public void OnModelItemChanged(HomeModelItem item, Texture2D newScreenshot)
	{
		foreach (CategoryItem cat in categoriesItems) 
		{
			cat.OnModelItemChanged (item, newScreenshot);
		}

		WorldModelsListPanel.GetInstance().OnModelItemChanged (item, newScreenshot);
	}

	public void UpdatePremiumIcons()
	{
		foreach (CategoryItem cat in categoriesItems) 
		{
			cat.UpdatePremiumIcons ();
		}
		WorldModelsListPanel.GetInstance().UpdatePremiumIcons();
	}

	public void OnModelRemovedFromWorld(ModelsManager.Model model)
	{
		foreach (CategoryItem cat in categoriesItems) 
		{
			cat.OnModelRemovedFromWorld (model);
		}

		WorldModelsListPanel.GetInstance().OnModelRemovedFromWorld (model);
	}

	public void OnModelAddedToWorld(ModelsManager.Model model)
	{
		foreach (CategoryItem cat in categoriesItems) 
		{
			cat.OnModelAddedToWorld (model);
		}

		WorldModelsListPanel.GetInstance().OnModelAddedToWorld (model);
	}

	public void OnModelReset(ModelsManager.Model model)
	{
		foreach (CategoryItem cat in categoriesItems) 
		{
			cat.OnModelReset (model);
		}

		WorldModelsListPanel.GetInstance().OnModelReset (model);
	}

	public void OnTopBarModelButtonClicked()
	{
		// Shrinks the button to half size over 0.1 s, then opens the panel and springs the button
		// back. The catalog event is sent at once, without waiting for the tween.
		LeanTween.scale(topBarModelButtonImage.gameObject, Vector3.one * 0.5f, 0.1f).setOnComplete(()
		=> {
			Show(true);
			LeanTween.scale(topBarModelButtonImage.gameObject, Vector3.one, 0.25f).setEase(LeanTweenType.easeOutBack);
		});

		EventsManager.GetInstance().OnEvent ("ge_open_catalog", string.Empty, true);
	}

	public void OnCloseButtonClicked()
	{
		// Same press effect as the top bar button but faster, and it closes the panel instead of
		// opening it.
		LeanTween.scale (closeButtonImage.gameObject, Vector3.one * 0.5f, 0.075f).setOnComplete (() => 
		{
			Show(false);
			LeanTween.scale (closeButtonImage.gameObject, Vector3.one, 0.2f).setEase(LeanTweenType.easeOutBack);
		});

		SoundsManager.GetInstance ().PlaySound (SoundsManager.SoundType.ButtonClick);
	}

	public void ShowCategoriesPanel(bool show)
	{
		categoriesPanel.SetActive (show);
	}

	void Update()
	{
		// Every 6 s rotates the top bar button 10 degrees and back, ping-ponged 3 times. Its local
		// angles are then set back to zero.
		if (nextTopBarModelAnimationTime < Time.time) 
		{
			nextTopBarModelAnimationTime = Time.time + 6;

			LeanTween.rotateAroundLocal(topBarModelButtonImage.gameObject, Vector3.forward, 10f, 0.05f).setOnComplete (() =>
				{
					LeanTween.rotateAroundLocal(topBarModelButtonImage.gameObject, Vector3.forward, -10f, 0.05f).setOnComplete(() => {
						topBarModelButtonImage.transform.localEulerAngles = Vector3.zero;
					});
				}
			).setLoopPingPong(3);
		}
	}
}
