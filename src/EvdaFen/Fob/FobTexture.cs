namespace EvdaFen.Fob
{
    /// <summary>
    /// A texture a FOB file names, known by its path and its resource id.
    /// </summary>
    public class FobTexture
    {
        public string m_path;
        public int m_resourceID;
    }
}
