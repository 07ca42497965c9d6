// Stand-in for NGUI's UILabel (a widget showing text; nothing is drawn, sizes are estimated).
using UnityEngine;

public class UILabel : UIWidget
{
    public enum Effect { None, Shadow, Outline, Outline8 }
    public enum Overflow { ShrinkContent, ClampContent, ResizeFreely, ResizeHeight }

    [SerializeField] string mText = "";
    [SerializeField] int mFontSize = 16;
    [SerializeField] FontStyle mFontStyle = FontStyle.Normal;
    [SerializeField] NGUIText.Alignment mAlignment = NGUIText.Alignment.Automatic;
    [SerializeField] bool mEncoding = true;
    [SerializeField] int mMaxLineCount;
    [SerializeField] Effect mEffectStyle = Effect.None;
    [SerializeField] Color mEffectColor = Color.black;
    [SerializeField] Vector2 mEffectDistance = Vector2.one;
    [SerializeField] Overflow mOverflow = Overflow.ShrinkContent;
    [SerializeField] bool mApplyGradient;
    [SerializeField] Color mGradientTop = Color.white;
    [SerializeField] Color mGradientBottom = new Color(0.7f, 0.7f, 0.7f);
    [SerializeField] int mSpacingX;
    [SerializeField] int mSpacingY;

    public string text
    {
        get { return mText; }
        set
        {
            string t = value ?? "";
            if (mText == t) return;
            mText = t;
            if (mOverflow == Overflow.ResizeFreely || mOverflow == Overflow.ResizeHeight) FitSize();
            MarkAsChanged();
        }
    }

    public int fontSize { get { return mFontSize; } set { mFontSize = Mathf.Clamp(value, 0, 256); } }
    public FontStyle fontStyle { get { return mFontStyle; } set { mFontStyle = value; } }
    public NGUIText.Alignment alignment { get { return mAlignment; } set { mAlignment = value; } }
    public bool supportEncoding { get { return mEncoding; } set { mEncoding = value; } }
    public int maxLineCount { get { return mMaxLineCount; } set { mMaxLineCount = value; } }
    public Effect effectStyle { get { return mEffectStyle; } set { mEffectStyle = value; } }
    public Color effectColor { get { return mEffectColor; } set { mEffectColor = value; } }
    public Vector2 effectDistance { get { return mEffectDistance; } set { mEffectDistance = value; } }
    public Overflow overflowMethod { get { return mOverflow; } set { mOverflow = value; } }
    public bool applyGradient { get { return mApplyGradient; } set { mApplyGradient = value; } }
    public Color gradientTop { get { return mGradientTop; } set { mGradientTop = value; } }
    public Color gradientBottom { get { return mGradientBottom; } set { mGradientBottom = value; } }
    public int spacingX { get { return mSpacingX; } set { mSpacingX = value; } }
    public int spacingY { get { return mSpacingY; } set { mSpacingY = value; } }
    public bool multiLine { get { return mMaxLineCount != 1; } set { mMaxLineCount = value ? 0 : 1; } }

    // Without fonts, a character is taken to be half the font size wide and a line one font size high.
    float charWidth { get { return mFontSize * 0.5f + mSpacingX; } }
    float lineHeight { get { return mFontSize + mSpacingY; } }

    int CharsPerLine { get { return Mathf.Max(1, Mathf.FloorToInt(width / Mathf.Max(1f, charWidth))); } }

    int LineLimit
    {
        get
        {
            int byHeight = Mathf.Max(1, Mathf.FloorToInt((height + mSpacingY) / Mathf.Max(1f, lineHeight)));
            return mMaxLineCount > 0 ? Mathf.Min(mMaxLineCount, byHeight) : byHeight;
        }
    }

    // The part of the text that fits: with ClampContent the text is cut where the box ends.
    public string processedText
    {
        get
        {
            string t = mText ?? "";
            if (mOverflow != Overflow.ClampContent) return t;
            int max = CharsPerLine * LineLimit;
            return t.Length > max ? t.Substring(0, max) : t;
        }
    }

    public Vector2 printedSize
    {
        get
        {
            string t = processedText;
            int len = 0, lines = 1, cur = 0;
            foreach (char c in t)
            {
                if (c == '\n') { lines++; cur = 0; continue; }
                cur++;
                if (mOverflow != Overflow.ResizeFreely && cur > CharsPerLine) { lines++; cur = 1; }
                if (cur > len) len = cur;
            }
            if (t.Length == 0) return Vector2.zero;
            return new Vector2(len * charWidth, lines * lineHeight - mSpacingY);
        }
    }

    // Labels sit at unit scale, so the text's size relative to the scale is its printed size.
    public Vector2 relativeSize { get { return printedSize; } }

    void FitSize()
    {
        Vector2 s = printedSize;
        if (mOverflow == Overflow.ResizeFreely) mWidth = Mathf.Max(minWidth, Mathf.CeilToInt(s.x));
        mHeight = Mathf.Max(minHeight, Mathf.CeilToInt(s.y));
    }

    public void ProcessText() { if (mOverflow == Overflow.ResizeFreely || mOverflow == Overflow.ResizeHeight) FitSize(); }

    public void UpdateNGUIText() { }

    public override void MakePixelPerfect() { FitSize(); }
}
