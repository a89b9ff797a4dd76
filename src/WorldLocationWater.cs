/*
 * Floats a sea slot on the animated water and rocks it around Z. Each Update samples the wave
 * height under the start position from waterMaterial, adds yOffset, and eases the tilt between
 * random angles. A click dips the slot 0.5 down, adds 15 degrees of extra tilt and speeds up the
 * rocking, and all three decay over later frames.
 */
using UnityEngine;

public class WorldLocationWater : WorldLocation 
{
	public Material waterMaterial;
	public GameObject emptyLocationGo;

	public Collider collider;

	private Vector3 originalPos;
	private Vector3 pos;

	private float rotFrom;
	private float rotTo;
	private float rotLerp;
	private float rotLerpSpeed = 0.005f;
	private float yOffset;
	private float rotOffset;

	public override void OnItemAdded(WorldItem item)
	{
		SoundsManager.GetInstance().PlaySound(SoundsManager.SoundType.WaterSplash);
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

		// Integer Random.Range excludes 5, so the tilt is 3 or 4 degrees.
		rotFrom = Random.Range(3, 5);
		rotTo = -rotFrom;
	}

	public override void OnMouseDown()
	{
		if (UtilsUnity.IsPointerOverUIObject()) return;

		base.OnMouseDown();

		yOffset = -0.5f;
		rotOffset = 15;
		rotLerpSpeed = 0.01f;

		SoundsManager.GetInstance().PlaySound(SoundsManager.SoundType.WaterSplash);
	}
	
	// Update is called once per frame
	void Update () 
	{
		float y = LPWAsset.Displacement.Get(originalPos, waterMaterial);
		transform.position = new Vector3(transform.position.x, y + yOffset, transform.position.z);
		// Keeping 90% of the dip per frame, -0.5 shrinks to about -0.17 after ten frames.
		yOffset = Mathf.Lerp(yOffset, 0, 0.1f);

		rotOffset = Mathf.Lerp(rotOffset, 0, 0.015f);

		// rotOffset keeps 98.5% per frame, so 15 drops below 5 after about 73 frames; until then
		// rotLerp moves at double speed.
		if (rotOffset > 5)
		{
			rotLerp += rotLerpSpeed * 2;
		}
		else
		{
			// The tap's kick is over: back to the base speed, keeping the swing direction.
			rotLerpSpeed = rotLerpSpeed > 0 ? 0.005f : -0.005f;
			rotLerp += rotLerpSpeed;
		}
		if (rotLerp < 0)
		{
			rotLerp = 0;
			rotLerpSpeed *= -1;
			rotTo = -Random.Range(3, 5);
		}
		else if (rotLerp > 1)
		{
			rotLerp = 1;
			rotLerpSpeed *= -1;
			rotFrom = Random.Range(3, 5);
		}

		// The offset widens both ends, so a fresh kick adds up to 15 degrees on each side of the
		// swing.
		transform.rotation = Quaternion.Slerp(Quaternion.Euler(0, 0, rotFrom + rotOffset), Quaternion.Euler(0, 0, rotTo - rotOffset), Easing.Sinusoidal.InOut(rotLerp));
	}
}
