// Stand-in for NGUI's UITexture (a widget showing a whole texture; Texture2d is the studio's addition).
using UnityEngine;

public class UITexture : UIBasicSprite
{
    [SerializeField] Rect mRect = new Rect(0f, 0f, 1f, 1f);
    [SerializeField] Texture mTexture;
    [SerializeField] Material mMat;

    public override Texture mainTexture
    {
        get { return mTexture != null ? mTexture : (mMat != null ? mMat.mainTexture : null); }
        set { mTexture = value; MarkAsChanged(); }
    }

    public override Material material
    {
        get { return mMat; }
        set { mMat = value; }
    }

    string mTexturePath;

    /// <summary>A Resources path: setting it loads that texture into mainTexture (the studio's addition, bound from view models).</summary>
    public string Texture2d
    {
        get { return mTexturePath; }
        set
        {
            mTexturePath = value;
            mainTexture = string.IsNullOrEmpty(value) ? null : Resources.Load<Texture2D>(value);
        }
    }

    public Rect uvRect
    {
        get { return mRect; }
        set { mRect = value; }
    }

    // Pixel perfect: the widget takes the size of the shown part of its texture.
    public override void MakePixelPerfect()
    {
        Texture tex = mainTexture;
        if (tex == null || (type != Type.Simple && type != Type.Filled)) return;
        SetDimensions(Mathf.RoundToInt(tex.width * mRect.width), Mathf.RoundToInt(tex.height * mRect.height));
    }
}
