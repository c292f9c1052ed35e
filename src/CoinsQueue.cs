/*
 * Static entry points spawn coins from one queue instance and send them toward the HUD coin
 * counter. The counter's position is stored relative to the HUD root and refreshed when the icon
 * moves. When a coin is recycled, its value goes to the player's gold, with floating text if it
 * was still on the ground, and the HUD coin icon pulses. Depths are fixed per role: spawns near z
 * -16, flying coins near -21, text at -27, each with a small random jitter.
 */
using UnityEngine;

public class CoinsQueue : DroppedItemQueue {

	private Vector3 coinCounterPosHUD;
	private static int totalCoinOnGround;

	private static CoinsQueue _instance = null;
	/// <summary>
	/// Fetched lazily through InstanceController on first use; Awake stores its own reference
	/// through this getter.
	/// </summary>
	private static CoinsQueue instance
	{
		get { 
			if(_instance == null)
				_instance = InstanceController.GetInstance(typeof(CoinsQueue)) as CoinsQueue;
			return _instance;
		}
	}

	protected override void Awake()
	{
		base.Awake ();
		_instance = instance;
		OnObjectRecycled += OnObjectRecycledHandler;
		Singleton<HUD>.instance.CoinIconPosChangedDelegate += CoinIconPosChangedHandler;
	}

	protected void Start()
	{
		// Offset from the HUD root to the coin sprite; z is forced to -26.
		coinCounterPosHUD = Singleton<HUD>.instance.coinSprite.transform.position - 
			Singleton<HUD>.instance.transform.position;
		coinCounterPosHUD.z = -26f;
	}

	private void OnDestroy()
	{
		OnObjectRecycled -= OnObjectRecycledHandler;
		Singleton<HUD>.instance.CoinIconPosChangedDelegate -= CoinIconPosChangedHandler;
	}

	public static void FlyInGame(double totalAmount, Vector3 beginPos, int itemsToSpawn = 1)
	{
		beginPos.z = -26f;
		DroppedItem[] items = SpawnAndFlyHelper(instance, totalAmount, itemsToSpawn, beginPos, instance.coinCounterPosHUD, DroppedItemType.coin);
		foreach(CoinDroppedItem coinItem in items) {
			coinItem.MakeSmallCoin ();
		}
	}

	/// <summary>
	/// The count is capped at the amount: 2.7 total with 5 items gives (int)2.7 = 2 items, and an
	/// amount below 1 gives 0.
	/// </summary>
	public static void DropInGame(double totalAmount, int _itemsToSpawn = 1) {
		int itemsToSpawn = _itemsToSpawn;
		if (totalAmount < itemsToSpawn)
			itemsToSpawn = (int)totalAmount;
		float zJitter = Random.Range (0, 400) * .001f;
		Vector3 spawnPos = Singleton<PlayerController>.instance.playerSprite.transform.position + new Vector3(0f,1f,0f);
		spawnPos.z = -16f + zJitter;
		Vector3 goalPos = new Vector3 (instance.coinCounterPosHUD.x, instance.coinCounterPosHUD.y, -21f);
		DroppedItem[] items = DropItemHelper(instance, totalAmount, itemsToSpawn, spawnPos, goalPos, DroppedItemType.coin);
		foreach(CoinDroppedItem coinItem in items) {
			coinItem.MakeSmallCoin ();
		}
		totalCoinOnGround += itemsToSpawn;
	}

	public static void DropInGame(double totalAmount, Vector3 spawnPos, int _itemsToSpawn = 1) {
		float zJitter = Random.Range (0, 400) * .001f;
		Vector3 pos = spawnPos;
		pos.z = -16f + zJitter;
		Vector3 goalPos = new Vector3 (instance.coinCounterPosHUD.x, instance.coinCounterPosHUD.y, -21f);
		int itemsToSpawn = _itemsToSpawn;
		if (totalAmount < itemsToSpawn)
			itemsToSpawn = (int)totalAmount;
		// This write persists. Later calls that pass coinCounterPosHUD directly, such as
		// FlyInGame, use z -16 until CoinIconPosChangedHandler resets it to -26.
		instance.coinCounterPosHUD.z = -16f;
		DroppedItem[] items = DropItemHelper(instance, totalAmount, itemsToSpawn, pos, goalPos, DroppedItemType.coin);
		foreach(CoinDroppedItem coinItem in items) {
			coinItem.MakeSmallCoin ();
		}
	}

	/// <summary>
	/// A zero vector means "use the player's position", so a spawn at the exact origin cannot be
	/// asked for.
	/// </summary>
	public static void DropBigInGame(double totalAmount, Vector3 spawnPos = default(Vector3), int _itemsToSpawn = 1) {
		float zJitter = Random.Range (0, 400) * .001f;
		Vector3 pos = spawnPos;
		if (pos == default(Vector3))
			pos = Singleton<PlayerController>.instance.playerSprite.transform.position;
		pos.z = -16f + zJitter;
		int itemsToSpawn = _itemsToSpawn;
		if (totalAmount < itemsToSpawn)
			itemsToSpawn = (int)totalAmount;
		instance.coinCounterPosHUD.z = -16f;
		DroppedItem[] items = DropItemHelper(instance, totalAmount, itemsToSpawn, pos, instance.coinCounterPosHUD, DroppedItemType.coin);
		foreach(CoinDroppedItem coinItem in items) {
			coinItem.MakeBigCoin ();
		}
	}

	public static void CollectAllItems()
	{
		instance.RecycleAll ();
	}

	/// <summary>
	/// Shows the value only for coins still on the ground, then credits the gold and zeroes the
	/// value.
	/// </summary>
	private void OnObjectRecycledHandler(DroppedItem droppedItem)
	{
		if (droppedItem.IsOnGround()) {
			float zJitter = Random.Range (0f, 100f) * .0001f;
			Vector3 pos = droppedItem.transform.position;
			pos.z = -27f + zJitter;
			FadingTextQueue.ShowText (droppedItem.value, pos, GHtk2dFont.TitanOrange, Color.white, 1.1f, .25f, 3f);
		}
		Singleton<PlayerModel>.instance.AddGold (droppedItem.value);
		droppedItem.value = 0;
		Singleton<HUD>.instance.PulseResourceSprite(DroppedItemType.coin);
	}

	/// <summary>
	/// For items not headed to the HUD, shows the value 0 to 1.4 units above the coin and moves the
	/// coin to z ≈ -21.
	/// </summary>
	public override void ItemBeginFlying(DroppedItem droppedItem, bool isHUD)
	{
		base.ItemBeginFlying (droppedItem, isHUD);
		if (!isHUD) {
			float randomPixel = Random.Range (0, 15) * .1f;
			Vector3 textPos = droppedItem.transform.localPosition + new Vector3 (0f, randomPixel, 0f);
			textPos.z = -27f;
			FadingTextQueue.ShowText (droppedItem.value, textPos, GHtk2dFont.TitanOrange, Color.white, 1.1f, .25f, 3f);

			float zJitter = Random.Range (0f, 100f) * .0001f;
			Vector3 pos = droppedItem.transform.localPosition;
			pos.z = -21f + zJitter;
			droppedItem.transform.localPosition = pos;
		}
	}

	private void CoinIconPosChangedHandler(Vector3 pos)
	{
		coinCounterPosHUD = pos - Singleton<HUD>.instance.transform.position;
		coinCounterPosHUD.z = -26f;  	
	}
}
