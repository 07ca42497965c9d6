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

	/// <summary>
	/// The text without its emoji characters, trimmed when asked.
	/// </summary>
	public static string RemoveEmoji(string text, bool trim)
	{
		var sb = new System.Text.StringBuilder(text.Length);
		foreach (char c in text)
		{
			if (!IsEmoji(c))
				sb.Append(c);
		}
		return trim ? sb.ToString().Trim() : sb.ToString();
	}

	/// <summary>
	/// A string is usable as a name or text when it has a visible character and no control characters.
	/// </summary>
	public static bool IsValidString(string text)
	{
		if (string.IsNullOrEmpty(text) || text.Trim().Length == 0)
			return false;
		foreach (char c in text)
		{
			if (char.IsControl(c))
				return false;
		}
		return true;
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
