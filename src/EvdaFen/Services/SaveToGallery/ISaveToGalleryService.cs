/*
 * Saves an image file, given by its path, to the photo album and returns a bool.
 */
namespace EvdaFen.Services.SaveToGallery
{
    public interface ISaveToGalleryService
    {
        bool SaveImageToPhotoAlbum(string sourceFilePath);
    }
}
