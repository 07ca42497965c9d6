using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Ionic;
using Ionic.Zip;
using ZipFile = Ionic.Zip.ZipFile;


/// <summary>
/// Used to test out the Zip reader
/// </summary>
public class ZipDebugger : MonoBehaviour {

    /// <summary>
    /// Place files to test with here
    /// </summary>
    public string SearchPath;

    private Dictionary<string,string> EntryNames = new Dictionary<string, string>();

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    /// <summary>
    /// Given FileName this will attempt to locate the actual file being stored in the archive and open it.
    /// </summary>
    public Stream ZipStreamOpen(string filename)
    {
        // Throws KeyNotFoundException for a name that TestZip did not record.
        FileStream fileStream = File.Open(EntryNames[filename], FileMode.Open, FileAccess.Read);
        return fileStream;
    }

    /// <summary>
    /// Close the stream to clear up memory reservation once we are finished archiving the object
    /// </summary>
    public void ZipStreamClose(string filename, Stream filestream)
    {
        if (filestream != null)
        {
            filestream.Close();
            filestream.Dispose();
        }
    }
    /// <summary>
    /// Test to see ifd everything is working. Uses the SearchPath to find the directory to include into a zip file.
    /// </summary>
    [ContextMenu("TestZip")]
    public void TestZip()
    {
        // Replaces whatever SearchPath is set in the inspector.
        SearchPath = "special";
        if (!string.IsNullOrEmpty(SearchPath))
        {
            Debug.Log("Testing the zipper");

            string rootPath = "LocalData/SecureDocuments/Temp/";

            //Android Specific
            rootPath = "/mnt/sdcard/data/";

            string search = rootPath + SearchPath;

            string zippath = rootPath + "Test.zip";

            //Ensure we are deleting any old zip files
            File.Delete(zippath);

            string[] searchFiles = null;
            
            searchFiles = Directory.GetFiles(search);

            Debug.Log("Found files:" + searchFiles.Length);
            try
            {
                EntryNames.Clear();
                // ParallelDeflateThreshold -1 switches off parallel compression, so each entry is
                // compressed on one thread.
                using (ZipFile zip = new ZipFile(zippath))
                {
                    zip.ParallelDeflateThreshold = -1;

                    //Add files
                    foreach (string currentfile in searchFiles)
                    {
                        Debug.Log("Doing:" + currentfile);

                        //Instead of doing things the normal way we need to add each entry individually.
                        //Then we need to record the entries name and original path so we can link them back in later.
                        EntryNames.Add(Path.GetFileName(currentfile), currentfile);
                        // Entries read lazily, so each source file is opened only while its data
                        // is written and closed straight after.
                        zip.AddEntry(Path.GetFileName(currentfile), ZipStreamOpen, ZipStreamClose);
                    }

                    //Need to save so the zipfile doesn't lose its reference to the streams
                    zip.Save();
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }
    }

    /// <summary>
    /// Tests the remade build in zipping system. Should extract the above tets back into LocalData/SecureDocuments/Temp/Funky
    /// </summary>
    [ContextMenu("Unzip")]
    public void TestZipArchive()
    {
        Debug.Log("Testing the archive");

        string rootPath = "LocalData/SecureDocuments/Temp/";

        //Android Specific
        rootPath = "/mnt/sdcard/data/";

        string search = rootPath + SearchPath;

        string zippath = rootPath + "Test.zip";

        //Check the archive exists
        if (!File.Exists(zippath))
        {
            Debug.Log("Unable to find the archive!!!");
        }

        //Ensure the folder that we want to extract to delets all the old ones.
        Directory.CreateDirectory(rootPath + "Funky");
        DirectoryInfo dir = new DirectoryInfo(rootPath + "Funky");

        foreach (FileInfo file in dir.GetFiles())
        {
            file.Delete();
        }

        try
        {
            Debug.Log("Zipfile to test:" + zippath);
            using (ZipFile zip = new ZipFile(zippath))
            {
                zip.ParallelDeflateThreshold = -1;

                Debug.Log("Extracting to :" + rootPath + "Funky");
                // Without an overwrite setting, extraction can fail if a file is still present.
                zip.ExtractAll(rootPath + "Funky");
            }
        }
        catch (System.Exception ex)
        {
            Debug.LogException(ex);
        }
    }





    /// <summary>
    /// Tests the remade build in zipping system. Should extract the above tets back into LocalData/SecureDocuments/Temp/Funky
    /// </summary>
    [ContextMenu("TestUnzipBroken")]
    public void UnzipBroken()
    {
        Debug.Log("Testing the archive");

        string rootPath = "LocalData/SecureDocuments/Temp/";

        //We need to format the paths from a windows structure to the Android Structure.
        rootPath = "/mnt/sdcard/data/";

        string search = rootPath + SearchPath;

        // Reads a separate file with a trailing dash, so a damaged archive can be tested without
        // touching Test.zip.
        string zippath = rootPath + "Test.zip-";

        //Check the archive exists
        if (!File.Exists(zippath))
        {
            Debug.Log("Unable to find the archive!!!");
        }

        //Ensure the folder that we want to extract to delets all the old ones.
        Directory.CreateDirectory(rootPath + "Funky");
        DirectoryInfo dir = new DirectoryInfo(rootPath + "Funky");

        foreach (FileInfo file in dir.GetFiles())
        {
            file.Delete();
        }

        try
        {
            Debug.Log("Zipfile to test:" + zippath);
            using (ZipFile zip = new ZipFile(zippath))
            {
                zip.ParallelDeflateThreshold = -1;

                Debug.Log("Extracting to :" + rootPath + "Funky");
                
                //Steps through each entry so a single failing entry does not stop the rest
                foreach (ZipEntry e in zip.Entries)
                {
                    try
                    {
                        Debug.Log("Extracting:" + e.FileName);
                        e.Extract(rootPath + "Funky");
                    }
                    catch(System.Exception ex)
                    {
                        Debug.Log("Failed to extract:" + e.FileName);
                        Debug.LogException(ex);
                    }
                }
            }
        }
        catch (System.Exception ex)
        {
            Debug.LogException(ex);
        }
    }
}
