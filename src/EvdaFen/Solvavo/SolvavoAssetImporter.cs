/*
 * Builds a Unity GameObject hierarchy with meshes, morph channels and materials from loaded asset
 * data, then turns the tracks of animation fobs into AnimationClips. The data can come from a
 * SolvavoLoader or a SolvavoBundle; both supply an asset id, an asset definition, fob loaders and
 * decoded textures. The Import methods run the private coroutine to completion in one call, while
 * ImportCoroutine lets a caller step it across frames; both store the options on the instance
 * first. Each non-animation fob goes through CreateAsset and TraverseHierarchyFlatten, which set
 * SolvavoGameObject, SolvavoTransform and SolvavoComponent, and CreateVisualObject attaches
 * meshes, morphs and materials. Animation fobs only add track tables to FOBTracks, which
 * AnimationClipBuilder splits by body region into clips gathered in AnimationClips.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using AnimLayers = EvdaFen.Solvavo.Character.AnimLayers;
using EvdaFen.Imaging;
using EvdaFen.Fob;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace EvdaFen.Solvavo
{
    /// <summary>
    /// Keeps per-import state on the instance: the options and asset id are set at the start of
    /// each import and read by the helpers below. AnimationClips and FOBTracks only grow, because
    /// the code here adds to them and never clears them.
    /// </summary>
    public class SolvavoAssetImporter
    {
        /// <summary>
        /// Shared by every importer instance; GetDefaultTransparent creates it on first use.
        /// </summary>
        private static Texture2D DefaultTransparent = null;
        /// <summary>
        /// Read by the private coroutine, TraverseHierarchyFlatten and the mesh and material
        /// builders. It must be set before any of them run, and the public ImportCoroutine
        /// overloads do this first.
        /// </summary>
        private ImportOptions importOptions;
        /// <summary>
        /// Set when the private coroutine starts. It goes into the root GameObject's name, into
        /// clip names and into log messages, and ImportAnimationClips reuses the value left by the
        /// last import.
        /// </summary>
        private string assetId;
        /// <summary>
        /// Replaced by each traversal, so when several non-animation fobs are imported it ends up
        /// pointing at the root of the last fob that had a root hierarchy.
        /// </summary>
        public GameObject SolvavoGameObject { get; private set; }
        public Transform SolvavoTransform { get; private set; }
        /// <summary>
        /// Added to the root during traversal. It gathers bones by name, visual objects, materials,
        /// textures and morph parameters, and its component arrays are refreshed after all fobs are
        /// built.
        /// </summary>
        public SolvavoRootComponent SolvavoComponent { get; private set; }
        /// <summary>
        /// Each entry maps a layer (or, in combined mode, the whole layer mask) to its clip; one
        /// entry is appended for every track set that produced at least one clip.
        /// </summary>
        public List<Dictionary<AnimLayers, AnimationClip>> AnimationClips = new List<Dictionary<AnimLayers, AnimationClip>>();
        /// <summary>
        /// One entry per animation fob, keyed by bone name and then by property key such as rq_x or
        /// pos_y. Because it is never cleared, a second import or a call to ImportAnimationClips
        /// builds clips again for every track set added earlier.
        /// </summary>
        public List<Dictionary<string, Dictionary<string, AnimationCurve>>> FOBTracks = new List<Dictionary<string, Dictionary<string, AnimationCurve>>>();

        public SolvavoAssetImporter()
        {
        }

        /// <summary>
        /// Returns one shared 2x2 texture whose four pixels are black with alpha 0. Eye materials
        /// use it for their contact lens slots.
        /// </summary>
        public static Texture2D GetDefaultTransparent()
        {
            if (DefaultTransparent == null)
            {
                DefaultTransparent = new Texture2D(2, 2);
                DefaultTransparent.name = "DefaultTransparent";
                // x and y each run over 0 and 1, so all four pixels get the same fully transparent
                // colour.
                for (int x = 0; x < 2; x++)
                {
                    for (int y = 0; y < 2; y++)
                    {
                        Color transparentBlack = Color.black;
                        transparentBlack.a = 0;
                        DefaultTransparent.SetPixel(x, y, transparentBlack);
                    }
                }
            }

            // SetPixel changes only the CPU copy; Apply uploads it so the texture renders
            // transparent.
            DefaultTransparent.Apply();

            return DefaultTransparent;
        }

        /// <summary>
        /// Makes a new texture of the same size as the source. The source's red channel is moved
        /// into alpha, red and blue are zeroed, and green is kept, so a pixel (200, 120, 90, 255)
        /// becomes (0, 120, 0, 200). GetPixels32 reads the CPU copy, so the source must be
        /// readable.
        /// </summary>
        public static Texture2D CreateEditorBumpMap(Texture2D source)
        {
            Texture2D normalMap = new Texture2D(source.width, source.height);
            Color32[] colorMap = source.GetPixels32();

            for (int i = 0; i < colorMap.Length; i++)
            {
                colorMap[i].a = colorMap[i].r;
                colorMap[i].r = 0;
                colorMap[i].b = 0;
            }

            normalMap.SetPixels32(colorMap);
            normalMap.Apply();
            return normalMap;
        }

        /// <summary>
        /// Plain settings for one import. By default every Ignore flag is false, AnimationLayers is
        /// All, WithUnknownLayer is true, and the remaining fields are null or false.
        /// </summary>
        public class ImportOptions
        {
            public bool IgnoreAsset;
            public bool IgnoreMesh;
            public bool IgnoreMorph;
            public bool IgnoreTexture;
            public bool MakeNonReadable;
            /// <summary>
            /// Maps a texture format to a shader name. GetReplacementShader checks RGBA32 and then
            /// ARGB32 for materials whose texture table has key 100, and RGB24 for all others. A
            /// null map turns replacement off.
            /// </summary>
            public Dictionary<TextureFormat, string> ReplacementShaders;
            /// <summary>
            /// A single shared instance that the overloads without options use, so changing its
            /// fields changes the defaults for every later call that relies on it.
            /// </summary>
            public static readonly ImportOptions DefaultOptions = new ImportOptions();
            public bool IgnoreAnimation;
            /// <summary>
            /// Bit mask; each layer is selected when (mask &amp; layer) == layer.
            /// </summary>
            public AnimLayers AnimationLayers = AnimLayers.All;
            public bool WithUnknownLayer = true;
            /// <summary>
            /// Clip curve paths are built relative to this transform. When it is null, no clips are
            /// built at all.
            /// </summary>
            public Transform AnimationRoot;
            /// <summary>
            /// When set, all selected regions go into one clip keyed by the whole mask instead of
            /// one clip per layer.
            /// </summary>
            public bool CombineLayers;
            /// <summary>
            /// The Bones dictionaries of these three components feed AnimationClipBuilder; a
            /// missing component counts as an empty bone set.
            /// </summary>
            public SolvavoRootComponent HeadComponent;
            public SolvavoRootComponent BodyComponent;
            public SolvavoRootComponent SolvavoComponent;
            /// <summary>
            /// When set, twist tracks are kept and twist bones are not reparented. MecanimAnimation
            /// only decides whether the built clips are marked legacy.
            /// </summary>
            public bool LegacyAnimation;
            public bool MecanimAnimation;
        }

        /// <summary>
        /// Runs the whole import in this call using the shared default options.
        /// </summary>
        public void Import(SolvavoLoader solvavo)
        {
            Import(solvavo, ImportOptions.DefaultOptions);
        }

        /// <summary>
        /// Draining the enumerator runs every step, including every yield, before the method
        /// returns, so nothing is spread over frames.
        /// </summary>
        public void Import(SolvavoLoader solvavo, ImportOptions options)
        {
            IEnumerator e = ImportCoroutine(solvavo, options);
            while (e.MoveNext())
            {
            }
        }

        public IEnumerator ImportCoroutine(SolvavoLoader solvavo)
        {
            return ImportCoroutine(solvavo, ImportOptions.DefaultOptions);
        }

        public IEnumerator ImportCoroutine(SolvavoLoader solvavo, ImportOptions options)
        {
            // Options are stored on the instance, so a later call replaces them for every
            // subsequent step.
            this.importOptions = options;
            // Hands the loader's fields to the shared private coroutine; the bundle overloads
            // below take the same path.
            return ImportCoroutine(solvavo.AssetId, solvavo.AssetDefinition, solvavo.FobLoaders, solvavo.DecompressedTextures);
        }

        public void Import(SolvavoBundle solvavo)
        {
            Import(solvavo, ImportOptions.DefaultOptions);
        }

        public void Import(SolvavoBundle solvavo, ImportOptions options)
        {
            IEnumerator e = ImportCoroutine(solvavo, options);
            while (e.MoveNext())
            {
            }
        }

        public IEnumerator ImportCoroutine(SolvavoBundle solvavo)
        {
            return ImportCoroutine(solvavo, ImportOptions.DefaultOptions);
        }

        public IEnumerator ImportCoroutine(SolvavoBundle solvavo, ImportOptions options)
        {
            this.importOptions = options;
            // Same as the loader path: the options are stored first, then the bundle's fields go
            // to the private coroutine.
            return ImportCoroutine(solvavo.AssetId, solvavo.AssetDefinition, solvavo.FobLoaders, solvavo.DecompressedTextures);
        }

        /// <summary>
        /// Runs in three phases. Unless IgnoreAsset is set, each non-animation fob is built and the
        /// root component is filled in. Every animation fob's tracks are then added to FOBTracks
        /// whatever the options say. Finally, clips are built when animation is enabled and an
        /// AnimationRoot is set. Nothing happens until the caller calls MoveNext.
        /// </summary>
        private IEnumerator ImportCoroutine(string assetId, AssetXMLParser assetDefinition, List<FobLoader> fobLoaders, Dictionary<string, TextureDecoder> decompressedTextures)
        {
            this.assetId = assetId;

            if (!importOptions.IgnoreAsset)
            {
                if (fobLoaders == null)
                {
                    Debug.LogErrorFormat("Cannot find any fob");
                }

                foreach (var fob in fobLoaders)
                {
                    // Animation fobs are skipped here and handled by the track-gathering loop
                    // below.
                    if (fob.isAnimation)
                    {
                        continue;
                    }

                    // CreateAsset yields once per hierarchy node. Each of those yields becomes one
                    // yield here, so a Unity coroutine caller spreads the traversal over frames.
                    IEnumerator eCreateAsset = CreateAsset(fob, decompressedTextures);
                    while (eCreateAsset.MoveNext())
                    {
                        yield return 0;
                    }
                }

                // Uses Unity's object truth test, so it is false when no root component exists or
                // when that component was destroyed.
                if (SolvavoComponent)
                {
                    if (assetDefinition != null)
                    {
                        // ParentNode is overwritten only by a non-empty value, while the heel and
                        // shoe fields are copied every time.
                        if (!string.IsNullOrEmpty(assetDefinition.ParentNode))
                        {
                            SolvavoComponent.ParentNode = assetDefinition.ParentNode;
                        }
                        SolvavoComponent.HasHeelHeight = assetDefinition.HasHeelHeight;
                        SolvavoComponent.HeelHeight = assetDefinition.HeelHeight;
                        SolvavoComponent.HasShoeHeight = assetDefinition.HasShoeHeight;
                        SolvavoComponent.ShoeHeight = assetDefinition.ShoeHeight;
                    }

                    // includeInactive is needed because the root was deactivated on creation and
                    // is not activated here. Every child is therefore inactive in the hierarchy,
                    // and a search without it would find nothing.
                    SolvavoComponent.SkinBindComponents = SolvavoGameObject.GetComponentsInChildren<SkinBindComponent>(true);
                    SolvavoComponent.MorphComponents = SolvavoGameObject.GetComponentsInChildren<MorphComponent>(true);
                    SolvavoComponent.MaterialComponents = SolvavoGameObject.GetComponentsInChildren<MaterialComponent>(true);
                    SolvavoComponent.MeshFilters = SolvavoGameObject.GetComponentsInChildren<MeshFilter>(true);
                    SolvavoComponent.MeshRenderers = SolvavoGameObject.GetComponentsInChildren<MeshRenderer>(true);
                    SolvavoComponent.SkinnedMeshRenderers = SolvavoGameObject.GetComponentsInChildren<SkinnedMeshRenderer>(true);
                    SolvavoComponent.ApplySkinBind();
                }
            }

            // Runs even when IgnoreAsset is set, so an import that skips the asset still gathers
            // animation tracks.
            foreach (var fob in fobLoaders)
            {
                if (!fob.isAnimation)
                {
                    continue;
                }

                // Track sets are stored in fob order, so containers come out in that order,
                // leaving out sets that give no clip.
                FOBTracks.Add(fob.AnimBlock.Tracks);
            }

            // The builder is created only when at least one track set exists, so bone
            // characterization is skipped for imports without animation.
            AnimationClipBuilder animationClipBuilder = null;
            // AnimationRoot goes through Unity's truth test; a missing or destroyed root skips
            // clip building completely.
            if (!importOptions.IgnoreAnimation && importOptions.AnimationRoot)
            {
                foreach (var track in FOBTracks)
                {
                    if (animationClipBuilder == null)
                    {
                        animationClipBuilder = new AnimationClipBuilder();
                        // The bone sources come from the option components, not from the
                        // SolvavoComponent built above, so the caller must supply them for tracks
                        // to find targets.
                        animationClipBuilder.SetBoneSources(importOptions.HeadComponent, importOptions.BodyComponent, importOptions.SolvavoComponent);
                        animationClipBuilder.CharacterizeBones();
                    }

                    // Loops over every entry in FOBTracks, including those added by earlier
                    // imports on this instance.
                    IEnumerator eCreateAnimationClip = animationClipBuilder.CreateAnimationClip(track, importOptions.AnimationRoot, assetId, importOptions.AnimationLayers, importOptions.WithUnknownLayer, importOptions.CombineLayers, importOptions.LegacyAnimation, importOptions.MecanimAnimation);
                    while (eCreateAnimationClip.MoveNext())
                    {
                        yield return 0;
                    }
                }

                // AnimationContainers stays null when no track set produced a clip, which this
                // check covers.
                if (animationClipBuilder != null && animationClipBuilder.AnimationContainers != null)
                {
                    AnimationClips.AddRange(animationClipBuilder.AnimationContainers.ToArray());
                }
            }
        }

        /// <summary>
        /// This is the same clip building as in the coroutine but without yields. It reads the
        /// given opts, and appends to AnimationClips again on each call.
        /// </summary>
        public void ImportAnimationClips(ImportOptions opts)
        {
            // Builds a new AnimationClipBuilder on each call, so the region sets reflect the
            // components in opts at the time of the call.
            AnimationClipBuilder animationClipBuilder = null;
            if (!opts.IgnoreAnimation && opts.AnimationRoot)
            {
                foreach (var track in FOBTracks)
                {
                    if (animationClipBuilder == null)
                    {
                        animationClipBuilder = new AnimationClipBuilder();
                        animationClipBuilder.SetBoneSources(opts.HeadComponent, opts.BodyComponent, opts.SolvavoComponent);
                        animationClipBuilder.CharacterizeBones();
                    }

                    // Clip names use the assetId stored by the last import coroutine run on this
                    // instance.
                    var eCreateAnimationClip = animationClipBuilder.CreateAnimationClip(track, opts.AnimationRoot, assetId, opts.AnimationLayers, opts.WithUnknownLayer, opts.CombineLayers, opts.LegacyAnimation, opts.MecanimAnimation);
                    while (eCreateAnimationClip.MoveNext())
                    {
                    }
                }

                if (animationClipBuilder != null && animationClipBuilder.AnimationContainers != null)
                {
                    AnimationClips.AddRange(animationClipBuilder.AnimationContainers.ToArray());
                }
            }
        }


        /// <summary>
        /// Splits bones into regions (head, upper body, lower body, left arm, right arm) plus the
        /// main component's own bone set. It then assigns each track to one region and builds a
        /// clip per region or one combined clip. SetBoneSources and then CharacterizeBones must run
        /// before CreateAnimationClip, or the region dictionaries are null.
        /// </summary>
        public class AnimationClipBuilder
        {
            private Dictionary<string, Transform> headBonesSource;
            private Dictionary<string, Transform> bodyBonesSource;
            private Dictionary<string, Transform> solvavoBonesSource;

            /// <summary>
            /// Biped bone names used as anchors. Region subtrees start from the thighs and
            /// clavicles, while the pelvis and root are taken on their own.
            /// </summary>
            private const string ROOT = "Bip01";
            private const string PELVIS = "Bip01 Pelvis";
            private const string LEFT_THIGH = "Bip01 L Thigh";
            private const string RIGHT_THIGH = "Bip01 R Thigh";
            private const string LEFT_CLAVICLE = "Bip01 L Clavicle";
            private const string RIGHT_CLAVICLE = "Bip01 R Clavicle";

            public Dictionary<string, Transform> SolvavoBones { get; private set; }
            public Dictionary<string, Transform> HeadBones { get; private set; }
            public Dictionary<string, Transform> UpperBodyBones { get; private set; }
            public Dictionary<string, Transform> LowerBodyBones { get; private set; }
            public Dictionary<string, Transform> LeftArmBones { get; private set; }
            public Dictionary<string, Transform> RightArmBones { get; private set; }

            /// <summary>
            /// Null until the first call that produces at least one clip; each later successful
            /// call appends one layer-to-clip map.
            /// </summary>
            public List<Dictionary<AnimLayers, AnimationClip>> AnimationContainers { get; private set; }

            /// <summary>
            /// Each source becomes the component's Bones dictionary or, when Unity's truth test
            /// says the component is missing, a new empty one, so later lookups never see null.
            /// </summary>
            public void SetBoneSources(SolvavoRootComponent headComponent, SolvavoRootComponent bodyComponent, SolvavoRootComponent solvavoComponent)
            {
                headBonesSource = (!headComponent) ? new Dictionary<string, Transform>() : headComponent.Bones;
                bodyBonesSource = (!bodyComponent) ? new Dictionary<string, Transform>() : bodyComponent.Bones;
                solvavoBonesSource = (!solvavoComponent) ? new Dictionary<string, Transform>() : solvavoComponent.Bones;
            }

            /// <summary>
            /// Builds the regions in order, because UpperBodyBones is whatever body bones are left
            /// after the other regions are removed. For example, body bones {Bip01, Bip01 Pelvis,
            /// Spine, Bip01 L Thigh, L Calf, Bip01 L Clavicle, L UpperArm} give lower {Bip01,
            /// Pelvis, L Thigh, L Calf}, left arm {L Clavicle, L UpperArm} and upper {Spine}. All
            /// region dictionaries ignore case, and Add throws when one region receives the same
            /// name twice.
            /// </summary>
            public void CharacterizeBones()
            {
                HeadBones = new Dictionary<string, Transform>(StringComparer.OrdinalIgnoreCase);
                // The body's dummy_head subtree takes precedence. Only when the body lacks it are
                // both head subtrees from the head component used.
                if (bodyBonesSource.ContainsKey("dummy_head"))
                {
                    Traverse(bodyBonesSource["dummy_head"], bodyBonesSource, delegate (Transform bone)
                    {
                        HeadBones.Add(bone.name, bone);
                    });
                }
                else
                {
                    if (headBonesSource.ContainsKey("dummy_head"))
                    {
                        Traverse(headBonesSource["dummy_head"], headBonesSource, delegate (Transform bone)
                        {
                            HeadBones.Add(bone.name, bone);
                        });
                    }

                    if (headBonesSource.ContainsKey("dummy_head_new"))
                    {
                        Traverse(headBonesSource["dummy_head_new"], headBonesSource, delegate (Transform bone)
                        {
                            HeadBones.Add(bone.name, bone);
                        });
                    }
                }

                LowerBodyBones = new Dictionary<string, Transform>(StringComparer.OrdinalIgnoreCase);
                // A thigh subtree covers every descendant found in the body bone set, for example
                // calf and foot bones.
                if (bodyBonesSource.ContainsKey(LEFT_THIGH))
                {
                    Traverse(bodyBonesSource[LEFT_THIGH], bodyBonesSource, delegate (Transform bone) { LowerBodyBones.Add(bone.name, bone); });
                }
                if (bodyBonesSource.ContainsKey(RIGHT_THIGH))
                {
                    Traverse(bodyBonesSource[RIGHT_THIGH], bodyBonesSource, delegate (Transform bone) { LowerBodyBones.Add(bone.name, bone); });
                }
                // The pelvis and root are added alone, not traversed, because traversing them
                // would pull their whole subtree into the lower body and leave the spine and arms
                // with nothing.
                if (bodyBonesSource.ContainsKey(PELVIS))
                {
                    LowerBodyBones.Add(PELVIS, bodyBonesSource[PELVIS]);
                }
                if (bodyBonesSource.ContainsKey(ROOT))
                {
                    LowerBodyBones.Add(ROOT, bodyBonesSource[ROOT]);
                }

                LeftArmBones = new Dictionary<string, Transform>(StringComparer.OrdinalIgnoreCase);
                if (bodyBonesSource.ContainsKey(LEFT_CLAVICLE))
                {
                    Traverse(bodyBonesSource[LEFT_CLAVICLE], bodyBonesSource, delegate (Transform bone) { LeftArmBones.Add(bone.name, bone); });
                }

                RightArmBones = new Dictionary<string, Transform>(StringComparer.OrdinalIgnoreCase);
                if (bodyBonesSource.ContainsKey(RIGHT_CLAVICLE))
                {
                    Traverse(bodyBonesSource[RIGHT_CLAVICLE], bodyBonesSource, delegate (Transform bone) { RightArmBones.Add(bone.name, bone); });
                }

                // Copies every body bone into a case-insensitive map and then removes the names
                // held by the other four regions, so each body bone ends up in exactly one region.
                UpperBodyBones = new Dictionary<string, Transform>(bodyBonesSource, StringComparer.OrdinalIgnoreCase);
                foreach (string key in HeadBones.Keys)
                {
                    UpperBodyBones.Remove(key);
                }
                foreach (string key in LowerBodyBones.Keys)
                {
                    UpperBodyBones.Remove(key);
                }
                foreach (string key in LeftArmBones.Keys)
                {
                    UpperBodyBones.Remove(key);
                }
                foreach (string key in RightArmBones.Keys)
                {
                    UpperBodyBones.Remove(key);
                }

                // Since SetBoneSources never leaves the source null, this takes the main
                // component's bones as they are.
                SolvavoBones = (solvavoBonesSource == null) ? new Dictionary<string, Transform>() : solvavoBonesSource;
            }

            /// <summary>
            /// Walks depth-first with an explicit stack, starting at trans itself. The action runs
            /// only for transforms whose name is a key in bones, but the children of non-matching
            /// transforms are still explored, so bones under unlisted helpers are still found.
            /// </summary>
            private static void Traverse(Transform trans, Dictionary<string, Transform> bones, Action<Transform> action)
            {
                Stack<Transform> frames = new Stack<Transform>();
                frames.Push(trans);

                while (frames.Count > 0)
                {
                    Transform frame = frames.Pop();
                    if (bones.ContainsKey(frame.name))
                    {
                        action(frame);
                    }

                    foreach (Transform child in frame)
                    {
                        frames.Push(child);
                    }
                }
            }

            /// <summary>
            /// An iterator, so none of its work runs until MoveNext. Tracks in IgnoreTracks are
            /// dropped, and twist tracks are dropped too unless legacy mode is on. ReplaceTracks
            /// names are swapped in, for example tooth_up becomes UpperTooth. ToDictionary throws
            /// if a renamed key collides with an existing track name. The call yields once, and
            /// only when it added a container.
            /// </summary>
            public IEnumerator CreateAnimationClip(Dictionary<string, Dictionary<string, AnimationCurve>> animationTracks, Transform animationRoot, string assetId, AnimLayers animationLayers, bool withUnknownLayer, bool combineLayers, bool legacyAnimation, bool mecanimAnimation)
            {
                {
                    // Remove tracks we probably don't need
                    var tracks = animationTracks.Where(x => IgnoreTracks.Contains(x.Key) == false);

                    // Remove tracks which are twists
                    if (!legacyAnimation)
                        tracks = tracks.Where(x => !twistBones.ContainsKey(x.Key));

                    // Rename known tracks
                    var tracks2 = tracks.ToDictionary(x => (ReplaceTracks.ContainsKey(x.Key) == false) ? x.Key : ReplaceTracks[x.Key], x => x.Value);

                    // Allocate buckets for track processing
                    var solvavoTracks = new Dictionary<string, Dictionary<string, AnimationCurve>>();
                    // Each surviving track goes into exactly one of these buckets, so merging them
                    // later never adds the same key twice.
                    var headTracks = new Dictionary<string, Dictionary<string, AnimationCurve>>();
                    var upperBodyTracks = new Dictionary<string, Dictionary<string, AnimationCurve>>();
                    var lowerBodyTracks = new Dictionary<string, Dictionary<string, AnimationCurve>>();
                    var leftArmTracks = new Dictionary<string, Dictionary<string, AnimationCurve>>();
                    var rightArmTracks = new Dictionary<string, Dictionary<string, AnimationCurve>>();
                    var unknownTracks = new Dictionary<string, Dictionary<string, AnimationCurve>>();

                    // Collects this track set's clips by layer; it is kept only if it ends up with
                    // at least one clip.
                    var animationContainer = new Dictionary<AnimLayers, AnimationClip>();

                    #region Process tracks
                    // The first match wins in this order: the root transform's name, the main
                    // component's bones, then head, upper body, lower body, left arm and right
                    // arm; anything else is unknown. Tracks for the main component's bones go to
                    // the unknown bucket, so they build only the Other1 clip.
                    foreach (var track in tracks2)
                    {
                        Transform t;

                        // Matching is by the actual name of the RootTransform entry, ignoring
                        // case. A track named after that transform lands in the unknown bucket
                        // even when the transform's name is not itself a key.
                        if (SolvavoBones.TryGetValue("RootTransform", out t))
                        {
                            if (track.Key.Equals(t.name, StringComparison.OrdinalIgnoreCase))
                            {
                                unknownTracks.Add(track.Key, track.Value);
                                continue;
                            }
                        }

                        if (SolvavoBones.ContainsKey(track.Key))
                        {
                            unknownTracks.Add(track.Key, track.Value);
                        }
                        else if (HeadBones.ContainsKey(track.Key))
                        {
                            headTracks.Add(track.Key, track.Value);
                        }
                        else if (UpperBodyBones.ContainsKey(track.Key))
                        {
                            upperBodyTracks.Add(track.Key, track.Value);
                        }
                        else if (LowerBodyBones.ContainsKey(track.Key))
                        {
                            lowerBodyTracks.Add(track.Key, track.Value);
                        }
                        else if (LeftArmBones.ContainsKey(track.Key))
                        {
                            leftArmTracks.Add(track.Key, track.Value);
                        }
                        else if (RightArmBones.ContainsKey(track.Key))
                        {
                            rightArmTracks.Add(track.Key, track.Value);
                        }
                        else
                        {
                            unknownTracks.Add(track.Key, track.Value);
                        }
                    }

                    #endregion
                    AnimLayers layer;

                    #region Extract animation clips

                    // In combined mode the unknown tracks are included whenever withUnknownLayer
                    // is set, whatever the mask says. Separate mode also requires the Other1 bit.
                    if (combineLayers)
                    {
                        var combinedTracks = new Dictionary<string, Dictionary<string, AnimationCurve>>();
                        var boneContainers = new List<Dictionary<string, Transform>>();

                        layer = AnimLayers.Other1;
                        if (withUnknownLayer)
                        {
                            foreach (var track in unknownTracks)
                            {
                                combinedTracks.Add(track.Key, track.Value);
                            }
                            // The order of the bone containers sets the lookup order in the static
                            // CreateAnimationClip: the first container that holds a track's name
                            // supplies its target.
                            boneContainers.Add(SolvavoBones);
                        }

                        layer = AnimLayers.Head;
                        if ((animationLayers & layer) == layer)
                        {
                            foreach (var track in headTracks)
                            {
                                combinedTracks.Add(track.Key, track.Value);
                            }
                            boneContainers.Add(HeadBones);
                        }

                        layer = AnimLayers.UpperBody;
                        if ((animationLayers & layer) == layer)
                        {
                            foreach (var track in upperBodyTracks)
                            {
                                combinedTracks.Add(track.Key, track.Value);
                            }
                            boneContainers.Add(UpperBodyBones);
                        }

                        layer = AnimLayers.LowerBody;
                        if ((animationLayers & layer) == layer)
                        {
                            foreach (var track in lowerBodyTracks)
                            {
                                combinedTracks.Add(track.Key, track.Value);
                            }
                            boneContainers.Add(LowerBodyBones);
                        }

                        layer = AnimLayers.LeftArm;
                        if ((animationLayers & layer) == layer)
                        {
                            foreach (var track in leftArmTracks)
                            {
                                combinedTracks.Add(track.Key, track.Value);
                            }
                            boneContainers.Add(LeftArmBones);
                        }

                        layer = AnimLayers.RightArm;
                        if ((animationLayers & layer) == layer)
                        {
                            foreach (var track in rightArmTracks)
                            {
                                combinedTracks.Add(track.Key, track.Value);
                            }
                            boneContainers.Add(RightArmBones);
                        }

                        // The key and the clip name use the whole mask, so with AnimLayers.All the
                        // clip is stored under All rather than under a single region.
                        layer = (animationLayers);
                        {
                            var clip = CreateAnimationClip(animationRoot, layer, combinedTracks, assetId, mecanimAnimation, boneContainers.ToArray());

                            if (clip)
                            {
                                animationContainer.Add(layer, clip);
                            }
                        }
                    }
                    else
                    {
                        // In separate mode each clip looks up targets only in its own region's
                        // bones.
                        layer = AnimLayers.Head;
                        if ((animationLayers & layer) == layer)
                        {
                            var clip = CreateAnimationClip(animationRoot, layer, headTracks, assetId, mecanimAnimation, HeadBones);
                            if (clip)
                            {
                                animationContainer.Add(layer, clip);
                            }
                        }

                        layer = AnimLayers.UpperBody;
                        if ((animationLayers & layer) == layer)
                        {
                            var clip = CreateAnimationClip(animationRoot, layer, upperBodyTracks, assetId, mecanimAnimation, UpperBodyBones);
                            if (clip)
                            {
                                animationContainer.Add(layer, clip);
                            }
                        }

                        layer = AnimLayers.LowerBody;
                        if ((animationLayers & layer) == layer)
                        {
                            var clip = CreateAnimationClip(animationRoot, layer, lowerBodyTracks, assetId, mecanimAnimation, LowerBodyBones);
                            if (clip)
                            {
                                animationContainer.Add(layer, clip);
                            }
                        }

                        layer = AnimLayers.LeftArm;
                        if ((animationLayers & layer) == layer)
                        {
                            var clip = CreateAnimationClip(animationRoot, layer, leftArmTracks, assetId, mecanimAnimation, LeftArmBones);
                            if (clip)
                            {
                                animationContainer.Add(layer, clip);
                            }
                        }

                        layer = AnimLayers.RightArm;
                        if ((animationLayers & layer) == layer)
                        {
                            var clip = CreateAnimationClip(animationRoot, layer, rightArmTracks, assetId, mecanimAnimation, RightArmBones);
                            if (clip)
                            {
                                animationContainer.Add(layer, clip);
                            }
                        }

                        layer = AnimLayers.Other1;
                        // The unknown clip needs both withUnknownLayer and the Other1 bit in the
                        // mask.
                        if (withUnknownLayer && (animationLayers & layer) == layer)
                        {
                            var clip = CreateAnimationClip(animationRoot, layer, unknownTracks, assetId, mecanimAnimation, SolvavoBones);
                            if (clip)
                            {
                                animationContainer.Add(layer, clip);
                            }
                        }
                    }


                    // A track set that gave no clips adds nothing and makes the iterator finish
                    // without yielding.
                    if (animationContainer.Count > 0)
                    {
                        if (AnimationContainers == null)
                        {
                            AnimationContainers = new List<Dictionary<AnimLayers, AnimationClip>>();
                        }
                        AnimationContainers.Add(animationContainer);
                        yield return 0;
                    }
                    #endregion
                }
            }

            /// <summary>
            /// Returns null in three cases: there are no tracks; a resolved target has no path
            /// below animationRoot, which discards the whole clip; or the finished clip has length
            /// 0. Per-track problems (no target, property keys that are not mapped, no curves) are
            /// collected into one warning rather than stopping the build.
            /// </summary>
            private static AnimationClip CreateAnimationClip(Transform animationRoot, AnimLayers animationLayers, Dictionary<string, Dictionary<string, AnimationCurve>> animationTracks, string assetId, bool mecanimAnimation, params Dictionary<string, Transform>[] targetBones)
            {
                AnimationClip clip = null;
                if (animationTracks.Count > 0)
                {
                    clip = new AnimationClip();
                    clip.name = GetAnimationClipName(assetId, animationLayers);
                    clip.wrapMode = WrapMode.ClampForever;
                    clip.legacy = !mecanimAnimation;

                    var sb = new StringBuilder();

                    foreach (var trackTragetPair in animationTracks)
                    {
                        string track = trackTragetPair.Key;
                        Transform target = null;

                        // Each container is checked first for its RootTransform name and then for
                        // the track name as a key. target is reset before moving on, so after all
                        // containers fail it is null.
                        foreach (var cont in targetBones)
                        {
                            if (cont == null)
                            {
                                continue;
                            }

                            if (cont.TryGetValue("RootTransform", out target))
                            {
                                if (track.Equals(target.name, StringComparison.OrdinalIgnoreCase))
                                {
                                    break;
                                }
                            }

                            if (cont.TryGetValue(track, out target))
                            {
                                break;
                            }
                            target = null;
                        }

                        // Unity's truth test, so destroyed transforms also count as not found and
                        // are only logged.
                        if (!target)
                        {
                            sb.AppendFormat("{0} Cannot find animation layer {1} target {2}\n", assetId, animationLayers, track);
                            continue;
                        }

                        try
                        {
                            string relativePath = GetRelativePath(target, animationRoot);
                            // The path is empty when the target is animationRoot itself or is not
                            // below it. In that case the whole clip is destroyed and null is
                            // returned, not just this track skipped.
                            if (string.IsNullOrEmpty(relativePath))
                            {
                                GameObject.Destroy(clip);
                                clip = null;
                                return null;
                            }

                            int nbCurves = 0;
                            var trackCurvePairs = trackTragetPair.Value;

                            foreach (var curvePair in trackCurvePairs)
                            {
                                string propertyName = curvePair.Key;
                                string animationCurveName;

                                // Only keys in CurvePropertyMap become curves. For example, pos_x
                                // drives localPosition.x on the target's path, and an unmapped key
                                // is reported in the warning.
                                if (CurvePropertyMap.TryGetValue(propertyName, out animationCurveName))
                                {
                                    var propertyCurve = curvePair.Value;
                                    clip.SetCurve(relativePath, typeof(Transform), animationCurveName, propertyCurve);
                                    nbCurves++;
                                }
                                else
                                {
                                    sb.AppendFormat("{0} Not implemented animation layer {1} target {2}.{3}\n", assetId, animationLayers, track, propertyName);
                                }
                            }

                            if (nbCurves == 0)
                            {
                                sb.AppendFormat("{0} No curves added for animation layer {1} target {2}\n", assetId, animationLayers, track);
                            }
                        }
                        catch (Exception ex)
                        {
                            // An exception for one track is logged and the loop carries on with
                            // the next track.
                            Debug.LogErrorFormat("{0} Error adding animation layer {1} target {2}\n{3}", assetId, animationLayers, track, ex.ToString());
                        }
                    }

                    if (sb.Length > 0)
                    {
                        Debug.LogWarning(sb.ToString());
                    }

                    // A clip's length comes from its curve keys, so a clip with no curves, or with
                    // keys only at time 0, is destroyed and null is returned.
                    if (clip.length == 0)
                    {
                        GameObject.Destroy(clip);
                        clip = null;
                    }
                }
                return clip;
            }

            /// <summary>
            /// Joins the id and the layer's ToString with a colon; for example, asset id hat01 with
            /// layer Head gives hat01:Head.
            /// </summary>
            public static string GetAnimationClipName(string assetId, AnimLayers animationLayer)
            {
                return string.Format("{0}:{1}", assetId, animationLayer.ToString());
            }

            /// <summary>
            /// Walks up from target, adding each name in front with a slash between. For root A and
            /// chain A/B/C with target C the result is B/C, and the root's own name is left out.
            /// The result is empty when target equals root, and when the walk reaches an object
            /// with no parent before meeting root.
            /// </summary>
            private static string GetRelativePath(Transform target, Transform root)
            {
                Transform t = target;
                var sb = new StringBuilder();
                while (t != root)
                {
                    if (t == target)
                    {
                        sb.Insert(0, t.name);
                    }
                    else
                    {
                        sb.Insert(0, '/').Insert(0, t.name);
                    }

                    t = t.parent;
                    if (!t)
                    {
                        sb.Length = 0;
                        break;
                    }
                }

                return sb.ToString();
            }

            /// <summary>
            /// Track names dropped before classification, so these bones and eye texture offset
            /// tracks never reach a clip.
            /// </summary>
            static HashSet<string> IgnoreTracks = new HashSet<string>() {
            "dummy_head",
            "dummy_eye_R_up", "dummy_eye_R_down", "dummy_eye_L_up", "dummy_eye_L_down",
            "eye_color_R.diffuse.Level_0.Eye_Texture.uOffset", "eye_color_R.diffuse.Level_0.Eye_Texture.vOffset",
            "eye_color_L.diffuse.Level_0.Eye_Texture.uOffset", "eye_color_L.diffuse.Level_0.Eye_Texture.vOffset",
            "eye_color.diffuse.Map_#1.uOffset", "eye_color.diffuse.Map_#1.vOffset"
        };
            /// <summary>
            /// Renames run before bucket assignment, so the new names are the ones that must match
            /// bone names.
            /// </summary>
            static Dictionary<string, string> ReplaceTracks = new Dictionary<string, string>()
        {
            {"tooth_up", "UpperTooth"},
            {"tooth_down", "LowerTooth" }
        };

            /// <summary>
            /// Maps track property keys to Transform property paths for SetCurve: the rq keys feed
            /// the four localRotation quaternion components, and the pos and scale keys feed
            /// localPosition and localScale.
            /// </summary>
            static Dictionary<string, string> CurvePropertyMap = new Dictionary<string, string>()
        {
            { "rq_x", "localRotation.x"},
            { "rq_y", "localRotation.y"},
            { "rq_z", "localRotation.z"},
            { "rq_w", "localRotation.w"},

            { "pos_x", "localPosition.x"},
            { "pos_y", "localPosition.y"},
            { "pos_z", "localPosition.z"},

            { "scale_x", "localScale.x"},
            { "scale_y", "localScale.y"},
            { "scale_z", "localScale.z"}
        };

        }

        /// <summary>
        /// Creates one inactive, unparented GameObject for every transform block and every visual
        /// block, keyed by fob id. An id found in both maps makes Add throw. It then walks the
        /// hierarchy, yielding once per node. Objects the walk never reaches stay inactive at the
        /// scene root.
        /// </summary>
        private IEnumerator CreateAsset(FobLoader fob, Dictionary<string, TextureDecoder> decompressedTextures)
        {
            // Create dummy gameobjects

            Dictionary<int, GameObject> gameObjects = new Dictionary<int, GameObject>();
            foreach (var pair in fob.toBlockMap)
            {
                int fobId = pair.Key;
                TransformObjectBlock block = pair.Value;
                GameObject gameObject = new GameObject(block.m_resourceName);
                // Objects stay inactive until the traversal gives them a parent, and the root is
                // never activated here.
                gameObject.SetActive(false); // defer activation
                
                gameObjects.Add(fobId, gameObject);
            }

            foreach (var pair in fob.voBlockMap)
            {
                int fobId = pair.Key;
                VisualObjectBlock block = pair.Value;
                GameObject gameObject = new GameObject(block.m_resourceName);
                gameObject.SetActive(false); // defer activation

                gameObjects.Add(fobId, gameObject);
            }

            int linkCount = 0;

            // Build root GameObject and all ancestors as needed. 
            if (fob.rootHierarchy != null)
            {
                // Each traversal step becomes one yield, with linkCount counting the steps taken
                // so far.
                var traverse_enumerator = TraverseHierarchyFlatten(fob.Filename, gameObjects, fob.blockMap, fob.rootHierarchy.rootNode, decompressedTextures);
                while (traverse_enumerator.MoveNext())
                {
                    yield return linkCount;
                    linkCount++;
                }
            }
            else
            {
                Debug.LogWarningFormat("No root hierarchy");
            }

            yield break;
        }

        /// <summary>
        /// Maps each twist bone to the bone it is attached under. When legacy mode is off, its keys
        /// drop twist tracks from clips, and the pairs reparent the bones after traversal.
        /// </summary>
        private static Dictionary<string, string> twistBones = new Dictionary<string, string>
        {
            { "Bip01 RCalfTwist", "Bip01 R Calf" },
            { "Bip01 LCalfTwist", "Bip01 L Calf" },
            { "Bip01 RUpArmTwist", "Bip01 R UpperArm" },
            { "Bip01 LUpArmTwist", "Bip01 L UpperArm" },
            { "Bip01 R ForeTwist", "Bip01 R Forearm" },
            { "Bip01 L ForeTwist", "Bip01 L Forearm" },
        };

        /// <summary>
        /// Sets the root properties first, then pops nodes depth-first. Only transform nodes push
        /// their children; a visual node's children are turned into components by
        /// CreateVisualObject instead of becoming objects. Every node with exactly one parent is
        /// attached and activated, except the root. The method yields after each popped node.
        /// </summary>
        private IEnumerator TraverseHierarchyFlatten(string fobName, Dictionary<int, GameObject> gameObjects, Dictionary<int, BlockResource> blockMap, HierarchyNode rootNode, Dictionary<string, TextureDecoder> decompressedTextures)
        {
            int count = 0;

            SolvavoGameObject = gameObjects[rootNode.resID];
            // For asset id a1, fob body.fob and a root object named root, the name becomes
            // a1:body.fob:::root.
            SolvavoGameObject.name = string.Format("{0}:{1}:::{2}", assetId, fobName, SolvavoGameObject.name);
            SolvavoTransform = SolvavoGameObject.transform;
            SolvavoComponent = SolvavoGameObject.AddComponent<SolvavoRootComponent>();
            // The root component registers itself as a skin-bind bone source.
            SolvavoComponent.AddSkinBindBoneSource(SolvavoComponent);
            SolvavoGameObject.SetActive(false); // defer activation

            var morphChannels = new Dictionary<int, MorphChannel>();
            var nodeQueue = new Stack<HierarchyNode>(1024);
            nodeQueue.Push(rootNode);

            while (nodeQueue.Count > 0)
            {
                var currentNode = nodeQueue.Pop();

                GameObject go;
                // A block id with no created object is only warned about. The warning reads
                // blockMap by index, which throws if the id is missing there too.
                if (gameObjects.TryGetValue(currentNode.resID, out go) == false)
                {
                    Debug.LogWarningFormat("Cannot find game object: {0}:::{1}", blockMap[currentNode.resID].m_resourceName, currentNode.resID);
                }
                else
                {
                    var trans = go.transform;

                    // With no parents the object stays where it is, as the root does. With more
                    // than one it is warned about and left unparented and inactive.
                    if (currentNode.parents.Count > 0)
                    {
                        if (currentNode.parents.Count == 1)
                        {
                            var parent = gameObjects[currentNode.parents[0].resID];
                            // The parent is set before the local values below, so the block's
                            // position, rotation and scale end up relative to the new parent and
                            // are not changed by the world-space adjustment the parent assignment
                            // makes.
                            trans.parent = parent.transform;

                            if (go != SolvavoGameObject)
                            {
                                go.SetActive(true);
                            }
                        }
                        else
                        {
                            Debug.LogWarningFormat("Too many parents: {0} -> {1}", go.name, string.Join(",", currentNode.parents.Select(x => gameObjects[x.resID].name).ToArray()));
                        }
                    }

                    var block = blockMap[currentNode.resID];
                    if (block is TransformObjectBlock)
                    {
                        var tob = (TransformObjectBlock)block;
                        trans.localPosition = tob.Pos;
                        trans.localRotation = tob.Rot;
                        trans.localScale = tob.Scale;
                        // Bones are keyed by resource name, and Add throws if two transform blocks
                        // share a name.
                        SolvavoComponent.Bones.Add(block.m_resourceName, trans);

                        foreach (var child in currentNode.children)
                        {
                            nodeQueue.Push(child);
                        }
                    }
                    else if (block is VisualObjectBlock)
                    {
                        var vob = (VisualObjectBlock)block;

                        trans.localPosition = vob.Pos;
                        trans.localRotation = vob.Rot;
                        trans.localScale = vob.Scale;
                        // The visual node's children are not pushed. Its mesh, morph and material
                        // blocks become components on this same object.
                        SolvavoComponent.VisualObjects.Add(go);

                        CreateVisualObject(SolvavoComponent, go, blockMap, currentNode, morphChannels, decompressedTextures, gameObjects, SolvavoComponent.Materials, SolvavoComponent.Textures, SolvavoComponent.MorphChannelParameters);
                    }
                    else
                    {
                        Debug.LogWarningFormat("Cannot process: {0}", block.GetType().Name);
                    }
                }
                yield return count;
                count++;
            }

            // Reparenting waits until every node is placed, so both bones of each pair exist;
            // pairs with a bone missing are skipped.
            if (!importOptions.LegacyAnimation)
            {
                foreach (var bonePair in twistBones)
                {
                    Transform firstBone;
                    Transform parentBone;
                    if (SolvavoComponent.Bones.TryGetValue(bonePair.Key, out firstBone) && SolvavoComponent.Bones.TryGetValue(bonePair.Value, out parentBone))
                    {
                        firstBone.parent = parentBone;
                    }
                }
            }

            yield break;
        }

        /// <summary>
        /// Handles a visual node's child blocks in list order. The mesh block is moved to the front
        /// so morph channels that come after it receive its handle; for example [material, morph,
        /// mesh] becomes [mesh, material, morph]. The move changes node.children itself. Index 0 or
        /// -1 leaves the list as it is.
        /// </summary>
        private void CreateVisualObject(SolvavoRootComponent solvavoComponent, GameObject go, Dictionary<int, BlockResource> blockMap, HierarchyNode node, Dictionary<int, MorphChannel> morphChannels, Dictionary<string, TextureDecoder> decompressedTextures, Dictionary<int, GameObject> gameObjects, List<Material> materials, List<Texture2D> textures, Dictionary<string, float> morphChannelParameters)
        {
            // Move the mesh block first so the blocks after it can use it.
            int meshBlockIndex = node.children.FindIndex(child => (blockMap.ContainsKey(child.resID) && blockMap[child.resID] is MeshBlock));
            if (meshBlockIndex > 0)
            {
                var meshBlock = node.children[meshBlockIndex];
                node.children.RemoveAt(meshBlockIndex);
                node.children.Insert(0, meshBlock);
            }

            // Stays null until a mesh block is seen, so a morph channel only gets mesh data when a
            // mesh block exists among the children.
            MeshBlock meshBlockHandle = null;
            foreach (var child in node.children)
            {
                BlockResource block;
                if (!blockMap.TryGetValue(child.resID, out block))
                {
                    continue;
                }

                if (block is MeshBlock)
                {
                    meshBlockHandle = (MeshBlock)block;
                    // With IgnoreMesh set, the handle is still recorded, but no renderer is added,
                    // so a later material is stored on a MaterialComponent only.
                    if (!importOptions.IgnoreMesh)
                    {
                        CreateVisualObjectMesh(go, meshBlockHandle, blockMap);
                    }
                }
                else if (block is MorphChannelBlock)
                {
                    // Morph channels need the mesh, so IgnoreMesh turns them off as well.
                    if (!importOptions.IgnoreMesh && !importOptions.IgnoreMorph)
                    {
                        CreateVisualObjectMorphChannel(go, (MorphChannelBlock)block, meshBlockHandle, morphChannels, morphChannelParameters);
                    }
                }
                else if (block is MaterialBlock)
                {
                    // A failure on one material is logged, and the remaining child blocks are
                    // still processed.
                    try
                    {
                        CreateVisualObjectMaterial(solvavoComponent, go, (MaterialBlock)block, materials, textures, importOptions.ReplacementShaders, !importOptions.IgnoreTexture ? decompressedTextures : null);
                    }
                    catch (System.Exception e)
                    {
                        EvdaFenDebugTrace.TaggedError(typeof(Solvavo.SolvavoLoader).Name, "Exception creating material: {0}", e.ToString(), e);
                    }
                }
            }
        }

        private void CreateVisualObjectMesh(GameObject go, MeshBlock bm, Dictionary<int, BlockResource> blockMap)
        {
            if (bm.skinBindID == ushort.MaxValue) // No skeleton, use MeshFilter
            {
                CreateVisualObjectStaticMesh(go, bm, importOptions.MakeNonReadable);
            }
            else // Mesh has skeleton, use SkinnedMeshRenderer
            {
                // The skin binding block is looked up by skinBindID in the same block map, and the
                // cast throws if that block is a different kind.
                CreateVisualObjectSkinBindMesh(go, bm, (SkinBindingBlock)blockMap[bm.skinBindID], importOptions.MakeNonReadable);
            }
        }

        /// <summary>
        /// Create a static mesh (no skeleton)  attached to go.
        /// </summary>
        /// <param name="go">
        /// Target GameObject
        /// </param>
        /// <param name="bm">
        /// FOB mesh description
        /// </param>
        static void CreateVisualObjectStaticMesh(GameObject go, MeshBlock bm, bool makeNonReadable = false)
        {
            // Mesh data is copied from the block as is, including its tangents, unlike the skinned
            // path, which computes tangents itself.
            Vector3[] verts         = bm.vertexArray;
            Vector3[] normals       = bm.normalArray;
            Vector2[] uv            = bm.uvArray;
            Vector2[] uv2           = bm.uv2Array;
            int[] tris              = bm.tris;
            Vector4[] tans          = bm.tangentArray;

            Mesh mesh = new Mesh();
            mesh.name = bm.m_resourceName;
            mesh.MarkDynamic();
            mesh.Clear();
            // Vertices are set before triangles because Unity checks triangle indices against the
            // current vertex count.
            mesh.vertices = verts;
            mesh.uv = uv;
            mesh.uv2 = uv2;
            mesh.normals = normals;
            mesh.triangles = tris;
            mesh.tangents = tans;
            mesh.RecalculateBounds();

            MeshFilter filter = go.AddComponent<MeshFilter>();
            // With makeNonReadable true, the CPU copy of the mesh is released after upload, so
            // later reads of its vertices or other data fail.
            mesh.UploadMeshData(makeNonReadable);
            filter.sharedMesh = mesh;
            // The renderer gets no material here; CreateVisualObjectMaterial finds it later and
            // assigns the shared material.
            MeshRenderer render = go.AddComponent<MeshRenderer>();
        }

        /// <summary>
        /// Create a skeleton mesh attached to go.
        /// </summary>
        /// <param name="go">
        /// Target GameObject
        /// </param>
        /// <param name="bm">
        /// FOB mesh description
        /// </param>
        /// <param name="skinBlock">
        /// FOB skeleton description
        /// </param>
        static void CreateVisualObjectSkinBindMesh(GameObject go, MeshBlock bm, SkinBindingBlock skinBlock, bool makeNonReadable = false)
        {
            // Bind poses come from the skin block and bone weights from the mesh block, matched by
            // index.
            Vector3[] verts = bm.vertexArray;
            Vector3[] normals = bm.normalArray;
            Vector2[] uv = bm.uvArray;
            Vector2[] uv2 = bm.uv2Array;
            int[] tris = bm.tris;
            Matrix4x4[] bindPoses = skinBlock.bonePoses;
            BoneWeight[] boneWeights = bm.boneWeightArray;

            Mesh mesh = new Mesh();
            mesh.name = bm.m_resourceName;
            mesh.MarkDynamic();
            mesh.Clear();
            mesh.vertices = verts;
            mesh.uv = uv;
            mesh.uv2 = uv2;
            mesh.normals = normals;
            mesh.triangles = tris;
            mesh.bindposes = bindPoses;
            mesh.boneWeights = boneWeights;
            // Tangents are computed and bounds recalculated before UploadMeshData, because with
            // makeNonReadable the mesh data can no longer be read afterwards.
            MeshHelper.calculateMeshTangents(mesh);
            mesh.RecalculateBounds();
            mesh.UploadMeshData(makeNonReadable);

            // updateWhenOffscreen makes Unity recompute bounds every frame. Shadows are off in
            // both directions. The renderer's bones are not set here; the bone names and poses go
            // to SkinBindComponent instead.
            SkinnedMeshRenderer render = go.AddComponent<SkinnedMeshRenderer>();
            render.updateWhenOffscreen = true;
            render.sharedMesh = mesh;
            render.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            render.receiveShadows = false;
            SkinBindComponent skinBindComponent = go.AddComponent<SkinBindComponent>();
            skinBindComponent.boneNames = skinBlock.boneNames;
            skinBindComponent.bonePoses = skinBlock.bonePoses;
            skinBindComponent.ResetSkinBind();
        }

        void CreateVisualObjectMorphChannel(GameObject go, MorphChannelBlock mcb, MeshBlock bm, Dictionary<int, MorphChannel> morphChannels, Dictionary<string, float> morphChannelParameters)
        {
            // One MorphComponent per object, created with the first channel. Its renderer and base
            // vertices come from whatever the object and mesh block hold at that moment.
            MorphComponent morphComponent = go.GetComponent<MorphComponent>();
            if (!morphComponent)
            {
                morphComponent = go.AddComponent<MorphComponent>();
                morphComponent.Renderer = go.GetComponent<Renderer>();
                morphComponent.BaseVertices = bm.vertexArray;
            }
            // Each morph target gets one entry of the block's target array, in the same order as
            // the block's percentage array.
            var targetCount = mcb.targetArray.Length;
            var morphTargets = new MorphTarget[targetCount];
            for (var targetIndex = 0; targetIndex < targetCount; ++targetIndex)
            {
                morphTargets[targetIndex].Vertices = mcb.targetArray[targetIndex];
            }

            var morphChannel = new MorphChannel
            {
                Name = mcb.channelName,
                TargetPercentages = mcb.targetPercentageArray,
                Targets = morphTargets,
            };
            // Keyed by resource id across the whole traversal, so a repeated id replaces the
            // earlier channel in this map.
            morphChannels[mcb.m_resourceID] = morphChannel;

            morphComponent.AddMorphChannel(morphChannel);

            // Keyed by channel name: the first channel with a given name sets the initial
            // parameter value, and later channels with that name, on any object, share the entry.
            if (!morphChannelParameters.ContainsKey(morphChannel.Name))
            {
                morphChannelParameters.Add(morphChannel.Name, morphChannel.ParameterValue);
            }
        }
        /// <summary>
        /// Materials are reused by name, ignoring case, across the root's whole material list. Each
        /// material block still gets its own MaterialComponent, which records the component, the
        /// material, and its _Color and _MainTex at this point.
        /// </summary>
        void CreateVisualObjectMaterial(SolvavoRootComponent solvavoComponent, GameObject go, MaterialBlock matblock, List<Material> materials, List<Texture2D> textures, Dictionary<TextureFormat, string> replacementShaders, Dictionary<string, TextureDecoder> decompressedTextures)
        {
            Material newMaterial = materials.Find(mat => string.Equals(mat.name, matblock.m_resourceName, StringComparison.OrdinalIgnoreCase));
            if (null == newMaterial)
            {
                newMaterial = CreateMaterial(solvavoComponent, matblock, replacementShaders, decompressedTextures, textures);
                materials.Add(newMaterial);
            }
            MaterialComponent materialComponent = go.AddComponent<MaterialComponent>();
            materialComponent.MaterialName = newMaterial.name;
            materialComponent.SolvavoComponent = solvavoComponent;
            materialComponent.Material = newMaterial;
            materialComponent.MaterialBaseColor = newMaterial.GetColor("_Color");
            materialComponent.MaterialBaseTexture = (Texture2D)newMaterial.GetTexture("_MainTex");

            // The render queue comes from the text after the first "layer_", ignoring case:
            // Hair_layer_3000 gives 3000. A suffix that is not a number, such as layer_top, fails
            // TryParse and sets the queue to 0. Because materials are shared, the queue applies to
            // every object using this material.
            if (newMaterial.name.ToLower().Contains("layer_"))
            {
                string queueString = newMaterial.name.Substring(newMaterial.name.ToLower().IndexOf("layer_") + 6);
                int queueNumber = 0;
                int.TryParse(queueString, out queueNumber);
                newMaterial.renderQueue = queueNumber;
                materialComponent.RenderQueue = queueNumber;
            }

            SkinnedMeshRenderer skinnedMeshRenderer;
            MeshRenderer meshRenderer;
            // A skinned renderer takes precedence over a mesh renderer; with neither, the material
            // is only recorded on the component.
            if (skinnedMeshRenderer = go.GetComponent<SkinnedMeshRenderer>())
            {
                skinnedMeshRenderer.sharedMaterial = newMaterial;
            }
            else if (meshRenderer = go.GetComponent<MeshRenderer>())
            {
                meshRenderer.sharedMaterial = newMaterial;
            }
        }

        /// <summary>
        /// Picks a replacement shader first and falls back to the name-based choice. It then
        /// applies the category setup (hair, eye, skin or limbs, face), assigns the texture table,
        /// then the first blend-tree bitmap, then a single-texture fallback. numTexturesAssigned
        /// counts texture assignments only so the fallback can tell whether anything was assigned.
        /// </summary>
        private static Material CreateMaterial(SolvavoRootComponent solvavoComponent, MaterialBlock matblock, Dictionary<TextureFormat, string> replacementShaders, Dictionary<string, TextureDecoder> decompressedTextures, List<Texture2D> textures)
        {
            // Shader.Find returns null for an unknown name, so a replacement that cannot be found
            // falls through to GetMaterialShader.
            var shader = GetReplacementShader(matblock, replacementShaders) ?? GetMaterialShader(matblock);
            Material newMaterial = new Material(shader);

            // The keyword is enabled for every material, whether or not a normal map is assigned
            // later.
            newMaterial.EnableKeyword("_NORMALMAP");

            if (newMaterial.HasProperty("_Glossiness"))
                newMaterial.SetFloat("_Glossiness", 0.0f); // This will favor diffuse lighting over specular 

            newMaterial.name = matblock.m_resourceName;

            int numTexturesAssigned = 0;

            // Matches any shader whose name contains this text, including the lightmapped or
            // replacement shaders if their names do.
            if (shader.name.Contains("Diffuse TwoSided"))
            {
                if (newMaterial.HasProperty("_Cutoff"))
                {
                    newMaterial.SetFloat("_Cutoff", .5f);
                    newMaterial.SetFloat("_Cutoff", .25f);
                }
            }

            // The categories are exclusive and checked in order hair, eye, skin or limbs, face;
            // the order matters only if a name matches more than one.
            if (IsHairShader(matblock))
            {
                if (newMaterial.HasProperty("_AlphaTestRef"))
                {
                    newMaterial.SetFloat("_AlphaTestRef", 0.95f);
                }
                else if (newMaterial.HasProperty("_Cutoff"))
                {
                    newMaterial.SetFloat("_Cutoff", .5f);
                    newMaterial.SetFloat("_Cutoff", .25f);
                }
            }
            else if (IsEyeShader(matblock))
            {
                // Add pupil texture
                var eyeTexturePath = FileNameExtensionMethods.GetPathWithoutImageExtension("eye_map.png");
                // The masked slot for this property is _PupilAlpha, filled only when the shader
                // has it. Eye materials always raise the counter here, so they never use the
                // single-texture fallback.
                var propertyName = "_PupilTex";
                Texture2D eyeTexture = solvavoComponent.CreateTexture(eyeTexturePath, decompressedTextures, TextureWrapMode.Clamp);
                numTexturesAssigned++;
                newMaterial.SetTexture(propertyName, eyeTexture);

                string maskedPropertyName = GetMaskedPropertyName(propertyName);
                if (newMaterial.HasProperty(maskedPropertyName))
                {
                    Texture2D maskedTexture = solvavoComponent.CreateTexture(eyeTexturePath, decompressedTextures, TextureWrapMode.Clamp, 1, false, string.Format("{0}Alpha", eyeTexturePath));
                    if (maskedTexture)
                    {
                        numTexturesAssigned++;
                        newMaterial.SetTexture(maskedPropertyName, maskedTexture);
                    }
                }

                // These are for Only_for_Character_Base.fob, which uses a contact lens shader
                if (newMaterial.HasProperty("_ContactLensTex"))
                {
                    // Both contact lens slots get the shared transparent texture when the shader
                    // has them.
                    newMaterial.SetTexture("_ContactLensTex", GetDefaultTransparent());
                }
                if (newMaterial.HasProperty("_ContactLensAlpha"))
                {
                    newMaterial.SetTexture("_ContactLensAlpha", GetDefaultTransparent());
                }
            }
            else if (IsSkinShader(matblock) || IsUpperLimbsShader(matblock) || IsLowerLimbsShader(matblock))
            {
                // Skin colour
                newMaterial.color = new Color(0xff / 255f, 0xba / 255f, 0x96 / 255f);

                // The skin colour is (1, 0.729, 0.588), since 0xba/255 is about 0.729 and 0x96/255
                // is about 0.588. Each of the three branches loads the texture named after the
                // material plus "_NM", for example body_NM, and passes it through
                // CreateEditorBumpMap, which returns a new texture.
                if (IsSkinShader(matblock))
                {
                    Texture2D normalMap = solvavoComponent.CreateTexture(newMaterial.name + "_NM", decompressedTextures, wrapMode: TextureWrapMode.Clamp);
                    if (normalMap != null)
                    {
                        normalMap = CreateEditorBumpMap(normalMap);
                        newMaterial.SetTexture("_BumpMap", normalMap);
                        newMaterial.EnableKeyword("_NORMALMAP");
                    }
                }
                else if (IsUpperLimbsShader(matblock))
                {
                    Texture2D normalMap = solvavoComponent.CreateTexture(newMaterial.name + "_NM", decompressedTextures, wrapMode: TextureWrapMode.Clamp);
                    if (normalMap != null)
                    {
                        normalMap = CreateEditorBumpMap(normalMap);
                        newMaterial.SetTexture("_BumpMap", normalMap);
                        newMaterial.EnableKeyword("_NORMALMAP");
                    }
                }
                else if (IsLowerLimbsShader(matblock))
                {
                    Texture2D normalMap = solvavoComponent.CreateTexture(newMaterial.name + "_NM", decompressedTextures, wrapMode: TextureWrapMode.Clamp);
                    if (normalMap != null)
                    {
                        normalMap = CreateEditorBumpMap(normalMap);
                        newMaterial.SetTexture("_BumpMap", normalMap);
                        newMaterial.EnableKeyword("_NORMALMAP");
                    }
                }
            }
            else if (IsFaceShader(matblock))
            {
                // Skin colour
                newMaterial.color = new Color(0xff / 255f, 0xba / 255f, 0x96 / 255f);

                // The face uses the same skin colour and the same "_NM" normal map lookup as the
                // body and limbs.
                Texture2D normalMap = solvavoComponent.CreateTexture(newMaterial.name + "_NM", decompressedTextures, wrapMode: TextureWrapMode.Clamp);
                if (normalMap != null)
                {
                    normalMap = CreateEditorBumpMap(normalMap);
                    newMaterial.SetTexture("_BumpMap", normalMap);
                    newMaterial.EnableKeyword("_NORMALMAP");
                }
            }

            // Assign all textures
            {
                int i = 0;
                // i counts the entries, so textureParams are matched by position in the table, not
                // by key. Keys 1 and 100 both go to _MainTex, and whichever comes later overwrites
                // the other. Key 5 goes to the first emission or lightmap slot the shader has. Any
                // other key is skipped but still advances i.
                foreach (KeyValuePair<byte, string> pair in matblock.textureFileNames)
                {
                    string propertyName = string.Empty;

                    if (pair.Key == 1)
                    {
                        propertyName = "_MainTex";
                    }
                    else if (pair.Key == 100) // every shader I've got has _MainTex for the Diffuse channel
                    {
                        propertyName = "_MainTex";
                    }
                    else if (pair.Key == 5) // Emission ( Self Illumination )
                    {
                        if (newMaterial.HasProperty("_EmissionMap"))
                        {
                            propertyName = "_EmissionMap";
                        }
                        else if (newMaterial.HasProperty("unity_Lightmap"))
                        {
                            propertyName = "unity_Lightmap";
                        }
                        else if (newMaterial.HasProperty("_LightMap"))
                        {
                            propertyName = "_LightMap";
                        }
                    }

                    // An empty property name means the key has no slot in this shader, so that
                    // texture is not loaded.
                    if (!string.IsNullOrEmpty(propertyName))
                    {
                        Vector2 scale = Vector2.one;
                        Vector2 offset = Vector2.zero;
                        TextureWrapMode textureWrapMode = TextureWrapMode.Clamp;
                        // With no matching parameter entry the defaults hold: scale (1, 1), offset
                        // (0, 0) and Clamp. A scale above 1 on either axis forces Repeat whatever
                        // the stored wrap mode is.
                        if (matblock.textureParams.Length > i)
                        {
                            TextureParameter tp = matblock.textureParams[i];
                            scale = tp.uvScale;
                            offset = tp.uvOffset;
                            if (scale.x > 1 || scale.y > 1)
                            {
                                textureWrapMode = TextureWrapMode.Repeat;
                            }
                            else
                            {
                                textureWrapMode = tp.wrapMode;
                            }
                        }
                        // The offset is negated and multiplied by the scale. For example, uvScale
                        // (2, 1) with uvOffset (0.25, 0) gives an offset of (-0.5, 0) and Repeat
                        // wrapping.
                        offset = Vector2.Scale(-offset, scale);

                        var textureFileName = pair.Value;
                        Texture2D newTexture = solvavoComponent.CreateTexture(textureFileName, decompressedTextures, textureWrapMode);
                        numTexturesAssigned++;
                        newMaterial.SetTexture(propertyName, newTexture);
                        newMaterial.SetTextureOffset(propertyName, offset);
                        newMaterial.SetTextureScale(propertyName, scale);

                        string maskedPropertyName = GetMaskedPropertyName(propertyName);
                        // Only names that change get a mask. _MainTex maps to _Alpha, while
                        // _EmissionMap and unity_Lightmap contain no "Tex" and stay the same, so
                        // they are skipped.
                        if (maskedPropertyName != propertyName && newMaterial.HasProperty(maskedPropertyName))
                        {
                            Texture2D maskedTexture = solvavoComponent.CreateTexture(textureFileName, decompressedTextures, textureWrapMode, 1, false, string.Format("{0}Alpha", textureFileName));

                            if (maskedTexture)
                            {
                                numTexturesAssigned++;
                                newMaterial.SetTexture(maskedPropertyName, maskedTexture);
                                newMaterial.SetTextureOffset(maskedPropertyName, offset);
                                newMaterial.SetTextureScale(maskedPropertyName, scale);
                            }
                        }
                    }

                    i++;
                }

                // Assign all faulty blend tree textures
                {
                    // Only the first blend tree and its first bitmap node are used. That texture
                    // always goes to _MainTex and replaces any _MainTex assigned from the table
                    // above.
                    BitmapNode bitmapNode = null;
                    if (matblock.blendTrees != null && matblock.blendTrees.Length > 0)
                    {
                        bitmapNode = (BitmapNode)matblock.blendTrees[0].FindNodeByFirstMatchType(BlendNodeType.bitmap);

                        if (bitmapNode != null)
                        {
                            var propertyName = "_MainTex";
                            var textureFileName = bitmapNode.FileName;
                            Texture2D mainTexture = solvavoComponent.CreateTexture(textureFileName, decompressedTextures, TextureWrapMode.Clamp);
                            numTexturesAssigned++;
                            newMaterial.SetTexture(propertyName, mainTexture);

                            propertyName = GetMaskedPropertyName(propertyName);

                            if (newMaterial.HasProperty(propertyName))
                            {
                                Texture2D maskedTexture = solvavoComponent.CreateTexture(textureFileName, decompressedTextures, TextureWrapMode.Clamp, 1, false, string.Format("{0}Alpha", textureFileName));
                                if (maskedTexture)
                                {
                                    numTexturesAssigned++;
                                    newMaterial.SetTexture(propertyName, maskedTexture);
                                }
                                else if (textureFileName == "eyelash1_256")
                                {
                                    // When no masked texture is found for this exact file name,
                                    // the plain texture fills the alpha slot instead; that
                                    // assignment is not counted.
                                    maskedTexture = solvavoComponent.CreateTexture(textureFileName, decompressedTextures, TextureWrapMode.Clamp);
                                    newMaterial.SetTexture(propertyName, maskedTexture);
                                }
                            }
                        }
                    }

                    // Runs only when nothing was assigned and exactly one decoded texture exists.
                    // With IgnoreTexture set the dictionary is null, so the fallback is off.
                    if (numTexturesAssigned == 0 && decompressedTextures != null && decompressedTextures.Count == 1)
                    {
                        // If there's ONLY one texture, assign it to diffuse.
                        var propertyName = "_MainTex";
                        // With a single entry, its key is the one texture name available.
                        string textureFileName = decompressedTextures.ElementAt(0).Key;
                        Texture2D mainTexture = solvavoComponent.CreateTexture(textureFileName, decompressedTextures, TextureWrapMode.Clamp);
                        numTexturesAssigned++;
                        newMaterial.SetTexture(propertyName, mainTexture);

                        propertyName = GetMaskedPropertyName(propertyName);

                        if (newMaterial.HasProperty(propertyName))
                        {                               
                            // Unlike the other masked lookups, this call passes true for the fifth
                            // argument.
                            Texture2D maskedTexture = solvavoComponent.CreateTexture(textureFileName, decompressedTextures, TextureWrapMode.Clamp, 1, true, string.Format("{0}Alpha", textureFileName));
                            if (maskedTexture)
                            {
                                numTexturesAssigned++;
                                newMaterial.SetTexture(propertyName, maskedTexture);
                            }
                        }
                    }
                    return newMaterial;
                }
            }
        }

        /// <summary>
        /// Find the replacement shader for a material.
        /// </summary>
        /// <param name="matblock">
        /// FOB material description
        /// </param>
        /// <param name="replacementShaders">
        /// Mapping texture color formats to prefered replacement shader names 
        /// </param>
        /// <returns>
        /// The replacement shader if there is one.
        /// </returns>
        private static Shader GetReplacementShader(MaterialBlock matblock, Dictionary<TextureFormat, string> replacementShaders)
        {
            // A material whose texture table has key 100 uses the RGBA32 entry, or ARGB32 if that
            // is absent; any other material uses RGB24. A missing entry logs a warning and returns
            // null, and a null map returns null without a warning.
            Shader replacementShader = null;
            if (replacementShaders != null)
            {
                string shaderName;
                if (matblock.textureFileNames.ContainsKey(100))
                {
                    if (replacementShaders.TryGetValue(TextureFormat.RGBA32, out shaderName) || replacementShaders.TryGetValue(TextureFormat.ARGB32, out shaderName))
                    {
                        replacementShader = Shader.Find(shaderName);
                    }
                    else
                    {
                        EvdaFenDebugTrace.TaggedWarning(typeof(Solvavo.SolvavoLoader).Name, "No replacement shader defined for transparent material");
                    }
                }
                // there's no transparency map
                else if (replacementShaders.TryGetValue(TextureFormat.RGB24, out shaderName))
                {
                    replacementShader = Shader.Find(shaderName);
                }
                else
                {
                    EvdaFenDebugTrace.TaggedWarning(typeof(Solvavo.SolvavoLoader).Name, "No replacement shader defined for opaque material");

                }
            }
            // Null here means CreateMaterial picks the shader by material name instead.
            return replacementShader;
        }

        /// <summary>
        /// Pick the shader for a material.
        /// </summary>
        /// <param name="matblock">
        /// FOB material description
        /// </param>
        /// <param name="overrideShaderName">
        /// Shader name to use when the material has no self illumination map
        /// </param>
        /// <returns>
        /// The shader to use for rendering the mesh
        /// </returns>
        private static Shader GetMaterialShader(MaterialBlock matblock, string overrideShaderName = null)
        {
            // Key 5 in the texture table takes precedence over everything, including an override
            // name. After that come the override and then the name categories in order, with
            // DefaultShader when nothing matches.
            var shaderName = string.Empty;
            if (matblock.textureFileNames.ContainsKey(5))
            {
                shaderName = "Legacy Shaders/Lightmapped/Diffuse";
            }
            else if (!string.IsNullOrEmpty(overrideShaderName))
            {
                shaderName = overrideShaderName;
            }
            else if (IsHairShader(matblock))
            {
                shaderName = SolvavoLoader.DefaultHairShader;
            }
            else if (IsFaceShader(matblock))
            {
                shaderName = SolvavoLoader.DefaultFaceShader;
            }
            else if (IsSkinShader(matblock))
            {
                shaderName = SolvavoLoader.DefaultSkinShader;
            }
            else if (IsUpperLimbsShader(matblock))
            {
                shaderName = SolvavoLoader.DefaultUpperLimbsShader;
            }
            else if (IsLowerLimbsShader(matblock))
            {
                shaderName = SolvavoLoader.DefaultLowerLimbsShader;
            }
            else if (IsEyeShader(matblock))
            {
                shaderName = SolvavoLoader.DefaultEyeShader;
            }
            else if (IsEyeLashShader(matblock))
            {
                shaderName = SolvavoLoader.DefaultEyeLashShader;
            }
            else if (IsToothShader(matblock))
            {
                shaderName = "Diffuse";
            }
            else
            {
                shaderName = SolvavoLoader.DefaultShader;
            }
            return SolvavoLoader.GetOrCreateShader(shaderName);
        }

        #region Material Categorization

        /// <summary>
        /// Looks for "hair" anywhere in the lower-case name, rejecting only a match preceded by
        /// 'c'. Only the first occurrence is checked: Hair_01 gives true, while chair_hair finds
        /// "hair" at index 1 after 'c' and gives false.
        /// </summary>
        private static bool IsHairShader(MaterialBlock matblock)
        {
            string matName = matblock.m_resourceName.ToLowerInvariant();
            int index = matName.IndexOf("hair");
            if (index < 0)
            {
                return false;
            }

            if (index > 0)
            {
                char precedingChar = matName[index - 1];
                if (precedingChar == 'c')
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Exact name matches, ignoring case; the same holds for the category checks below.
        /// </summary>
        private static bool IsFaceShader(MaterialBlock matblock)
        {
            return matblock.m_resourceName.Equals("head_Material", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Any of these five names counts as upper limbs, so they share the limbs shader and the
        /// "_NM" normal map path.
        /// </summary>
        private static bool IsUpperLimbsShader(MaterialBlock matblock)
        {
            return matblock.m_resourceName.Equals("UpperLimbs", StringComparison.OrdinalIgnoreCase)
                || matblock.m_resourceName.Equals("arm_L", StringComparison.OrdinalIgnoreCase)
                || matblock.m_resourceName.Equals("arm_R", StringComparison.OrdinalIgnoreCase)
                || matblock.m_resourceName.Equals("hand_L", StringComparison.OrdinalIgnoreCase)
                || matblock.m_resourceName.Equals("hand_R", StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Any of these five names counts as lower limbs, handled like the upper limbs but with
        /// their own default shader.
        /// </summary>
        private static bool IsLowerLimbsShader(MaterialBlock matblock)
        {
            return matblock.m_resourceName.Equals("LowerLimbs", StringComparison.OrdinalIgnoreCase)
                || matblock.m_resourceName.Equals("leg_L", StringComparison.OrdinalIgnoreCase)
                || matblock.m_resourceName.Equals("leg_R", StringComparison.OrdinalIgnoreCase)
                || matblock.m_resourceName.Equals("foot_L", StringComparison.OrdinalIgnoreCase)
                || matblock.m_resourceName.Equals("foot_R", StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsSkinShader(MaterialBlock matblock)
        {
            return matblock.m_resourceName.Equals("body", StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsEyeShader(MaterialBlock matblock)
        {
            return matblock.m_resourceName.Equals("eye_color_L", StringComparison.OrdinalIgnoreCase)
                || matblock.m_resourceName.Equals("eye_color_R", StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsEyeLashShader(MaterialBlock matblock)
        {
            return matblock.m_resourceName.Equals("eye_lash", StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsToothShader(MaterialBlock matblock)
        {
            return matblock.m_resourceName.Equals("tooth", StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        /// <summary>
        /// _MainTex maps to _Alpha. Any other name has every "Tex" replaced by "Alpha", so
        /// _PupilTex becomes _PupilAlpha, and a name without "Tex" comes back unchanged.
        /// </summary>
        public static string GetMaskedPropertyName(string propertyName)
        {
            var maskedPropertyName = propertyName == "_MainTex" ? "_Alpha" : propertyName.Replace("Tex", "Alpha");
            return maskedPropertyName;
        }
    }
}
