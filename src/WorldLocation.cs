/*
 * Base class for a world spot that can hold one WorldItem. It registers itself with WorldManager
 * on Start, supplies the parent transform for its item, and when pressed while empty opens
 * WorldModelsPanel for its type and id. Subclasses override the virtual hooks.
 */
using UnityEngine;

public class WorldLocation : MonoBehaviour
{
	public int id;
	public ModelsManager.Model.WorldLocationType type;

	public Transform worldItemParent;

	protected WorldItem worldItem;

	/// <summary>
	/// Uses its own transform when no parent has been assigned.
	/// </summary>
	public virtual Transform GetWorldItemParent()
	{
		if (null != worldItemParent) 
		{
			return worldItemParent;
		}

		return transform;
	}

	public virtual void OnItemAdded(WorldItem item)
	{
	}

	public virtual void OnItemSelected(WorldItem item)
	{
	}

	public virtual void SetWorldItem(WorldItem worldItem)
	{
		this.worldItem = worldItem;
	}

	public virtual void OnMouseDown()
	{
		if (null == worldItem) 
		{
			WorldModelsPanel.GetInstance().Show(true, type, id);
		}
	}

	public WorldItem GetWorldItem()
	{
		return this.worldItem;
	}

	void Start()
	{
		Init ();
	}

	protected virtual void Init()
	{
		WorldManager.GetInstance ().RegisterWorldLocation (this);
	}
}
