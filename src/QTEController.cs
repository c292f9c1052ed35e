/*
 * Counts time only while the clan ship is in. It offers a ClanShip event once a random interval
 * between qteIntervalMin and qteIntervalMax seconds has built up, and keeps at most one event
 * active at a time.
 */
using UnityEngine;

/// <summary>
/// Quick-time events: while the clan ship is in, a ClanShip event is offered now and then (OnQTEReady) and
/// withdrawn after qteDuration seconds (OnQTEExpired).
/// </summary>
public class QTEController : Singleton<QTEController>
{
	public System.Action<QTEType> OnQTEReady;
	public System.Action<QTEType> OnQTEExpired;

	public float qteIntervalMin = 60f;
	public float qteIntervalMax = 120f;
	public float qteDuration = 10f;

	private QTEType activeQTE = QTEType.None;
	private float timer;
	private float nextQTETime;
	private float expireTimer;

	void Start()
	{
		nextQTETime = Random.Range(qteIntervalMin, qteIntervalMax);
	}

	void Update()
	{
		bool shipIn = Singleton<ClanShipController>.instance.isShipIn;
		if (activeQTE != QTEType.None) {
			expireTimer -= Time.deltaTime;
			// An active event ends after qteDuration or as soon as the ship leaves. The interval
			// timer does not run meanwhile.
			if (expireTimer <= 0f || (activeQTE == QTEType.ClanShip && !shipIn))
				ExpireQTE();
			return;
		}
		if (!shipIn)
			return;
		timer += Time.deltaTime;
		if (timer >= nextQTETime)
			StartQTE(QTEType.ClanShip);
	}

	public void StartQTE(QTEType type)
	{
		// The old event is expired first, so listeners see its expiry before the new one is ready.
		if (activeQTE != QTEType.None)
			ExpireQTE();
		timer = 0f;
		nextQTETime = Random.Range(qteIntervalMin, qteIntervalMax);
		activeQTE = type;
		expireTimer = qteDuration;
		if (OnQTEReady != null)
			OnQTEReady(type);
	}

	private void ExpireQTE()
	{
		QTEType type = activeQTE;
		// Cleared before the callback, so a handler that calls StartQTE does not expire the same
		// event twice.
		activeQTE = QTEType.None;
		if (OnQTEExpired != null)
			OnQTEExpired(type);
	}
}
