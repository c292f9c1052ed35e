/// <summary>
/// Build-wide settings.
/// </summary>
public static class GameModel
{
	public static string appVersion = "1.0";
	// Test builds log more and let the debug paths (e.g. negative diamonds) show their alerts.
	public static bool isTestMode = false;
}
