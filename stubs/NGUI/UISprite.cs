// Stand-in for NGUI's UISprite (a widget showing a named sprite of an atlas).
using UnityEngine;

public class UISprite : UIBasicSprite
{
    [SerializeField] UIAtlas mAtlas;
    [SerializeField] string mSpriteName;

    public UIAtlas atlas
    {
        get { return mAtlas; }
        set { mAtlas = value; }
    }

    public string spriteName
    {
        get { return mSpriteName ?? string.Empty; }   // no sprite: an empty name
        set { mSpriteName = value; }
    }

    public override Material material
    {
        get { return mAtlas != null ? mAtlas.spriteMaterial : null; }
        set { }
    }

    public override Texture mainTexture
    {
        get { return mAtlas != null ? mAtlas.texture : null; }
        set { }
    }

    // Pixel perfect: the widget takes the size of its sprite.
    public override void MakePixelPerfect()
    {
        UISpriteData sp = mAtlas != null ? mAtlas.GetSprite(mSpriteName) : null;
        if (sp == null || (type != Type.Simple && type != Type.Filled)) return;
        SetDimensions(sp.width + sp.paddingLeft + sp.paddingRight, sp.height + sp.paddingTop + sp.paddingBottom);
    }
}
