/// <summary>
/// Marks the save group of the models that are saved with the game as a whole.
/// </summary>
public interface ISavableGlobal
{
}
