using System.IO;

namespace EvdaFen.IO
{
    /// <summary>
    /// Reads one content file, by name through FileRequestManager or by absolute path.
    /// </summary>
    public class FileRequest
    {
        public byte[] Data { get; private set; }

        public void Load(string fileName)
        {
            LoadAbsolute(FileRequestManager.FilePath(fileName));
        }

        public void LoadAbsolute(string path)
        {
            Data = File.ReadAllBytes(path);
        }

        public Stream LoadAsStream(string fileName)
        {
            return LoadAbsoluteAsStream(FileRequestManager.FilePath(fileName));
        }

        public Stream LoadAbsoluteAsStream(string path)
        {
            return File.OpenRead(path);
        }
    }
}
