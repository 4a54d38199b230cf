/// <summary>
/// Language choices; System is -1, so Portuguese through Italian number from zero.
/// </summary>
public enum GameLanguage
{
	System = -1,
	Portuguese,
	English,
	Spanish,
	French,
	German,
	Italian
}
