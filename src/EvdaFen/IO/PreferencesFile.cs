using System.Collections;
using System.IO;

namespace EvdaFen.IO
{
    /// <summary>
    /// The preferences file of earlier versions: one JSON object of keys and text values in
    /// playerPrefs.txt in the secure document folder. Setup copies it into the preferences
    /// database once.
    /// </summary>
    public class PreferencesFile
    {
        const string prefFileName = "playerPrefs.txt";

        public Hashtable pref = new Hashtable();

        public string FilePath
        {
            get { return StoragePath.Instance.GetSecureDocumentPath(prefFileName); }
        }

        /// <summary>
        /// Reads the file, or creates it empty; a file that holds no JSON object gives no keys.
        /// </summary>
        public void OpenOrCreate()
        {
            if (!File.Exists(FilePath))
                File.WriteAllText(FilePath, MiniJSON.jsonEncode(pref));
            pref = MiniJSON.jsonDecode(File.ReadAllText(FilePath)) as Hashtable ?? new Hashtable();
        }
    }
}
