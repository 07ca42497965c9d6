/*
 * Loads a zipped asset package and turns it into a Unity GameObject. Preload opens the file as a
 * stream or a byte buffer, and ParseDataInPlace reads its definition entry, parses each .fob model
 * entry into FobLoaders and decodes image entries into DecompressedTextures. Load first checks
 * that the file exists. It can then decode textures from a second package, limited to the texture
 * names the models use. Finally it runs SolvavoAssetImporter on the main thread: at once, through
 * the UIThreadDispatcher queue, or after parsing on a background thread. Static factories build
 * file-less loaders holding only a face shape table or one material color, and a static cache
 * keeps shaders found by name.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Diagnostics;
using System.Threading;

using UnityEngine;

using EvdaFen;
using EvdaFen.Fob;
using EvdaFen.IO;
using EvdaFen.IO.Compression;
using EvdaFen.Imaging;
using EvdaFen.Threading;

namespace EvdaFen.Solvavo
{
    public class SolvavoLoader : IDisposable
    {
        /// <summary>
        /// Process-wide switch: when true Preload reads the package through a stream from
        /// FileRequest, otherwise it loads the whole file into a byte array and wraps it in a
        /// MemoryStream.
        /// </summary>
        public static bool UseFileStream = true;
        /// <summary>
        /// Passed to ZipFileFactory.Read for every package this class opens, so changing it affects
        /// all later loads.
        /// </summary>
        public static InflateMethod InflateMethod = InflateMethod.TinyInflater;

        public static Color DefaultSkinColor = new Color(1.0f, 0.73f, 0.588f, 1.0f);

        public static bool UseMipmap = false;

        public bool DefaultTextures = false;
        /// <summary>
        /// When true, ParseDataInPlace also keeps the raw bytes of each decoded image in
        /// TextureDatas, keyed by the full zip entry name including its extension.
        /// </summary>
        public bool NeedTextureData = false;
        /// <summary>
        /// Selects plain File.Exists and FileRequest.LoadAbsolute* when true, or
        /// FileRequestManager.FileExists and the relative FileRequest loaders when false.
        /// </summary>
        public bool IsAbsoluteFilePath = false;
        
        public string FilePath { get; private set; }

        public GameObject SolvavoGameObject { get; private set; }
        public Transform SolvavoTransform { get; private set; }
        public SolvavoRootComponent SolvavoComponent { get; private set; }

        public AssetXMLParser AssetDefinition = null;

        public bool HasAnimations
        {
            get
            {
                // FobLoaders is set to null by Dispose, so this guard keeps the property usable on
                // a disposed loader.
                if (FobLoaders == null) return false;
                return FobLoaders.Any(x => x.isAnimation);
            }
        }

        private bool disposed = false;

        public MaterialCustomizer MaterialCustomizer = null;

        public Hashtable FaceShape = null;

        public bool Loaded = false;


        /// <summary>
        /// Handle of the import step queued on the main thread, kept so Dispose can remove it
        /// before it runs; the coroutine clears it itself once the import finishes.
        /// </summary>
        private UIThreadDispatcher.TaskNode LoadOnMainThreadTask = null;

        public SolvavoLoader(string solvavo_path)
        {
            FilePath = solvavo_path;
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes a second Dispose call a no-op, so OnBeforeDestroy fires at most once.
            if (!this.disposed)
            {
                // Only the explicit Dispose path touches Unity objects and the dispatcher; the
                // finalizer passes false because it runs on the garbage collector's thread, where
                // Unity APIs are not allowed.
                if (disposing)
                {
                    if (LoadOnMainThreadTask != null)
                    {
                        UIThreadDispatcher.Instance.RemoveTaskFromMainThread(LoadOnMainThreadTask);
                        LoadOnMainThreadTask = null;
                    }

                    // Subscribers are told before the GameObject goes, so they can still reach it;
                    // Object.Destroy itself takes effect later in the frame, not on this line.
                    if (OnBeforeDestroy != null) OnBeforeDestroy();
                    if (SolvavoGameObject != null) UnityEngine.Object.Destroy(SolvavoGameObject);

                    this.AssetDefinition = null;

                    this.FobLoaders = null;
                    this.TextureDatas = null;
                    this.DecompressedTextures = null;
                    this.UsedMaterialTextures = null;
                    this.TextureDecompressionFilterList = null;

                    this.MaterialCustomizer = null;
                    this.FaceShape = null;
                }

                disposed = true;
            }
        }

        public string AssetId { get; private set; }

        /// <summary>
        /// Maps a serialized customization type to a file-less loader. Color types read the "r",
        /// "g" and "b" entries through Convert.ToSingle, so a missing or non-numeric entry throws
        /// here. The three-argument Color constructor gives alpha 1. Any other type string throws
        /// NotImplementedException.
        /// </summary>
        public static SolvavoLoader LoadFromProperties(string type, Hashtable properties)
        {
            SolvavoLoader options;

            switch (type)
            {
                case "face_shape":
                    options = LoadFaceShape(properties);
                    break;

                case "skin_color":
                case "eyebrow_color":
                case "eye_color":
                case "lip_color":
                case "eyelash_color":

                    var color = new Color(Convert.ToSingle(properties["r"]), Convert.ToSingle(properties["g"]), Convert.ToSingle(properties["b"]));
                    options = LoadColor(type, color);
                    break;

                default:
                    throw new NotImplementedException(type + " not implemented");
            }

            return options;
        }

        /// <summary>
        /// The loader has no package behind it: the properties table is kept as is and Loaded is
        /// set, so a later Preload returns at once instead of opening the "FaceShape" path.
        /// </summary>
        private static SolvavoLoader LoadFaceShape(Hashtable properties)
        {
            var loader = new SolvavoLoader("FaceShape");
            loader.FaceShape = properties;
            loader.Loaded = true;
            return loader;
        }

        private static SolvavoLoader LoadColor(string jsonType, Color color)
        {
            // Builds the id by upper-casing the first letter of each underscore-separated part and
            // joining them, for example "eyebrow_color" gives "Eyebrow" + "Color" =
            // "EyebrowColor".
            var idName = string.Join(string.Empty, jsonType.Split('_').Select(x => string.Format("{0}{1}", char.ToUpper(x[0]), x.Substring(1))).ToArray());			
            var loader = new SolvavoLoader(idName);
            var custom = new MaterialCustomizer();
            custom.AssetId = loader.AssetId;
            custom.AddColor(jsonType, color);
            loader.MaterialCustomizer = custom;
            // Marking the loader as loaded keeps Preload from treating the generated id as a file
            // path.
            loader.Loaded = true;
            return loader;
        }

        public static SolvavoLoader LoadSkinColor(Color color)
        {
            return LoadColor("skin_color", color);
        }

        public static SolvavoLoader LoadLipColor(Color color)
        {
            return LoadColor("lip_color", color);
        }

        public static SolvavoLoader LoadEyelashColor(Color color)
        {
            return LoadColor("eyelash_color", color);
        }

        public static SolvavoLoader LoadEyeColor(Color color)
        {
            return LoadColor("eye_color", color);
        }

        public static SolvavoLoader LoadEyebrowColor(Color color)
        {
            return LoadColor("eyebrow_color", color);
        }

        /// <summary>
        /// Runs only if Dispose was never called, since Dispose suppresses finalization; it just
        /// sets the disposed flag.
        /// </summary>
        ~SolvavoLoader()
        {
            Dispose(false);
        }

        /// <summary>
        /// Copies references, not contents: FobLoaders, DecompressedTextures, UsedMaterialTextures
        /// and the filter set become shared with the source, so changing one loader's collections
        /// changes the other's. MaterialCustomizer, FaceShape, TextureDatas and the built
        /// GameObject are not carried over. Setting Loaded lets a later Load skip parsing and go
        /// straight to the import step.
        /// </summary>
        public void CloneFrom(SolvavoLoader source)
        {
            this.FilePath = source.FilePath;
            this.AssetId = source.AssetId;

            this.FobLoaders = source.FobLoaders;

            this.DecompressedTextures = source.DecompressedTextures;

            this.DefaultTextures = source.DefaultTextures;
            this.UsedMaterialTextures = source.UsedMaterialTextures;
            this.TextureDecompressionFilterList = source.TextureDecompressionFilterList;
            this.AssetDefinition = source.AssetDefinition;
            this.Loaded = true;
        }

        /// <summary>
        /// Parses the package once; a second call, or a call on a loader from CloneFrom or a
        /// factory, only invokes the callback. The callback runs on the calling thread, which is a
        /// background thread when Load runs asynchronously.
        /// </summary>
        public void Preload(System.Action<SolvavoLoader> callback = null)
        {
            if (this.Loaded) {
                if (callback != null) callback(this);
                return;
            }
            
            // The id is the path with both separator kinds turned into ':', e.g. "a/b\c.solvavo" gives
            // "a:b:c.solvavo".
            this.AssetId = this.FilePath.Replace('/', ':').Replace('\\', ':');

                var stopwatch = Stopwatch.StartNew();

                Stream dummyStream;
                // Both branches produce a stream that the using block below disposes after
                // parsing.
                if (UseFileStream)
                {
                    var zipFileRequest = new FileRequest();
                    if (IsAbsoluteFilePath) { dummyStream = zipFileRequest.LoadAbsoluteAsStream(FilePath); }
                    else { dummyStream = zipFileRequest.LoadAsStream(FilePath); }
                }
                else
                {
                    var zipFileRequest = new FileRequest();
                    if (IsAbsoluteFilePath) { zipFileRequest.LoadAbsolute(FilePath); }
                    else { zipFileRequest.Load(FilePath); }
                    dummyStream = new MemoryStream(zipFileRequest.Data);
                }

                using (dummyStream)
                {
                    // ParseDataInPlace catches and logs its own exceptions, so a corrupt package
                    // still reaches the lines below and is marked Loaded, with whatever it parsed
                    // before the failure.
                    ParseDataInPlace(dummyStream);
                }
                
                stopwatch.Stop();

                // Static total across all loaders and threads, read elsewhere as a timing figure;
                // it is only ever increased.
                totalPreloadSeconds += stopwatch.Elapsed.TotalSeconds;
                
                Loaded = true;
                if (callback != null) callback(this);
        }

        /// <summary>
        /// Used as the completion callback of the texture replacement loader. Entries from the
        /// replacement overwrite this loader's entries with the same name, and names are matched
        /// without regard to case because of this dictionary's comparer, so "Skin" from the
        /// replacement replaces "skin" from this package.
        /// </summary>
        private void ImportDecompressedTextures(SolvavoLoader textureSolvavo)
        {
            foreach (var item in textureSolvavo.DecompressedTextures)
            {
                if (DecompressedTextures.ContainsKey(item.Key))
                    DecompressedTextures[item.Key] = item.Value;
                else
                    DecompressedTextures.Add(item.Key, item.Value);
            }
        }

        public bool Load(System.Action<SolvavoLoader> callback = null, bool async = false, Dictionary<TextureFormat, string> replacementShaders = null)
        {
            return this.Load(this, callback, async, replacementShaders);
        }

        /// <summary>
        /// A null or empty path, or this loader's own path, means no replacement: textures come
        /// from this package. Any other path gets a texture-only loader that skips FOB parsing and
        /// decodes images.
        /// </summary>
        public bool Load(string textureReplacementSolvavoPath, System.Action<SolvavoLoader> callback = null, bool async = false, Dictionary<TextureFormat, string> replacementShaders = null)
        {
            SolvavoLoader textureReplacementSolvavo = this;
            if (!string.IsNullOrEmpty(textureReplacementSolvavoPath) && textureReplacementSolvavoPath != FilePath)
            {
                textureReplacementSolvavo = new SolvavoLoader(textureReplacementSolvavoPath);
                textureReplacementSolvavo.CanLoadFobs = false;
                textureReplacementSolvavo.DefaultTextures = true;
            }

            return this.Load(textureReplacementSolvavo, callback, async, replacementShaders);
        }

        public bool Load(SolvavoLoader textureReplacementSolvavo, System.Action<SolvavoLoader> callback = null, bool async = false, Dictionary<TextureFormat, string> replacementShaders = null)
        {
            // Captured here so the final overload knows whether it may run the import step
            // directly or must queue it on the main thread.
            var onMainThread = (UIThreadDispatcher.MainThread == Thread.CurrentThread);

            return this.Load(textureReplacementSolvavo, callback, async, onMainThread, replacementShaders);
        }

        /// <summary>
        /// Returns false only when the file is missing; true means loading was started, and the
        /// GameObject is ready only when the callback fires.
        /// </summary>
        public bool Load(SolvavoLoader textureReplacementSolvavo, System.Action<SolvavoLoader> callback, bool async, bool onMainThread, Dictionary<TextureFormat, string> replacementShaders)
        {
            bool fileExists = false;
            if (IsAbsoluteFilePath)
            {
                fileExists = File.Exists(FilePath);
            }
            else
            {
                fileExists = FileRequestManager.FileExists(FilePath);
            }

            //If the file data doesn't exist, we can't load the solvavo
            if (!fileExists)
            {
                // The callback still fires on a missing file, on the main thread either way, so
                // callers can tell failure by the false result and the absent SolvavoGameObject.
                if (callback != null)
                {
                    if (onMainThread)
                    {
                        callback(this);
                    }
                    else
                    {
                        UIThreadDispatcher.Instance.EnqueueOnMainThread(() => callback(this));
                    }
                }
                return false;
            }

            // Without a separate texture source this loader must decode its own images, so
            // DefaultTextures is forced on.
            if (textureReplacementSolvavo == null || textureReplacementSolvavo == this)
            {
                textureReplacementSolvavo = this;
                this.DefaultTextures = true;
            }

            // The background thread is used only when async is asked for and the caller is on the
            // main thread. An async call from another thread parses on that thread through the
            // else branch and still queues the import step.
            if (async && onMainThread != false)
            {
                ThreadService.StartThread("AsyncSOLVAVOLoad", () =>
                {
                    // The loader can be disposed while this work item waits at lowest priority or
                    // while it parses. The checks before and after parsing keep a disposed loader
                    // from queuing an import whose task Dispose could no longer remove.
                    if (this.Disposed)
                        return;

                    // Passes false because this code runs off the main thread, so the replacement
                    // loader queues its own import step instead of running it here.
                    this.LoadMayBeThreaded(textureReplacementSolvavo, false);

                    if (this.Disposed)
                        return;

                    LoadOnMainThreadTask = UIThreadDispatcher.Instance.EnqueueOnMainThread(LoadOnMainThreadCoroutine(callback, replacementShaders));
                }, WorkItemPriority.Lowest);
            }
            else
            {
                LoadMayBeThreaded(textureReplacementSolvavo, onMainThread);

                // On the main thread the importer runs to completion inside this call, so the
                // callback has already fired when Load returns true.
                if (onMainThread)
                {
                    LoadOnMainThread(callback, replacementShaders);
                }
                else
                {
                    LoadOnMainThreadTask = UIThreadDispatcher.Instance.EnqueueOnMainThread(LoadOnMainThreadCoroutine(callback, replacementShaders));
                }
            }
            return true;
        }

        private void LoadMayBeThreaded(SolvavoLoader textureReplacementSolvavo, bool onMainThread)
        {
            // Must come first: parsing this package's FOB files fills UsedMaterialTextures, which
            // the step below uses as the replacement loader's decode filter.
            this.Preload();

            if (textureReplacementSolvavo != this)
            {
                if (Disposed)
                    return;

                textureReplacementSolvavo.CanLoadFobs = false;
                textureReplacementSolvavo.DefaultTextures = true;

                // Limits the replacement package to decoding the images this package's materials
                // name. For example, with used textures {a, b} and a replacement holding a, b and
                // c, only a and b are decoded, unless the replacement holds just one image.
                textureReplacementSolvavo.TextureDecompressionFilterList.UnionWith(this.UsedMaterialTextures);

                // The replacement goes through the full Load path with itself as texture source.
                // Its callback, ImportDecompressedTextures, merges its decoded textures into this
                // loader, either at once on the main thread or when its queued import step runs.
                textureReplacementSolvavo.Load(textureReplacementSolvavo, ImportDecompressedTextures, false, onMainThread, null);
            }
        }

        /// <summary>
        /// Drains the coroutine in one call, so the importer's yields never give control back to
        /// the frame; this is the path taken when loading starts on the main thread without async.
        /// </summary>
        private void LoadOnMainThread(System.Action<SolvavoLoader> callback, Dictionary<TextureFormat, string> replacementShaders)
        {
            var coroutine = this.LoadOnMainThreadCoroutine(callback, replacementShaders);
            while (coroutine.MoveNext())
            {
            }
        }

        private IEnumerator LoadOnMainThreadCoroutine(System.Action<SolvavoLoader> callback, Dictionary<TextureFormat, string> replacementShaders)
        {
            var importer = new SolvavoAssetImporter();
            var enumerator = importer.ImportCoroutine(this, new SolvavoAssetImporter.ImportOptions { ReplacementShaders = replacementShaders });
            // With CreateYield false the importer still runs step by step, but nothing is yielded
            // outward, so the dispatcher runs the whole import as one step.
            while (enumerator.MoveNext())
            {
                if (this.CreateYield)
                    yield return enumerator.Current;
            }
            // The results are copied only after the importer has finished, so SolvavoGameObject
            // stays null while the import is still running.
            this.SolvavoGameObject = importer.SolvavoGameObject;
            this.SolvavoTransform = importer.SolvavoTransform;
            this.SolvavoComponent = importer.SolvavoComponent;

            // Cleared before the callback so that a Dispose from inside the callback does not try
            // to remove a task that is already running.
            LoadOnMainThreadTask = null;

            if (callback != null)
                callback(this);
        }

        /// <summary>
        /// Cleared for texture-only loaders, which then skip FOB entries and do not warn about a
        /// missing definition file.
        /// </summary>
        public bool CanLoadFobs = true;
        public bool CreateYield = true;

        /// <summary>
        /// Names of the images to decode, compared without regard to case and against entry names
        /// with the image extension removed; an empty set means decode every image.
        /// </summary>
        public HashSet<string> TextureDecompressionFilterList = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public List<FobLoader> FobLoaders = new List<FobLoader>();
        public Dictionary<string, byte[]> TextureDatas = new Dictionary<string, byte[]>();
        /// <summary>
        /// Keyed by the image entry path without its extension and compared without regard to case;
        /// ParseDataInPlace skips any name already present, so images decoded earlier are not
        /// decoded again.
        /// </summary>
        public Dictionary<string, TextureDecoder> DecompressedTextures = new Dictionary<string, TextureDecoder>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Filled by ParseFOB with every texture name the parsed material blocks refer to.
        /// </summary>
        public HashSet<string> UsedMaterialTextures = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        private void ParseDataInPlace(Stream stream)
        {
            try
            {
                using (IZipFile zip = ZipFileFactory.Read(InflateMethod, FilePath, stream))
                {
                    //Search the zip stream for a definition file, read and parse the first one it finds(there should only be one)
                    var definitionEntry = zip.Entries.FirstOrDefault(entry => entry.FileName.HasDefinitionFileExtension());
                    if (definitionEntry != null)
                    {
                        using (Stream subStream = definitionEntry.OpenReader())
                        {
                            this.AssetDefinition = this.ParseDefinitionFile(subStream);
                        }
                    }
                    else if (CanLoadFobs)
                    {
                        EvdaFenDebugTrace.TaggedWarning(this.GetType().Name, "{0} no definition file found", AssetId);
                    }

                    //Search the zip stream for any FOB model files, read and parse them
                    if (CanLoadFobs)
                    {
                        // Matches on the ".fob" suffix without regard to case; the loaders are
                        // added in the zip's entry order.
                        foreach (IZipEntry entry in zip.Entries.Where(entry => entry.FileName.EndsWith(".fob", StringComparison.OrdinalIgnoreCase)))
                        {
                            FobLoader fobLoader;

                            using (Stream subStream = entry.OpenReader())
                            {
                                fobLoader = this.ParseFOB(subStream, entry.FileName, this.AssetDefinition != null && this.AssetDefinition.SmoothTangents);
                            }

                            FobLoaders.Add(fobLoader);
                        }
                    }

                    //Search the zip stream for any image files, and keep track of them
                    if (DefaultTextures)
                    {
                        // Counted up front because a package with exactly one image always has it
                        // decoded, whatever the filter says.
                        int imageCountInZip = zip.Entries.Count(entry => entry.FileName.HasImageExtension());

                        foreach (IZipEntry entry in zip.Entries.Where(entry => entry.FileName.HasImageExtension()))
                        {
                            string name = entry.FileName.GetPathWithoutImageExtension();
                            // Only the first entry with a given name is decoded, so with "tex.png"
                            // and "tex.jpg" in one package only the earlier entry counts, assuming
                            // both extensions are stripped the same way.
                            if (DecompressedTextures.ContainsKey(name))
                                continue;

                            //only decompress the texture if nothing is in the decide not to decompress list
                            bool shoudDecompress = false;
                            if (TextureDecompressionFilterList == null || TextureDecompressionFilterList.Count == 0)
                            {
                                shoudDecompress = true;
                            }
                            else if (TextureDecompressionFilterList.Contains(name))
                            {
                                shoudDecompress = true;
                            }
                            else if (imageCountInZip == 1)
                            {
                                //Some fobs may have an image that is never referenced in the fob file and is stored external to the fob, but is referenced in the fob file
                                //so we'll only have one image in the fob, so we'll just always decompress it.
                                shoudDecompress = true;
                            }

                            if (shoudDecompress)
                            {
                                byte[] data = Extract(entry);

                                if (this.NeedTextureData)
                                    TextureDatas.Add(entry.FileName, data);
                                
                                using (MemoryStream textureMemoryStream = new MemoryStream(data))
                                {
                                    // The decoder is created and run on the same MemoryStream, so
                                    // the whole image is decoded here on the parsing thread; only
                                    // the decoder object is stored.
                                    TextureDecoder decoder = TextureDecoder.Create(textureMemoryStream);
                                    decoder.Decode(textureMemoryStream, null);
                                    DecompressedTextures.Add(name, decoder);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure in opening, reading or decoding ends up here and is only logged,
                // so callers get a loader with whatever was parsed before the failure.
                EvdaFenDebugTrace.TaggedError(this.GetType().Name, "{0} Exception while parsing zip stream\n{1}", AssetId, ex.ToString());
            }
        }

        /// <summary>
        /// The buffer is sized from the entry's stated uncompressed size, and a MemoryStream over a
        /// fixed array cannot grow, so an entry that inflates to more bytes throws
        /// NotSupportedException, which ParseDataInPlace catches.
        /// </summary>
        private static byte[] Extract(IZipEntry entry)
        {
            var data = new byte[entry.UncompressedSize];
            var mem = new MemoryStream(data);
            entry.Extract(mem);
            return data;
        }

        /// <summary>
        /// Besides parsing the model, records the texture names of all its material blocks in
        /// UsedMaterialTextures, which later limits what a texture replacement package decodes.
        /// </summary>
        private FobLoader ParseFOB(Stream stream, string filename, bool smoothTangents)
        {
            var fobLoader = new FobLoader();
            fobLoader.Filename = filename;
            fobLoader.SmoothAnimationTangents = smoothTangents;
            fobLoader.Parse(stream);

            foreach (var matblock in fobLoader.matBlockMap.Values)
            {
                var textures = GetMaterialBlockTextures(matblock);
                this.UsedMaterialTextures.UnionWith(textures);
            }

            return fobLoader;
        }

        /// <summary>
        /// The file contains extra information to know the gender, body base, what to do if it is male versus female, base shader information, default culling information, and how to construct the model hierarchy
        /// </summary>        
        private AssetXMLParser ParseDefinitionFile(Stream stream)
        {
            // Replaces any existing MaterialCustomizer with the definition's own and stamps it
            // with AssetId, which Preload has already derived from the path before parsing starts.
            var def = new AssetXMLParser();
            def.Parse(stream);
            this.MaterialCustomizer = def.MaterialCustomizer;
            this.MaterialCustomizer.AssetId = this.AssetId;
            return def;
        }

        public static double totalPreloadSeconds = 0;

        [System.NonSerialized]
        public static string DefaultShader;
        [System.NonSerialized]
        public static string DefaultHairShader;
        [System.NonSerialized]
        public static string DefaultFaceShader;
        [System.NonSerialized]
        public static string DefaultUpperLimbsShader;
        [System.NonSerialized]
        public static string DefaultLowerLimbsShader;
        [System.NonSerialized]
        public static string DefaultSkinShader;
        [System.NonSerialized]
        public static string DefaultEyeShader;
        [System.NonSerialized]
        public static string DefaultEyeLashShader;

        public string OverrideShaderName = null;

        /// <summary>
        /// Runs once before the class is first used, so the default shader names are set before any
        /// loader or prewarm call reads them.
        /// </summary>
        static SolvavoLoader()
        {
            InitDefaultShadersLit();
        }

        private static void InitDefaultShadersLit()
        {
            DefaultShader = "Elvoria/Surface/Transparent/Cutout/Diffuse ThreePass";
            DefaultHairShader = "Elvoria/Surface/Transparent/Cutout/Diffuse ThreePass";
            DefaultFaceShader = "Elvoria/Surface/Face";
            DefaultUpperLimbsShader = "Elvoria/Surface/Skin";
            DefaultLowerLimbsShader = "Elvoria/Surface/Skin";
            DefaultSkinShader = "Elvoria/Surface/Skin";
            DefaultEyeShader = "Elvoria/Surface/Eye";
            DefaultEyeLashShader = "Elvoria/Surface/EyeLash";
        }

        /// <summary>
        /// Shared by all loaders and filled only through GetOrCreateShader.
        /// </summary>
        private static Dictionary<string, Shader> PrewarmedShaders = new Dictionary<string, Shader>();

        public static void PrewarmShaders()
        {
            PrewarmDefaultShaders();
        }

        private static void PrewarmDefaultShaders()
        {
            // After Unity's global warmup, each default shader name is looked up once and put in
            // the cache. The seven entries include repeated names, such as the three skin and limb
            // shaders set to the same string, and repeats are answered from the cache.
            Shader.WarmupAllShaders();

            var shaders = new List<string>();
            shaders.Add(DefaultFaceShader);
            shaders.Add(DefaultEyeShader);
            shaders.Add(DefaultEyeLashShader);
            shaders.Add(DefaultUpperLimbsShader);
            shaders.Add(DefaultLowerLimbsShader);
            shaders.Add(DefaultSkinShader);
            shaders.Add(DefaultShader);//for props and maybe other things

            int count = 0;
            foreach (var shaderName in shaders)
            {
                var start = System.DateTime.Now;
                GetOrCreateShader(shaderName);

                var end = System.DateTime.Now;

                count++;
            }
        }

        /// <summary>
        /// Same work as PrewarmDefaultShaders, but meant to run as a Unity coroutine: it waits for
        /// the end of a frame after every fifth shader, so the seven names give one wait, after the
        /// fifth.
        /// </summary>
        public static IEnumerator PrewarmShader_Enumerator()
        {
            Shader.WarmupAllShaders();

            var shaders = new List<string>();
            shaders.Add(DefaultFaceShader);
            shaders.Add(DefaultEyeShader);
            shaders.Add(DefaultEyeLashShader);
            shaders.Add(DefaultUpperLimbsShader);
            shaders.Add(DefaultLowerLimbsShader);
            shaders.Add(DefaultSkinShader);
            shaders.Add(DefaultShader);//for props and maybe other things

            int count = 0;
            foreach (var shaderName in shaders)
            {
                var start = System.DateTime.Now;
                GetOrCreateShader(shaderName);

                var end = System.DateTime.Now;

                count++;

                if (count % 5 == 0)
                {
                    yield return new WaitForEndOfFrame();
                }
            }
            yield break;
        }

        /// <summary>
        /// Shader.Find is a Unity API, so this must run on the main thread. A name that finds no
        /// shader caches null, and later calls return that null without searching again.
        /// </summary>
        public static Shader GetOrCreateShader(string name)
        {
            Shader shader;
            if (!PrewarmedShaders.TryGetValue(name, out shader))
            {
                shader = Shader.Find(name);
                PrewarmedShaders.Add(name, shader);
            }

            return shader;
        }

        //indent for readability of the tree with its sub nodes
        private void RecurseBlendNode(BlendNode node, int level)
        {
            string indented = string.Empty;
            for (int i = 0; i < level; i++)
            {
                indented += " ";
            }
            indented += node.Name;

            if (node is BitmapNode)
            {
                BitmapNode bitmapNode = (BitmapNode)node;
                indented += ":" + bitmapNode.FileName;
            }

            for (int i = 0; i < node.ChildCount; i++)
            {
                RecurseBlendNode(node.GetChild(i), level + 1);
            }
        }

        //this is all textures, used for texture compression(we don't want to compress textures in 'shared' efas that we don't use for the current texture).
        private HashSet<string> GetMaterialBlockTextures(MaterialBlock matblock)
        {
            // The set ignores case, so names that differ only in case are counted once.
            var materialBlockTextures = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            
            //this is the old blend trees, they are there in some materials, but not all
            foreach (var pair in matblock.textureFileNames)
            {
                materialBlockTextures.Add(pair.Value);
            }

            //this searches for the image if there is only an image on the bezier, and no shader graph
            if (matblock.blendTrees != null && matblock.blendTrees.Length > 0)
            {
                // Only the first blend tree is searched, and only the first bitmap node found in
                // it, so other bitmap nodes in the tree do not add texture names.
                BitmapNode bitmapNode = (BitmapNode)matblock.blendTrees[0].FindNodeByFirstMatchType(BlendNodeType.bitmap);
                if (bitmapNode != null)
                {
                    materialBlockTextures.Add(bitmapNode.FileName);
                }
            }

            return materialBlockTextures;
        }

        /// <summary>
        /// Implementation of the IDisposable interface
        /// </summary>
        public void Dispose()
        {
            // Finalization is suppressed before the cleanup runs, so the finalizer never runs for
            // an object disposed this way.
            GC.SuppressFinalize(this);
            this.Dispose(true);
        }

        /// <summary>
        /// Raised during Dispose(true), before the built GameObject is destroyed.
        /// </summary>
        public event Action OnBeforeDestroy;

        /// <summary>
        /// Indicates whether this object was previously disposed
        /// </summary>
        public bool Disposed { get { return this.disposed; } }
    }
}
