// Stand-in for NGUI's NGUIText (text layout settings; only the alignment enum is called).
public static class NGUIText
{
    public enum Alignment { Automatic, Left, Center, Right, Justified }
}
