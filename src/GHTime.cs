using System;

/// <summary>
/// The game clock: the device clock corrected by the offset to the server's clock, learned by
/// SyncServerTime.
/// </summary>
public class GHTime : Singleton<GHTime>
{
	private static TimeSpan serverOffset = TimeSpan.Zero;
	public static bool isSynced { get; private set; }

	public static DateTime currentTimeUTC
	{
		get { return DateTime.UtcNow + serverOffset; }
	}

	public static DateTime currentTime
	{
		get { return DateTime.Now + serverOffset; }
	}

	void Awake()
	{
		serverOffset = TimeSpan.Zero;
		isSynced = false;
	}

	/// <summary>
	/// Asks the server for its time (always with forceSync, else only until the first success) and
	/// hands the corrected UTC time to onSuccess; onFail when the server can't be reached.
	/// </summary>
	public void SyncServerTime(bool forceSync, Action<DateTime> onSuccess, Action onFail)
	{
		if (!forceSync && isSynced)
		{
			if (onSuccess != null) onSuccess(currentTimeUTC);
			return;
		}
		ServerAPI.GetServerTime((ServerResponse response) =>
		{
			DateTime serverTime = response.IsSuccess ? response.GetValueOrDefault<DateTime>("server_time", default(DateTime)) : default(DateTime);
			if (serverTime != default(DateTime))
			{
				serverOffset = serverTime - DateTime.UtcNow;
				isSynced = true;
				if (onSuccess != null) onSuccess(currentTimeUTC);
			}
			else if (onFail != null)
			{
				onFail();
			}
		});
	}
}
