using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EvdaFen;
using EvdaFen.Solvavo;
using EvdaFen.IO.Compression.TinyInflater;
using EvdaFen.Fob;
using EvdaFen.Imaging;
using EvdaFen.IO;
using AnimLayers = EvdaFen.Solvavo.Character.AnimLayers;
using EvdaFen.IO.Compression;

namespace EvdaFen.Solvavo
{
	public class SolvavoBundle
	{
		/// <summary>
		/// Gets the FilePath of this SolvavoBundle.
		/// This can be specified manually.
		/// </summary>
		/// <value>The file path.</value>
		public string FilePath { get; private set; }
		
		/// <summary>
		/// Gets the AssetId of this SolvavoBundle.
		/// This is automatically generated based
		/// on the FilePath.
		/// </summary>
		/// <value>The asset identifier.</value>
		public string AssetId { get; private set; }
		
		/// <summary>
		/// Gets or sets a value indicating whether the FilePath is an absolute file path.
		/// So set this to false if the path is relative, if the path is absolute we can not
		/// find the file within the APK file, which contains all assets on Android.
		/// </summary>
		/// <value><c>true</c> if path absolute; otherwise, <c>false</c>.</value>
		public bool IsAbsoluteFilePath;
		
		/// <summary>
		/// Gets or sets a value indicating whether the Default Texture should be loaded
		/// into a TextureDecoder
		///
		/// This decompresses the texture and leaves the image data to be uploaded
		/// later
		/// </summary>
		/// <value><c>true</c> if decompress texture; otherwise, <c>false</c>.</value>
		public bool DefaultTextures;
		
		public bool CanLoadFobs = true;
		
		public bool NeedTextureData;
		
		public AssetXMLParser AssetDefinition;
		public MaterialCustomizer MaterialCustomizer;
		
		public System.Collections.Hashtable FaceShape;
		
		public HashSet<string> TextureDecompressionFilterList = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
		
		/// <summary>
		/// Gets or sets the fob loaders, these contain the mesh and animation
		/// data.
		/// </summary>
		/// <value>The fob loaders.</value>
		public List<FobLoader> FobLoaders = new List<FobLoader>();
		
		/// <summary>
		/// Gets or sets the texture datas.
		/// This contains a Dictionary with the decompressed textures and
		/// allows for a workflow where we only want to decompress a texture
		/// but not convert it into a Texture2D until later.
		/// </summary>
		/// <value>The texture datas.</value>
		public Dictionary<string, byte[]> TextureDatas = new Dictionary<string, byte[]>();
		
		/// <summary>
		/// Gets or sets a dictionary of textures which should have
		/// been uploaded to the GPU, also the textures are recoverable
		/// so we can upload them later too.
		///
		/// With the exception of the main component texture we only decode
		/// textures when needed. The textures which are not requested are
		/// stored here.
		/// </summary>
		/// <value>The decompressed textures.</value>
		public Dictionary<string, TextureDecoder> DecompressedTextures = new Dictionary<string, TextureDecoder>(System.StringComparer.OrdinalIgnoreCase);
		
		public bool HasAnimations
		{
			get
			{
				// Checks for null because the list is public and can be replaced by callers.
				if (FobLoaders == null) return false;
				
				return FobLoaders.Any(x => x.isAnimation);
			}
		}
		
		public bool Loaded;
		
		public SolvavoBundle(string solvavo_path)
		{
			FilePath = solvavo_path;
		}
		
		/// <summary>
		/// Gets the asset identifier from path.
		/// We just replace / and \ with : to get
		/// away from directories.
		/// </summary>
		/// <returns>The asset identifier from path.</returns>
		/// <param name="filePath">File path.</param>
		public static string GetAssetIdFromPath(string filePath)
		{
			// For example "chars/hero\body.solvavo" becomes "chars:hero:body.solvavo"; different paths can
			// map to the same id.
			return filePath
				.Replace('/', ':')
				.Replace('\\', ':');
		}
		
		/// <summary>
		/// Preload the specified exceptionCallback.
		/// </summary>
		/// <param name="exceptionCallback">A callback that will be invoked if an exception occurs.</param>
		public void Preload(System.Action<string> exceptionCallback = null)
		{
			// Loading is one-shot; a repeat call logs and leaves the existing data as it is.
			if (Loaded)
			{
				Debug.Log("Already loaded");
				return;
			}
			
			// AssetId is derived here rather than in the constructor, so it stays null until
			// Preload runs.
			AssetId = GetAssetIdFromPath(FilePath);
			
			var request = new FileRequest();
			
			using (var stream = IsAbsoluteFilePath ?
				request.LoadAbsoluteAsStream(FilePath) :
				request.LoadAsStream(FilePath))
			{
				ParseDataInPlace(stream, exceptionCallback);
			}
			
			// Set even when parsing failed, so a second call will not retry.
			Loaded = true;
		}
		
		private void ParseDataInPlace(Stream stream, System.Action<string> exceptionCallback)
		{
			try
			{
				using (var zfile = ZipFile.Read(FilePath, stream))
				{
					var definitionEntry = zfile.Entries.FirstOrDefault(entry => entry.FileName.HasDefinitionFileExtension());
					if (definitionEntry != null)
					{
						// Only the first definition entry is read; any others are ignored.
						ParseDefinitionFile(definitionEntry);
					}
					else if (CanLoadFobs)
					{
						// Only warned about when fobs are wanted, since a texture-only load can do
						// without a definition.
						Debug.LogWarningFormat("{0} no definition file found", AssetId);
					}
					
					// Fobs are parsed before textures, so a failing fob stops texture decoding and
					// leaves the bundle partly filled.
					if (CanLoadFobs)
					{
						ParseFobs(zfile);
					}
					
					if (DefaultTextures)
					{
						DecompressTexture(zfile);
					}
				}
			}
			catch (System.Exception ex)
			{
				Debug.LogErrorFormat(
					"{0} Exception while parsing zip stream\n{1}",
					AssetId,
					ex);
					
				if (exceptionCallback != null)
				{
					exceptionCallback(AssetId);
				}
			}
		}
		
		private void ParseDefinitionFile(IZipEntry definitionFile)
		{
			using (var stream = definitionFile.OpenReader())
			{
				var definitionParser = new AssetXMLParser();
				definitionParser.Parse(stream);
				
				MaterialCustomizer = definitionParser.MaterialCustomizer;
				MaterialCustomizer.AssetId = AssetId;
				
				AssetDefinition = definitionParser;
			}
		}
		
		private void ParseFobs(ZipFile zfile)
		{
			// The definition is parsed before the fobs so this flag is known; with no definition
			// file, tangents are not smoothed.
			var smoothTangents = AssetDefinition != null && AssetDefinition.SmoothTangents;
			
			foreach (var fobEntry in zfile.Entries.Where(entry => entry.FileName.EndsWith(".fob", System.StringComparison.OrdinalIgnoreCase)))
			{
				FobLoader loader;
				
				using (var stream = fobEntry.OpenReader())
				{
					loader = new FobLoader();
					loader.Filename = fobEntry.FileName;
					loader.SmoothAnimationTangents = smoothTangents;
					loader.Parse(stream);
				}
				
				FobLoaders.Add(loader);
			}
		}
		
		private void DecompressTexture(ZipFile zfile)
		{
			var filteredTextureCount = zfile.Entries.Count(entry => entry.FileName.HasImageExtension());
			foreach (var textureEntry in zfile.Entries.Where(entry => entry.FileName.HasImageExtension()))
			{
				var textureName = textureEntry.FileName.GetPathWithoutImageExtension();
				// Names are compared ignoring case and without extension, so the first entry of a
				// name wins and later ones are skipped; this also keeps the Add below from
				// throwing on a duplicate key.
				if (DecompressedTextures.ContainsKey(textureName))
				{
					// Probably a duplicate texture with a different extension
					continue;
				}
				
				// An entry counts as the only texture by image extension alone, so a second file
				// of the same name with another extension makes the count two and the filter then
				// applies.
				bool include = (filteredTextureCount == 1 || // There is only one texture so load it, it's probably the main texture
					TextureDecompressionFilterList == null || TextureDecompressionFilterList.Count == 0 || // There is no filter, so load all textures
					TextureDecompressionFilterList.Contains(textureName)); // The texture is in the Filter list
					
				if (include)
				{
					DecompressTexture(textureEntry, textureName);
				}
			}
		}
		
		private void DecompressTexture(IZipEntry entry, string textureName)
		{
			// Sized from the entry header, so the extract fills the buffer exactly; the same bytes
			// are then kept raw and decoded, with no second copy.
			var buffer = new byte[entry.UncompressedSize];
			entry.Extract(new MemoryStream(buffer));
			
			if (NeedTextureData)
			{
				// Keyed by the full entry name with extension, unlike DecompressedTextures; a
				// repeated name here would throw and end the whole parse.
				TextureDatas.Add(entry.FileName, buffer);
			}
			
			using (var memstream = new MemoryStream(buffer))
			{
				var decoder = TextureDecoder.Create(memstream);
				decoder.Decode(memstream, null);
				
				DecompressedTextures.Add(textureName, decoder);
			}
		}
		
		public List<Dictionary<AnimLayers, AnimationClip>> AnimationClips = new List<Dictionary<AnimLayers, AnimationClip>>();
	}
}
