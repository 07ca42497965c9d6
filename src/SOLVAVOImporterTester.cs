/*
 * Context-menu test that loads the named file from the material folder, imports it, and then
 * imports animation clips from the resulting component.
 */
using UnityEngine;
using EvdaFen.Solvavo;
using EvdaFen.Imaging;
using EvdaFen.Threading;




public class SOLVAVOImporterTester : MonoBehaviour {
	public string SOLVAVOFilename;
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
	
	
	[ContextMenu("TestSOLVAVO Import")]
	public void TestSOLVAVOImport()
	{
		// The file manager must exist before SolvavoLoader can read anything.
		if(!EvdaFen.IO.FileRequestManager.IsInstantiated)
			EvdaFen.IO.FileRequestManager.Instantiate(EvdaFen.IO.StoragePath.Instantiate(null), EvdaFen.IO.PlatformFileUtilities.Instantiate());
		SolvavoLoader solvavo;
		SolvavoAssetImporter importer = new SolvavoAssetImporter();
		
		solvavo = new SolvavoLoader("3DPackages/Material/" + SOLVAVOFilename);
		solvavo.Preload(null);
		importer.Import(solvavo);
		
		
		// The options take importer.SolvavoComponent, so Import must run before
		// ImportAnimationClips.
		SolvavoAssetImporter.ImportOptions options = new SolvavoAssetImporter.ImportOptions();
		options.WithUnknownLayer = true;
		options.CombineLayers = false;
		options.SolvavoComponent = importer.SolvavoComponent;
		importer.ImportAnimationClips(options);
		
	}
}
