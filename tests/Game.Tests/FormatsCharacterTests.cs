// Solvavo bundles written here (definition XML, FOB files, textures in a zip) load through
// SolvavoLoader into engine objects; a character is assembled from them and an equipable asset is put on and
// taken off through EquipableAssetController.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using EvdaFen.CharacterSystem;
using EvdaFen.Imaging;
using EvdaFen.IO;
using EvdaFen.Solvavo;
using EvdaFen.Threading;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// A minimal equipable asset whose conflict and conflicted layer lists are both the same Layers
    /// array, so two items sharing a layer id clash whichever is added second; only
    /// AppLibrary3DAssetId tells instances apart in the test.
    /// </summary>
    public class TestEquipable : IEquipableAsset
    {
        public int AppLibrary3DAssetId { get; set; }
        /// <summary>
        /// Defaults to an empty array so both layer queries return an empty sequence rather than
        /// null when no layers are given.
        /// </summary>
        public int[] Layers = new int[0];
        public string AssetType { get { return "solvavo"; } }
        public string JsonData { get { return null; } }
        public string JsonType { get { return null; } }
        public int AppLibraryJsonAssetId { get { return 0; } }
        public int AppLibrary3DTextureId { get { return 0; } }
        public int AppLibrary3DTemplateId { get { return 0; } }
        public IEnumerable<int> GetConflictLayerIds() { return Layers; }
        public IEnumerable<int> GetConflictedLayerIds() { return Layers; }
        public bool IsSolvavoAsset { get { return true; } }
        public bool IsJsonAsset { get { return false; } }
    }

    public class FormatsCharacterTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance per test, so this setup runs before each test: the engine
        /// host is reset, the dispatcher is created before its main thread is set to the test
        /// thread, and file requests are wired to storage paths.
        /// </summary>
        public FormatsCharacterTests()
        {
            EngineHost.Reset();
            UIThreadDispatcher.Instantiate();
            UIThreadDispatcher.MainThread = Thread.CurrentThread;
            FileRequestManager.Instantiate(StoragePath.Instantiate(), PlatformFileUtilities.Instantiate());
        }

        /// <summary>
        /// Clears the main-thread reference the constructor set.
        /// </summary>
        public void Dispose() { UIThreadDispatcher.MainThread = null; }

        /// <summary>
        /// Writes a zip bundle under the streaming assets path with one entry per (name, bytes)
        /// pair; the folder is created first and an old file is deleted because
        /// ZipArchiveMode.Create on an existing path throws.
        /// </summary>
        static void WriteBundle(string name, params (string entry, byte[] data)[] entries)
        {
            string path = StoragePath.Instance.GetStreamingAssetsPath(name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            if (File.Exists(path)) File.Delete(path);
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
                foreach (var (entry, data) in entries)
                    using (var s = zip.CreateEntry(entry).Open()) s.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Encoding.GetBytes adds no byte order mark, so the entry starts directly with the XML
        /// text.
        /// </summary>
        static byte[] Xml(string text) { return Encoding.UTF8.GetBytes(text); }

        [Fact]
        public void CharacterIsAssembledAndAnEquipableAssetGoesOnAndOff()
        {
            // The body has three bones; the head definition names "Bip01 Head" as its parent node,
            // which the assertions below check the head gets attached to.
            WriteBundle(Character.FemaleBodyTemplateFileName,
                ("body.act", Xml("<asset display=\"Body\"/>")),
                ("body.fob", FobWriter.Character(2, bones: new[] { "Bip01", "Bip01 Spine", "Bip01 Head" })));
            WriteBundle(Character.FemaleHeadTemplateFileName,
                ("head.act", Xml("<asset display=\"Head\" parentNode=\"Bip01 Head\"/>")),
                ("head.fob", FobWriter.Character(2, bones: new[] { "Bip01 Head", "Bip01 HeadNub" }, visual: "Face")));
            // Both clothing bundles hang off "Bip01 Spine", so either one ends up parented to that
            // body bone.
            foreach (var name in new[] { "top", "dress" })
                WriteBundle(name + ".solvavo",
                    (name + ".act", Xml("<asset display=\"" + name + "\" parentNode=\"Bip01 Spine\"/>")),
                    (name + ".fob", FobWriter.Character(2, bones: new[] { "Bip01", "Bip01 Spine" }, visual: name)));

            var character = new GameObject("avatar").AddComponent<Character>();
            Character loadedCharacter = null;
            // The callback only records the character; RunFrames(2) pumps engine frames so the
            // load can finish before the assertions.
            character.LoadFemale(false, c => loadedCharacter = c);
            EngineHost.RunFrames(2);

            Assert.Same(character, loadedCharacter);
            Assert.True(character.CharacterLoaded);
            // The head root's parent must be the body's own "Bip01 Head" transform, while the body
            // root sits directly under the character.
            Transform headBone = character.Body.SolvavoComponent.Bones["Bip01 Head"];
            Assert.Same(headBone, character.Head.SolvavoTransform.parent);
            Assert.Same(character.transform, character.Body.SolvavoTransform.parent);
            // Activated before equipping so the later activeInHierarchy checks can pass.
            character.SetActive(true);

            var controller = new EquipableAssetController();
            var top = new TestEquipable { AppLibrary3DAssetId = 1, Layers = new[] { 10 } };
            var dress = new TestEquipable { AppLibrary3DAssetId = 2, Layers = new[] { 10, 11 } };
            // Maps each asset id to the loader it was equipped with, so removal unloads exactly
            // that loader.
            var loaders = new Dictionary<int, SolvavoLoader>();
            // Plays a change set onto the character: removals first, then equips; id 1 loads
            // top.solvavo and any other id loads dress.solvavo.
            Action<EquipableAssetController.AssetChanges> apply = changes =>
            {
                // Removing the dictionary entry keeps loaders in step with what is equipped, which
                // the final Assert.Empty relies on.
                foreach (IEquipableAsset asset in changes.AssetsToRemove) { character.Unload(loaders[asset.AppLibrary3DAssetId]); loaders.Remove(asset.AppLibrary3DAssetId); }
                foreach (IEquipableAsset asset in changes.AssetsToEquip)
                {
                    var loader = character.LoadItem(asset.AppLibrary3DAssetId == 1 ? "top.solvavo" : "dress.solvavo", null);
                    character.Apply(loader);
                    loaders[asset.AppLibrary3DAssetId] = loader;
                }
            };

            // Nothing is equipped yet, so only the top is loaded and applied.
            apply(controller.AddAssets(top));
            GameObject topObject = loaders[1].SolvavoGameObject;
            Assert.True(topObject.activeInHierarchy);
            Assert.Same(character.Body.SolvavoComponent.Bones["Bip01 Spine"], topObject.transform.parent);

            // The dress uses layers 10 and 11 and the top uses 10, so adding the dress yields a
            // change set that removes the top.
            EquipableAssetController.AssetChanges swap = controller.AddAssets(dress);
            Assert.Equal(new IEquipableAsset[] { top }, swap.AssetsToRemove);
            apply(swap);
            // A frame passes so the unload can take effect; Unity's overloaded == reports a
            // destroyed object as null, hence the comparison instead of Assert.Null.
            EngineHost.RunFrame(0.1f);
            Assert.True(topObject == null);
            Assert.Equal(new IEquipableAsset[] { dress }, controller.EquippedAssets);
            Assert.True(loaders[2].SolvavoGameObject.activeInHierarchy);

            // An animation-only bundle with no definition entry, holding one rotation.
            WriteBundle("idle.solvavo", ("idle.fob", FobWriter.Animation(2, Quaternion.Euler(0, 30, 0))));
            var idle = character.LoadItem("idle.solvavo", null);
            Assert.True(idle.HasAnimations);
            character.AddAnimation(idle);
            Assert.Equal(1, character.ApplyAnimation(idle, Character.AnimLayers.All));
            // Length is compared to three decimal places.
            Assert.Equal(1f, character.GetAnimationLength(Character.AnimLayers.All), 3);
            EngineHost.RunFrames(3);

            // Removing the last item must leave both the controller and the loader map empty.
            apply(controller.RemoveAssets(dress));
            EngineHost.RunFrame(0.1f);
            Assert.Empty(controller.EquippedAssets);
            Assert.Empty(loaders);
        }

        [Fact]
        public void SolvavoBundleLoadsIntoBonesMeshMaterialMorphAndSkin()
        {
            // One definition with a color customization for the "Skin" material, one FOB, and a
            // 4x4 texture whose entry name minus its extension becomes the texture key "skin".
            WriteBundle("body.solvavo",
                ("asset.act", Xml("<asset display=\"Body\" parentNode=\"\"><Color mtl=\"Skin\" field=\"diffuse\" value=\"255,0,0\"/></asset>")),
                ("body.fob", FobWriter.Character(2)),
                ("skin.png", FormatsTests.Png(4, 4, true)));

            var loader = new SolvavoLoader("body.solvavo");
            SolvavoLoader loaded = null;
            Assert.True(loader.Load(l => loaded = l));

            Assert.Same(loader, loaded);
            GameObject root = loader.SolvavoGameObject;
            Assert.NotNull(root);
            Assert.Equal("Body", loader.AssetDefinition.DisplayObject);
            byte[] fob = FobWriter.Character(2);
            // A FOB cut to half its length: Load still returns true, but no FOB loader and no root
            // object come out of it.
            WriteBundle("broken.solvavo", ("broken.fob", fob.Take(fob.Length / 2).ToArray()));
            var broken = new SolvavoLoader("broken.solvavo");
            Assert.True(broken.Load());
            Assert.Empty(broken.FobLoaders);
            Assert.Null(broken.SolvavoGameObject);

            // Preload runs on a bundle object separate from the loader above and reads the same
            // file.
            var bundle = new SolvavoBundle("body.solvavo") { DefaultTextures = true };
            bundle.Preload();
            Assert.Equal(("body.fob", 4), (bundle.FobLoaders.Single().Filename, bundle.FobLoaders.Single().meshBlockMap.Keys.Single()));
            Assert.Equal(4, bundle.DecompressedTextures["skin"].Width);
            string failed = null;
            // On failure Preload hands back the bundle name through the callback.
            new SolvavoBundle("broken.solvavo").Preload(id => failed = id);
            Assert.Equal("broken.solvavo", failed);
            Assert.Equal(new[] { "Bip01", "Bip01 Spine" }, loader.SolvavoComponent.Bones.Keys.OrderBy(k => k));
            Transform body = root.transform.Find("Body");
            var skinned = body.GetComponent<SkinnedMeshRenderer>();
            Assert.Equal(new[] { Vector3.zero, Vector3.right, Vector3.up }, skinned.sharedMesh.vertices);
            // Skip(1) drops the first bone so only the remaining bone list is compared.
            Assert.Equal(new[] { "Bip01 Spine" }, skinned.bones.Skip(1).Select(b => b.name));
            Assert.Equal("Skin", skinned.sharedMaterial.name);
            var skinTexture = (Texture2D)skinned.sharedMaterial.mainTexture;
            // GetPixels32 is row-major, so index 3*4+1 is row 3, column 1 of the 4-wide texture;
            // expecting source pixel (1,0) there means rows come out in reverse order.
            Assert.Equal(FormatsTests.Pixel(1, 0, true), skinTexture.GetPixels32()[3 * 4 + 1]);
            Assert.Equal(new[] { "Belly" }, body.GetComponent<MorphComponent>().MorphChannels.Keys);
            Assert.NotNull(body.GetComponent<SkinBindComponent>());
        }

        // Undoing a material customizer puts back what applying it replaced: a tattoo texture on the
        // operation path (its texture made for the item is released) and an eye color on the old path.
        [Fact]
        public void UndoingAMaterialCustomizerPutsBackTheTextureAndColorItReplaced()
        {
            var root = new GameObject("head").AddComponent<SolvavoRootComponent>();
            var skin = root.gameObject.AddComponent<MaterialComponent>();
            skin.MaterialName = "head_Material";
            skin.SolvavoComponent = root;
            skin.Material = new Material(null) { name = "head_Material" };
            var before = new Texture2D(2, 2);
            // This texture is what undoing the customizer must put back.
            skin.Material.SetTexture("_TattooTex1", before);
            var stream = new MemoryStream(FormatsTests.Png(4, 4, true));
            TextureDecoder decoder = TextureDecoder.Create(stream);
            // The texture is decoded before the customizer holds it, so applying needs no further
            // decoding.
            decoder.Decode(stream, null);
            var tattoo = new MaterialCustomizer { AssetId = "7" };
            tattoo.DecompressedTextures["rose"] = decoder;
            // One texture operation targeting the first tattoo slot of head_Material, with "rose"
            // naming the decoded texture.
            tattoo.AddItem(new MaterialCustomItem { operation = "Tex", matName = "head_Material", type = "Texture", target = "tattoo.tattoo1_bitmap", parameter = "filename", value = "rose" });

            skin.Apply(tattoo);
            // The created texture is named from the customizer AssetId and the texture key, "7"
            // and "rose" giving "7:rose".
            Assert.Equal("7:rose", skin.Material.GetTexture("_TattooTex1").name);
            // Passing true undoes the customizer instead of applying it.
            skin.Apply(tattoo, true);
            Assert.Same(before, skin.Material.GetTexture("_TattooTex1"));
            // After undo the root must no longer list the texture it made for this item; the t &&
            // guard skips destroyed entries.
            Assert.DoesNotContain(root.Textures, t => t && t.name == "7:rose");

            var eye = root.gameObject.AddComponent<MaterialComponent>();
            eye.MaterialName = "eye_color_L";
            // This component gets no root reference, unlike the skin above; the eye color must
            // still apply and undo to the exact starting color.
            eye.Material = new Material(null) { name = "eye_color_L", color = new Color(0.25f, 0.5f, 0.75f, 1f) };
            var eyeColor = new MaterialCustomizer().AddEyeColor(Color.green);
            eye.Apply(eyeColor);
            Assert.Equal(Color.green, eye.Material.color);
            eye.Apply(eyeColor, true);
            Assert.Equal(new Color(0.25f, 0.5f, 0.75f, 1f), eye.Material.color);
        }
    }
}
