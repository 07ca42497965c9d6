/*
 * Displays one style tag as a capitalized name and a score, both tinted with a fixed color for
 * that tag. A null tag or a zero score hides both labels.
 */
using UnityEngine;
using System.Collections.Generic;
using SellaZo.Models.DB;

public class StyleScore : MonoBehaviour
{
    public UILabel StyleTagName;
    public UILabel StyleTagScore;

    /// <summary>
    /// Filled on first access through _colorDict.
    /// </summary>
    Dictionary<string, Color> _varColorDict; // lazy

    Dictionary<string, Color> _colorDict
    {
        get
        {
            if(_varColorDict == null)
            {
                _varColorDict = new Dictionary<string, Color>();
                // Keys are lowercase and compared case-sensitively.
                _varColorDict.Add("casual", new Color(0.97f, 0.31f, 0.12f));
                _varColorDict.Add("classy", new Color(0.16f, 0.67f, 0.89f));
                _varColorDict.Add("cute", new Color(1.00f, 0.48f, 0.67f));
            }
            return _varColorDict;
        }
    }

    SellaZo.Models.DB.StyleTag _styleTag;

    public StyleTag StyleTag
    {
        get
        {
            return _styleTag;
        }
        set
        {
            // Only a tag that gets shown is stored, so after a null or zero-score value the getter
            // still returns the previous tag.
            if(value == null || value.Score == 0)
            {
                StyleTagName.gameObject.SetActive(false);
                StyleTagScore.gameObject.SetActive(false);
            }
            else
            {
                StyleTagName.gameObject.SetActive(true);
                StyleTagScore.gameObject.SetActive(true);
			    _styleTag = value;
                StyleTagName.text = FirstLetterToUpper(value.TagName);
                StyleTagScore.text = value.Score.ToString();
                // change color
                StyleTagName.color = _colorDict[value.TagName];
                StyleTagScore.color = _colorDict[value.TagName];
            }
        }
    }

    string FirstLetterToUpper(string str)
    {
        if (str == null)
            return null;

        // Turns "casual" into "Casual". A single character is upper-cased whole, and an empty
        // string comes back empty.
        if (str.Length > 1)
            return char.ToUpper(str[0]) + str.Substring(1);

        return str.ToUpper();
    }
}
