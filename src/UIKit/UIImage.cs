/*
 * Declares an image type whose constructors keep none of their arguments and whose static factory
 * methods all return null, so callers must handle a null image.
 */
using System;
using UnityEngine;

namespace UIKit {
	public class UIImage  {
		public UIImage() {
		}

		public UIImage(String fileName) {
		}

		public UIImage(byte[] data) {
		}

		public static UIImage FromBundle(String name, String bundle) {
		
			return null;
		}

		public static UIImage FromFile(String fileName) {
			return null;
		}

		public static UIImage FromResource(String resourcePath) {
			return null;
		}

		public static UIImage FromAssetBundle(String name, String assetBundle) {
			return null;
		}

		public static UIImage LoadFromData(byte[] data) {
			return null;
		}
	}
}
