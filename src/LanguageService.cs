using System.Collections.Generic;

/// <summary>
/// The game's texts by key, in the one language the game ships with; an unknown key reads as itself.
/// </summary>
public static class LanguageService
{
	public const string CONGRAGULATION = "CONGRAGULATION";

	static readonly Dictionary<string, string> Texts = new Dictionary<string, string>
	{
		{ CONGRAGULATION, "Congratulations" },
	};

	public static string Get(string key)
	{
		string text;
		return Texts.TryGetValue(key, out text) ? text : key;
	}
}
