/*
 * A single page-indicator dot that switches between two sprites and reports clicks to the callback
 * set in Init.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialBulletItem : MonoBehaviour
{
	public Sprite bulletSprite;
	public Sprite bulletActiveSprite;

	public Image image;

    public int id;

	private System.Action<TutorialBulletItem> onClickCallback;

	public void Init(int id, System.Action<TutorialBulletItem> onClickCallback)
    {
        this.id = id;
        this.onClickCallback = onClickCallback;
    }

	public void SetActive(bool active)
    {
        image.sprite = active ? bulletActiveSprite : bulletSprite;
    }

    public void OnClicked()
    {
        // Init must run before the first click, because the stored callback is called directly.
        onClickCallback(this);
    }
}
