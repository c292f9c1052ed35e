/// <summary>
/// A model that writes itself into a save dictionary of its save group T and reads itself back.
/// </summary>
public interface ISavable<T>
{
	void SaveToSaveDict(SaveDict<T> saveDict);
	void LoadFromSaveDict(SaveDict<T> saveDict);
}
