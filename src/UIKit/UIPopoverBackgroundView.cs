/*
 * Holds arrow placement values for a popover background: direction, offset, base, height.
 */
namespace UIKit {
    public class UIPopoverBackgroundView : UIView {
        public UIPopoverArrowDirection ArrowDirection;
        public float ArrowOffset;
        public float ArrowBase;
        public float ArrowHeight;
    }
}
