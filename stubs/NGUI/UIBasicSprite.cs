// Stand-in for NGUI's UIBasicSprite (draw type, fill amount, flip and gradient shared by sprites and textures).
using UnityEngine;

public abstract class UIBasicSprite : UIWidget
{
    public enum Type { Simple, Sliced, Tiled, Filled, Advanced }
    public enum Flip { Nothing, Horizontally, Vertically, Both }

    [SerializeField] protected Type mType = Type.Simple;
    [SerializeField] protected float mFillAmount = 1f;
    [SerializeField] protected Flip mFlip = Flip.Nothing;

    public Color gradientBottom = new Color(0.7f, 0.7f, 0.7f);

    public virtual Type type { get { return mType; } set { mType = value; } }
    public float fillAmount { get { return mFillAmount; } set { mFillAmount = Mathf.Clamp01(value); } }
    public Flip flip { get { return mFlip; } set { mFlip = value; } }
}
