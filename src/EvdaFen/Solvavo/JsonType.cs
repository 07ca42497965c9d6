/*
 * Defines string type tags: none, face_shape, and the skin, eye, lip, eyebrow and eyelash colors.
 * AllTypes lists all seven in declaration order.
 */
namespace EvdaFen.Solvavo
{
	public static class JsonType
	{
		public const string None = "none";
		public const string FaceShape = "face_shape";
		public const string SkinColor = "skin_color";
		public const string EyeColor = "eye_color";
		public const string LipColor = "lip_color";
		public const string EyebrowColor = "eyebrow_color";
		public const string EyelashColor = "eyelash_color";

		public static string[] AllTypes =
			new string[] { None, FaceShape, SkinColor, EyeColor, LipColor, EyebrowColor, EyelashColor };
	}
}
