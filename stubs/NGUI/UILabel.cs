// Stand-in for NGUI's UILabel (a widget showing text; nothing is drawn, so text sizes are estimated).
using UnityEngine;

public class UILabel : UIWidget
{
    [SerializeField] string mText = "";
    [SerializeField] int mFontSize = 16;
    [SerializeField] NGUIText.Alignment mAlignment = NGUIText.Alignment.Automatic;
    [SerializeField] int mMaxLineCount;
    [SerializeField] int mSpacingY;

    public string text
    {
        get { return mText; }
        set
        {
            string t = value ?? "";
            if (mText == t) return;
            mText = t;
            MarkAsChanged();
        }
    }

    public int fontSize { get { return mFontSize; } set { mFontSize = Mathf.Clamp(value, 0, 256); } }
    public NGUIText.Alignment alignment { get { return mAlignment; } set { mAlignment = value; } }
    public int maxLineCount { get { return mMaxLineCount; } set { mMaxLineCount = value; } }
    public int spacingY { get { return mSpacingY; } set { mSpacingY = value; } }

    // Without fonts, a character is taken to be half the font size wide and a line one font size high.
    float CharWidth { get { return Mathf.Max(1f, mFontSize * 0.5f); } }
    float LineHeight { get { return Mathf.Max(1f, mFontSize + mSpacingY); } }
    int CharsPerLine { get { return Mathf.Max(1, Mathf.FloorToInt(width / CharWidth)); } }

    int LineLimit
    {
        get
        {
            int byHeight = Mathf.Max(1, Mathf.FloorToInt((height + mSpacingY) / LineHeight));
            return mMaxLineCount > 0 ? Mathf.Min(mMaxLineCount, byHeight) : byHeight;
        }
    }

    // The part of the text that fits in the label's box, wrapped at its width.
    public string processedText
    {
        get
        {
            string t = mText ?? "";
            int lines = 1, col = 0;
            for (int i = 0; i < t.Length; i++)
            {
                bool newline = t[i] == '\n';
                if (newline || col >= CharsPerLine)
                {
                    if (++lines > LineLimit) return t.Substring(0, i);
                    col = 0;
                }
                if (!newline) col++;
            }
            return t;
        }
    }

    public Vector2 printedSize
    {
        get
        {
            string t = processedText;
            if (t.Length == 0) return Vector2.zero;
            int widest = 0, lines = 1, col = 0;
            foreach (char c in t)
            {
                if (c == '\n' || col >= CharsPerLine) { lines++; col = 0; }
                if (c != '\n') col++;
                if (col > widest) widest = col;
            }
            return new Vector2(widest * CharWidth, lines * LineHeight - mSpacingY);
        }
    }

    // Labels sit at unit scale, so the text's size relative to the scale is its printed size.
    public Vector2 relativeSize { get { return printedSize; } }

    // Pixel perfect: the label takes the height of its printed text.
    public override void MakePixelPerfect()
    {
        Vector2 s = printedSize;
        height = Mathf.CeilToInt(s.y);
    }
}
