/*
 * Animates a sky slot that holds at most one world item. Update keeps swinging swingGo around a
 * -90 degree X tilt. A click spins the held item through two full turns, or spins the ring when
 * the slot is empty. Init runs from Start and sets the first swing range; Update then walks
 * rotLerp between 0 and 1 and picks a new random end angle at each turn.
 */
using UnityEngine;

public class WorldLocationSky : WorldLocation 
{
	public GameObject emptyLocationGo;
	public GameObject swingGo;	// Plane Swing gameobject
	public GameObject rotateGo;	// ring rotation gameobject

	public Collider collider;

	private Vector3 originalPos;
	private Vector3 pos;

	private float rotFrom;
	private float rotTo;
	private float rotLerp;
	/// <summary>
	/// Per-frame step of rotLerp, and its sign is the swing direction; at 0.0075 one sweep takes
	/// about 134 frames.
	/// </summary>
	private float rotLerpSpeed = 0.0075f;
	private float yOffset;

	private bool pauseRotationFlag;

	public override void OnItemAdded(WorldItem item)
	{
		SoundsManager.GetInstance().PlaySound(SoundsManager.SoundType.Spinning);
	}

	public override void SetWorldItem(WorldItem worldItem)
	{
		base.SetWorldItem(worldItem);
	}

	void Awake()
	{
		emptyLocationGo.SetActive(false);
	}

	// Use this for initialization
	void Start () 
	{
		Init();
	}
	
	protected void Init()
	{
		base.Init();

		pos = originalPos = transform.position;

		// Integer Random.Range excludes the maximum, so the tilt is 5, 6 or 7 degrees to each
		// side.
		rotFrom = Random.Range(5, 8);
		rotTo = -rotFrom;
	}

	public override void OnMouseDown()
	{
		if (UtilsUnity.IsPointerOverUIObject()) return;

		base.OnMouseDown();
		SoundsManager.GetInstance().PlaySound(SoundsManager.SoundType.Spinning);

		GameObject obj = rotateGo;
		if (null != worldItem)
		{
			obj = worldItem.gameObject;
		}

		// Cancelling first keeps a second click from stacking a new spin on top of one still
		// running.
		LeanTween.cancel(obj);

		LeanTween.rotateAroundLocal(
			obj, Vector3.up, 
			720f, 
			1.5f).setEase(LeanTweenType.easeOutCubic);
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (!pauseRotationFlag)
		{
		rotLerp += rotLerpSpeed;
		if (rotLerp < 0)
		{
			rotLerp = 0;
			rotLerpSpeed *= -1;
			rotTo = -Random.Range(5, 8);
		}
		else if (rotLerp > 1)
		{
			rotLerp = 1;
			rotLerpSpeed *= -1;
			rotFrom = Random.Range(5, 8);
		}

		swingGo.transform.localRotation = Quaternion.Slerp(Quaternion.Euler(-90 + rotFrom, 0, 0), Quaternion.Euler(-90 + rotTo, 0, 0), Easing.Quadratic.InOut(rotLerp));
		}
	}
}
