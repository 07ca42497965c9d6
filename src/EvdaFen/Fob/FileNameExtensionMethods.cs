/*
 * Classifies file names by their lowercased extension against fixed lists of image, definition and
 * material extensions, and strips image extensions from names.
 */
using System;
using System.IO;
using System.Linq;

namespace EvdaFen.Fob
{
    public static class FileNameExtensionMethods
    {
        /// <summary>
        /// Global switch read by GetPathWithoutImageExtension; while it is false, names pass
        /// through unchanged.
        /// </summary>
        public static bool StripImageExtension = true;
        
        private static string[] imageExtensions = new[] { ".astc", ".pvr", ".png", ".jpg" };
        private static string[] subImageExtensions = new[] { ".etc1", ".etc2" };
        private static string[] definitionFileExtensions = new[] { ".fop", ".sip", ".sgp", ".act", ".ita", ".cos" };
        private static string[] materialDefinitionFileExtensions = new[] { ".mtl" };

        public static bool HasImageExtension(this string fileName)
        {
            // The match is case-insensitive because the extension is lowercased first; a null name
            // throws here, since Path.GetExtension returns null for it.
            var extension = Path.GetExtension(fileName).ToLowerInvariant();
            return imageExtensions.Contains(extension);
        }

        public static bool HasDefinitionFileExtension(this string fileName)
        {
            var extension = Path.GetExtension(fileName).ToLowerInvariant();
            return definitionFileExtensions.Contains(extension);
        }

        public static bool HasMaterialDefinitionFileExtension(this string fileName)
        {
            var extension = Path.GetExtension(fileName).ToLowerInvariant();
            return materialDefinitionFileExtensions.Contains(extension);
        }
        
        /// <summary>
        /// Removes one image extension and then one sub-image extension, in that order:
        /// "Rock.etc2.PVR" loses ".PVR" and then ".etc2", giving "Rock". Only the suffix length is
        /// cut, so the stem keeps its original case, and a name whose only extension is ".etc1" is
        /// stripped as well.
        /// </summary>
        public static string GetPathWithoutImageExtension(this string fileName)
        {
            if (StripImageExtension)
            {
                var imageExtension = Path.GetExtension(fileName).ToLowerInvariant();
                if (imageExtensions.Contains(imageExtension))
                {
                    fileName = fileName.Substring(0, fileName.Length - imageExtension.Length);
                }

                var subImageExtension = Path.GetExtension(fileName).ToLowerInvariant();
                if (subImageExtensions.Contains(subImageExtension))
                {
                    fileName = fileName.Substring(0, fileName.Length - subImageExtension.Length);
                }
            }

            return fileName;
        }
    }
}
