/// <summary>
/// Guards the currency calls against values that would corrupt the save.
/// </summary>
public class ExceptionHandlerScript : Singleton<ExceptionHandlerScript>
{
	/// <summary>
	/// False (and an error in the log) for NaN, infinity and negative values.
	/// </summary>
	public bool ValidateNumber(string name, double value)
	{
		if (double.IsNaN(value) || double.IsInfinity(value) || value < 0)
		{
			GHDebug.LogError("ExceptionHandler: " + name + " rejected the invalid value " + value);
			return false;
		}
		return true;
	}
}
