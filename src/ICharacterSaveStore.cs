/// <summary>
/// String key-value store whose reads take a default, with a separate Save call.
/// </summary>
public interface ICharacterSaveStore
{
	string GetString(string key, string defaultValue);

	void SetString(string key, string value);

	void Save();
}
