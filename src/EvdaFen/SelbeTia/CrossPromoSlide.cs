/*
 * Holds one slide's title, content, avatar and raw animation set, and derives face and body
 * animation ids from the first entry of the first frame, caching each once found.
 */
using System.Collections;

namespace EvdaFen.SelbeTia
{
	/// <summary>
	/// Cross promo slide.
	/// </summary>
	public class CrossPromoSlide
	{
		public CrossPromoSlide()
		{
		}
		
		/// <summary>
		/// Expected shape is a list of frames, each a list whose first item is a list of ids; the
		/// face id is at index 0 and the body id at index 1.
		/// </summary>
		ArrayList animationSet = null;
		string title = string.Empty;
		string content = string.Empty;
		string avatar = string.Empty;
		/// <summary>
		/// -1 means not yet read, and a found id is cached here.
		/// </summary>
		int faceAnimId = -1;
		int bodyAnimId = -1;
		
		public string Title {
			get {
				return title;
			}
			set {
				title = value;
			}
		}
		
		public string Content {
			get {
				return content;
			}
			set {
				content = value;
			}
		}
		
		public string Avatar {
			get {
				return avatar;
			}
			set {
				avatar = value;
			}
		}
		
		public ArrayList AnimationSet {
			get {
				return animationSet;
			}
			set {
				animationSet = value;
			}
		}
		
		public int FaceAnimId {
			get {
				// For an animation set [[[3,8]]], this gives face 3 and body 8; when the shape is
				// missing it returns 0 without caching, so later calls look again.
				if (faceAnimId < 0) {
					if (AnimationSet != null && AnimationSet.Count > 0) {
						ArrayList frame = AnimationSet[0] as ArrayList;
						if (frame != null && frame.Count > 0) {
							ArrayList anims = frame[0] as ArrayList;
							if (anims != null && anims.Count > 0) {
								faceAnimId = int.Parse(anims[0].ToString());
								return faceAnimId;
							}
						}
					}
				} else {
					return faceAnimId;
				}
				return 0;
			}
		}
		
		public int BodyAnimId {
			get {
				if (bodyAnimId < 0) {
					if (AnimationSet != null && AnimationSet.Count > 0) {
						ArrayList frame = AnimationSet[0] as ArrayList;
						if (frame != null && frame.Count > 0) {
							ArrayList anims = frame[0] as ArrayList;
							// Needs at least two ids, so [[[3]]] gives body 0 while face is 3.
							if (anims != null && anims.Count > 1) {
								bodyAnimId = int.Parse(anims[1].ToString());
								return bodyAnimId;
							}
						}
					}
				} else {
					return bodyAnimId;
				}
				return 0;
			}
		}
	}
}
