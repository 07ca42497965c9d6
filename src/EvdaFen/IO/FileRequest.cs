using System.IO;

namespace EvdaFen.IO
{
    /// <summary>
    /// Reads a file of the streaming assets (by name, through FileRequestManager) or any file (by
    /// absolute path), whole into Data or as a stream.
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
            return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
        }
    }
}
