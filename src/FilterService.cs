/// <summary>
/// Filters what the player types: as an input's validator, it drops emoji (characters outside the
/// basic plane, their joiners and selectors, and the symbol and dingbat blocks).
/// </summary>
public static class FilterService
{
	public static char RemoveEmoji(string text, int charIndex, char addedChar)
	{
		return IsEmoji(addedChar) ? (char)0 : addedChar;
	}

	static bool IsEmoji(char c)
	{
		return char.IsSurrogate(c)
			|| c == '\u200D'
			|| (c >= '\uFE00' && c <= '\uFE0F')
			|| (c >= '\u2600' && c <= '\u27BF')
			|| (c >= '\u2B00' && c <= '\u2BFF');
	}
}
