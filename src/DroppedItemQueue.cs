using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Pool of dropped items (coins, diamonds) under this object. Items are split from a total amount, drop to
/// the ground or fly straight to the HUD, and are recycled on arrival (or all at once by RecycleAll);
/// OnObjectRecycled lets the subclass credit each item's value.
/// </summary>
public class DroppedItemQueue : MonoBehaviour
{
	public System.Action<DroppedItem> OnObjectRecycled;
	/// <summary>How far apart the items of one drop land, left and right of the spawn point.</summary>
	public float dropSpread = 1f;

	private Queue<DroppedItem> pool;
	private List<DroppedItem> activeItems;
	private Dictionary<DroppedItemType, GameObject> prefabs;

	protected virtual void Awake()
	{
		pool = new Queue<DroppedItem>();
		activeItems = new List<DroppedItem>();
		prefabs = new Dictionary<DroppedItemType, GameObject>();
	}

	/// <summary>
	/// Drops itemsToSpawn items sharing totalAmount at spawnPos; they land near it and fly to goalPos when
	/// collected.
	/// </summary>
	protected static DroppedItem[] DropItemHelper(DroppedItemQueue queue, double totalAmount, int itemsToSpawn, Vector3 spawnPos, Vector3 goalPos, DroppedItemType type)
	{
		DroppedItem[] items = queue.SpawnItems(totalAmount, itemsToSpawn, type);
		foreach (DroppedItem item in items) {
			Vector3 groundPos = spawnPos + Vector3.right * Random.Range(-queue.dropSpread, queue.dropSpread);
			item.Drop(queue, spawnPos, groundPos, goalPos);
		}
		return items;
	}

	/// <summary>
	/// Spawns itemsToSpawn items sharing totalAmount at beginPos, already flying to targetPos.
	/// </summary>
	protected static DroppedItem[] SpawnAndFlyHelper(DroppedItemQueue queue, double totalAmount, int itemsToSpawn, Vector3 beginPos, Vector3 targetPos, DroppedItemType type)
	{
		DroppedItem[] items = queue.SpawnItems(totalAmount, itemsToSpawn, type);
		foreach (DroppedItem item in items) {
			item.SpawnAndFly(queue, beginPos, targetPos);
		}
		return items;
	}

	/// <summary>
	/// Takes items from the pool (or makes new ones from Prefabs/DroppedItems/&lt;type&gt;); the last one
	/// carries what the even split leaves, so the values add up to totalAmount.
	/// </summary>
	private DroppedItem[] SpawnItems(double totalAmount, int itemsToSpawn, DroppedItemType type)
	{
		if (itemsToSpawn <= 0)
			return new DroppedItem[0];
		DroppedItem[] items = new DroppedItem[itemsToSpawn];
		double share = totalAmount / itemsToSpawn;
		double rest = totalAmount;
		for (int i = 0; i < itemsToSpawn; i++) {
			DroppedItem item = pool.Count > 0 ? pool.Dequeue() : CreateItem(type);
			item.gameObject.SetActive(true);
			item.value = i == itemsToSpawn - 1 ? rest : share;
			rest -= share;
			activeItems.Add(item);
			items[i] = item;
		}
		return items;
	}

	private DroppedItem CreateItem(DroppedItemType type)
	{
		if (!prefabs.ContainsKey(type))
			prefabs[type] = Resources.Load<GameObject>("Prefabs/DroppedItems/" + type);
		GameObject go = Instantiate(prefabs[type]);
		go.transform.SetParent(transform, false);
		return go.GetComponent<DroppedItem>();
	}

	public virtual void ItemBeginFlying(DroppedItem droppedItem, bool isHUD)
	{
	}

	/// <summary>
	/// An item has arrived (or is taken early): OnObjectRecycled sees it as it was, then it returns to the
	/// pool.
	/// </summary>
	public void Recycle(DroppedItem droppedItem)
	{
		if (!activeItems.Remove(droppedItem))
			return;
		if (OnObjectRecycled != null)
			OnObjectRecycled(droppedItem);
		droppedItem.ResetItem();
		pool.Enqueue(droppedItem);
	}

	/// <summary>
	/// Recycles every item still on the ground or in the air.
	/// </summary>
	public void RecycleAll()
	{
		foreach (DroppedItem item in activeItems.ToArray())
			Recycle(item);
	}
}
