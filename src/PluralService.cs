/*
 * Chooses a word's form for a count: any count other than one gets the fixed table's plural, if
 * the table has one.
 */
using System.Collections.Generic;

public static class PluralService {
    private static Dictionary<string, string> _pluralTable = new Dictionary<string, string>() { {"gem", "gems"}, {"cash", "cash"}, {"ticket", "tickets"} };

    public static string Plural(string word, int count)
    {
        string lowerCase = word.Trim();
        if (count == 1)
        {
            return word;
        }

        // The lookup trims and lowercases the word, so " Gem" with count 0 gives "gems", while
        // unknown words come back unchanged.
        if (!_pluralTable.ContainsKey(lowerCase.ToLower()))
        {
            return word;
        }

        return _pluralTable[lowerCase.ToLower()];
    }
}
