/// <summary>
/// Results a spin can report, plus the two wheels, Skins and Abilities.
/// </summary>
public enum SpinResult
{
	Success,
	DailyUsed,
	InvalidCatalog
}

public enum SpinWheel
{
	Skins,
	Abilities
}
