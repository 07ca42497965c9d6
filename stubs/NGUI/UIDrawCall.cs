// Stand-in for NGUI's UIDrawCall (panel clipping modes and render queue; nothing is drawn).
public class UIDrawCall
{
    public enum Clipping { None = 0, TextureMask = 1, SoftClip = 3, ConstrainButDontClip = 4 }

    public int renderQueue;
}
