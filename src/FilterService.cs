/// <summary>
/// Filters what the player types: as an input's validator, it drops emoji (characters outside the
/// basic plane, their joiners and selectors, and the symbol and dingbat blocks); names and titles
/// are cleaned of emoji and checked before they are sent.
/// </summary>
public static class FilterService
{
	public static char RemoveEmoji(string text, int charIndex, char addedChar)
	{
		return IsEmoji(addedChar) ? (char)0 : addedChar;
	}

	/// <summary>The text without emoji; line breaks are kept only when allowed.</summary>
	public static string RemoveEmoji(string text, bool allowLineBreaks)
	{
		var result = new System.Text.StringBuilder(text.Length);
		foreach (char c in text)
		{
			if (IsEmoji(c) || (!allowLineBreaks && (c == '\n' || c == '\r')))
				continue;
			result.Append(c);
		}
		return result.ToString();
	}

	/// <summary>A name or title is valid when it has something besides blanks and no control characters.</summary>
	public static bool IsValidString(string text)
	{
		if (string.IsNullOrEmpty(text) || text.Trim().Length == 0)
			return false;
		foreach (char c in text)
			if (char.IsControl(c))
				return false;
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
