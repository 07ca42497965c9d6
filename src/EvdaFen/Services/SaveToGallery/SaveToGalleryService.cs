using UnityEngine;

namespace EvdaFen.Services.SaveToGallery
{
    /// <summary>
    /// Saves pictures to the device's photo album. This platform has no photo album, so nothing is
    /// saved.
    /// </summary>
    public class SaveToGalleryService : ISaveToGalleryService
    {
        public bool SaveImageToPhotoAlbum(string sourceFilePath)
        {
            Debug.Log("SaveToGallery: no photo album on this platform, " + sourceFilePath + " not saved");
            return false;
        }
    }
}
