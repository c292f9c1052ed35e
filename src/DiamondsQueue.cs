using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Diamonds flying into the HUD's diamond counter; each credits its value to PlayerModel when it arrives
/// (or when RecycleAll takes it early).
/// </summary>
public class DiamondsQueue : DroppedItemQueue
{
	/// <summary>The HUD's diamond counter, where flying diamonds go.</summary>
	public Vector3 diamondCounterPos = new Vector3(-3.5f, 9f, -26f);

	private Dictionary<DroppedItem, DiamondTransactionType> transactionTypes = new Dictionary<DroppedItem, DiamondTransactionType>();

	private static DiamondsQueue _instance = null;
	public static DiamondsQueue instance
	{
		get {
			if (_instance == null)
				_instance = InstanceController.GetInstance(typeof(DiamondsQueue)) as DiamondsQueue;
			return _instance;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		_instance = this;
		OnObjectRecycled += OnObjectRecycledHandler;
	}

	/// <summary>
	/// count diamonds sharing amount fly from position to the counter; nothing flies for an amount under 1.
	/// </summary>
	public static void FlyInHUD(int amount, Vector3 position, DiamondTransactionType diamondTransactionType, int count)
	{
		if (amount <= 0 || count <= 0)
			return;
		if (count > amount)
			count = amount;
		DroppedItem[] items = SpawnAndFlyHelper(instance, amount, count, position, instance.diamondCounterPos, DroppedItemType.diamond);
		foreach (DroppedItem item in items) {
			instance.transactionTypes[item] = diamondTransactionType;
		}
	}

	private void OnObjectRecycledHandler(DroppedItem droppedItem)
	{
		int amount = (int)System.Math.Round(droppedItem.value);
		droppedItem.value = 0;
		DiamondTransactionType diamondTransactionType;
		if (!transactionTypes.TryGetValue(droppedItem, out diamondTransactionType))
			return;
		transactionTypes.Remove(droppedItem);
		Singleton<PlayerModel>.instance.AddDiamonds(amount, diamondTransactionType);
	}
}
