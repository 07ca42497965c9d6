// Stand-in for NGUI's UIScrollBar (a slider showing how far a scroll view has moved).
public class UIScrollBar : UISlider { }
