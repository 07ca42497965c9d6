/*
 * Holds a normal image, a highlighted image and a highlight flag.
 */
using UnityEngine;

namespace UIKit {
	public class UIImageView : UIView {
		public UIImage Image;
		public UIImage HighlightedImage;
		public bool HighLighted;

		public UIImageView() {
		}
	}
}
