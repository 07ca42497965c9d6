using UnityEngine;

namespace EvdaFen.Imaging
{
	public static class Texture2DExtensionMethods
	{
		/// <summary>
		/// Loads one of the decoder's textures (0 the image, 1 the alpha of an ETC1 pair) into the
		/// texture, which must have the decoder's size and format.
		/// </summary>
		public static void LoadImageRaw(this Texture2D texture, TextureDecoder decoder, int index = 0, bool makeNoLongerReadable = false)
		{
			texture.LoadRawTextureData(decoder.RawDataList[index]);
			texture.Apply(false, makeNoLongerReadable);
		}
	}
}
