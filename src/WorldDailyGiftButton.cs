/*
 * Shows a daily gift button while today's daily model can still be collected, shakes it every 3
 * seconds, and on click adds that model to the user's models and opens it in the painter. Init
 * must run before OnLoadingDialogClosed, which shows the button only if Init kept a model.
 */
using UnityEngine;
using System;

public class WorldDailyGiftButton : MonoBehaviour 
{
	private ModelsManager.Model model;

	private float nextGiftShakeAnimationTime;

	public void Init()
	{
		// The model is looked up by today's date and by whole days since app start. It is dropped
		// if it is already owned, failed to download, or is still pending.
		this.model = ModelsManager.GetInstance ().GetDailyModel (DateTime.Now.ToString ("yyyy/MM/dd"), (DateTime.Now - HomeDailyGiftsPanel.AppStartDate).Days);
		if(this.model != null && (ModelsManager.GetInstance().HasModel(model.id) || this.model.downloadFailedFlag || this.model.pendingDownloadFlag))
			this.model = null;
	}

	public void OnLoadingDialogClosed() 
	{
		if(model != null)
		{
			gameObject.SetActive(true);
			transform.localScale = Vector3.zero;
			LeanTween.scale(gameObject, Vector3.one, 0.3f).setEase(LeanTweenType.easeOutBack).setDelay(0.5f).setOnStart (() => {
				SoundsManager.GetInstance ().PlaySound (SoundsManager.SoundType.PopupOpen);
			});
			nextGiftShakeAnimationTime = Time.time + 1;
		}
	}

	public void OnClicked()
	{
		SoundsManager.GetInstance ().PlaySound (SoundsManager.SoundType.ButtonClick);

		LeanTween.cancel (gameObject);
		transform.localScale = Vector3.one * 0.5f;
		LeanTween.scale (gameObject, Vector3.one, 0.5f).setEase (LeanTweenType.easeOutBounce).setOnComplete (() => {

			// The download flags are read again at click time, not only in Init.
			if(model == null || model.downloadFailedFlag || model.pendingDownloadFlag)
			{
				UtilsUnity.ShowMessageDialog ("Something went wrong.");
			}
			else
			{
				if(ModelsManager.GetInstance().AddDailyModel2UsersModels(model))
				{
					WorldCategoriesPanel.GetInstance ().AddNewModel (model, true, true);
					// Cleared after success, so a second click reports an error instead of adding
					// the model twice.
					model = null;
					UserData.GetInstance ().OnGiftCollected ();
				}
				else
				{
					UtilsUnity.ShowMessageDialog ("Something went wrong.");
				}
			}

			LeanTween.scale (gameObject, Vector3.zero, 0.5f).setOnComplete (() => {
				gameObject.SetActive (false);
			});
		});
	}

	void Update()
	{
		if (nextGiftShakeAnimationTime < Time.time) 
		{
			nextGiftShakeAnimationTime = Time.time + 3;

			shakeDailyGiftButton ();
		}
	}

	void shakeDailyGiftButton()
	{
		LeanTween.rotateAroundLocal (gameObject, Vector3.forward, 10, 0.05f).setLoopPingPong(4);
	}
}
