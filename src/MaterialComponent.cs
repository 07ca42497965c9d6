/*
 * Applies a MaterialCustomizer's edit records to one material, and can bake layered textures into
 * that material's main texture. Apply picks the path by material name. Names containing "eye" use
 * Apply_Old, which reads the customizer's full item list or drains its undo stack and pushes undo
 * records. All other names use Apply_New or UnApply_New, which keep only items whose matName
 * equals MaterialName and look up each handler by operation first, then by parameter. The handler
 * dictionaries are built lazily by SetupDelegates before first use. Layer operations record their
 * state in Layers, MaterialBaseColor and AltBaseTexture. RenderMaterial later draws the base and
 * each layer through a tagged TattooRenderer and sets the result as _MainTex.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EvdaFen;
using VoxelBusters.RuntimeSerialization;
using System.Linq;
using EvdaFen.Solvavo;
using EvdaFen.Imaging;


[RuntimeSerializable(typeof(MonoBehaviour), true, false)]
public class MaterialComponent : MonoBehaviour
{
    /// <summary>
    /// The values equal Unity's built-in render queue numbers, so an offset added to one of them
    /// stays inside that queue band.
    /// </summary>
    public enum RenderQueueLayer
    {
        Background = 1000,
        Geometry = 2000,
        AlphaTest = 2450,
        Transparent = 3000,
        Overlay = 4000,
    }

    /// <summary>
    /// One texture layer drawn over the base by RenderMaterial. Id is "AssetId:value" and is how
    /// undo finds the layer to remove. RenderMaterial reads pixels from the first entry of mc's
    /// DecompressedTextures, not by TextureName, and draws every layer with white in place of
    /// layerColor.
    /// </summary>
    public class BlendLayer
    {
        public MaterialCustomizer mc;
        public string Id;
        public Color layerColor;
        public string TextureName;
        public Vector2 uvTiling;
        public Vector2 uvOffset;
        public float rotDeg;

        /// <summary>
        /// One layer
        /// </summary>
        public BlendLayer()
        {
            // Together these defaults are an identity placement: white tint, tiling 1, no offset
            // and no rotation.
            layerColor = Color.white;
            uvTiling = Vector2.one;
            uvOffset = Vector2.zero;
            rotDeg = 0f;
        }
    }

    /// <summary>
    /// Compared with each item's matName to choose which customizer items touch this material.
    /// </summary>
    public string MaterialName;
    /// <summary>
    /// Builds the textures Apply_Filename assigns and releases them again on undo, by key.
    /// </summary>
    public SolvavoRootComponent SolvavoComponent;
    /// <summary>
    /// The material every handler edits. A name containing "eye" selects the old apply path and
    /// makes RenderMaterial return without drawing.
    /// </summary>
    public Material Material;

    /// <summary>
    /// Draw order matches list order. Apply operations append at the end, and undo removes the
    /// first entry whose Id matches.
    /// </summary>
    public List<BlendLayer> Layers = new List<BlendLayer>();
    /// <summary>
    /// Needed by RenderMaterial, which logs and returns at once while this is null.
    /// </summary>
    public Texture2D MaterialBaseTexture;
    /// <summary>
    /// When set, it replaces MaterialBaseTexture as the bottom layer. It is created by the Tex
    /// operation for skinhead_bitmap targets and destroyed by that operation's undo.
    /// </summary>
    public Texture2D AltBaseTexture;
    /// <summary>
    /// Set by the Color operation for Skin_Color targets. It tints the bottom layer, or goes
    /// straight to _Color when there are no layers.
    /// </summary>
    public Color MaterialBaseColor;

    /// <summary>
    /// Set true by Apply for non-eye materials and cleared at the start of RenderMaterial.
    /// </summary>
    private bool Changed = false;


    /// <summary>
    /// Written to Material.renderQueue by ApplyRenderQueue. SetRenderQueueOffset derives it from
    /// the Transparent queue.
    /// </summary>
    public int RenderQueue;


    /// <summary>
    /// Keyed by item.parameter and null until SetupDelegates runs, which each apply path checks for
    /// first.
    /// </summary>
    Dictionary<string, CustomizerDelegate> CustomizerDelegates;
    /// <summary>
    /// Keyed by item.operation and consulted before the parameter table in the new path. Lookups
    /// are case-sensitive, so "Color" and "color" reach different handlers.
    /// </summary>
    Dictionary<string, CustomizerDelegate> NewCustomizerDelegates;
    /// <summary>
    /// Holds the undo record a parameter handler filled during a Tex apply, so the matching undo
    /// can hand it back to that handler.
    /// </summary>
    Dictionary<MaterialCustomItem, MaterialCustomItem> LegacyUndoItems = new Dictionary<MaterialCustomItem, MaterialCustomItem>();

    /// <summary>
    /// The last baked texture. The next render destroys it before storing the new one.
    /// </summary>
    public Texture2D ClonedTexture;
    /// <summary>
    /// These four render settings are only passed to the TattooRenderer at the next RenderMaterial
    /// call.
    /// </summary>
    private ShaderBinaryBlend.Quality RTQuality = ShaderBinaryBlend.Quality.R512;
    private ShaderBinaryBlend.Colorbits RTColorType;
    private TextureFormat TempFormat = TextureFormat.RGB565;
    private bool CompressedFinal = false;

    /// <summary>
    /// Found by the "TattooRenderer" tag on first render and cached. Both components are read from
    /// that same object.
    /// </summary>
    GameObject _TattooRendererObject;
    TattooRenderer _TattooRenderer;
    LayerRenderer _LayerRenderer;


    void OnDestroy()
    {
        // Only logs the cloned texture's name.
        if (ClonedTexture != null)
        {
            Debug.Log("Have cloned Texture:" + ClonedTexture.name);
        }
    }

    /// <summary>
    /// Common handler signature. finalNode is the text after the last '.' in the item's target, and
    /// Undo chooses between applying and reverting. Handlers may read and write undo to carry state
    /// from an apply to its undo.
    /// </summary>
    private delegate void CustomizerDelegate(
        MaterialCustomizer mc,
        MaterialCustomItem item,
        ref MaterialCustomItem undo,
        Material UeMat,
        string finalNode,
        bool Undo);

    /// <summary>
    /// Create an editor copy/modified version of the input source texture, where the "bump" map is RED channel intensity only
    /// </summary>
    /// <param name="source">Source texture created by EvdaFen tools, suitable for a RenderTexture</param>
    /// <returns>A new texture, with bump map updated</returns>
    public static Texture2D CreateEditorBumpMap(Texture2D source)
    {
        // Texture2D(width, height) uses Unity's default RGBA32 format with mipmaps, whatever
        // format the source has.
        Texture2D result = new Texture2D(source.width, source.height);
        Color32[] origPixels = source.GetPixels32();
        for (int cnt = 0; cnt < origPixels.Length; cnt++)
        {
            // Moves red into alpha and clears red and blue, leaving green unchanged. For example,
            // pixel (200,120,50,255) becomes (0,120,0,200). Alpha has to be copied before red is
            // cleared, or it would always become 0.
            origPixels[cnt].a = origPixels[cnt].r;
            origPixels[cnt].r = 0;
            origPixels[cnt].b = 0;
        }
        result.SetPixels32(origPixels);
        // Uploads the edited pixels to the GPU copy. Without this call the result would render
        // from stale data.
        result.Apply();
        result.name = source.name + ":Editor";
        return result;
    }

    /// <summary>
    /// Changed is raised only on the non-eye path. Eye materials pass IsUndo through to the old
    /// path, which handles both directions itself.
    /// </summary>
    public void Apply(MaterialCustomizer mc, bool IsUndo = false)
    {
        if (Material.name.Contains("eye") == false)
        {
            Changed = true;

            if (!IsUndo)
            {
                Apply_New(mc);
            }

            else
            {
                UnApply_New(mc);
            }
        }
        else
        {
            Apply_Old(mc, IsUndo);
        }
    }


    public void Apply_New(MaterialCustomizer mc)
    {
        if (CustomizerDelegates == null)
        {
            SetupDelegates();
        }

        List<MaterialCustomItem> Items = new List<MaterialCustomItem>();
        // Keeps only this material's items, in customizer order.
        foreach (MaterialCustomItem item in mc.Items)
        {
            if (item.matName == MaterialName)
                Items.Add(item);
        }

        for (int cnt = 0; cnt < Items.Count; cnt++)
        {
            MaterialCustomItem item = Items[cnt];
            CustomizerDelegate blendfunc;
            // A hit on operation wins, and the parameter table is not consulted. If both tables
            // miss, TryGetValue leaves blendfunc null, and the item is skipped without a log.
            if (NewCustomizerDelegates.TryGetValue(item.operation, out blendfunc))
            {

            }
            else if (CustomizerDelegates.TryGetValue(item.parameter, out blendfunc))
            {
                
            }
            if (blendfunc != null)
            {
                string targ = item.target;
                string targetNode = string.Empty;
                // For example, target "diffuse.skinhead_bitmap" gives node "skinhead_bitmap". A
                // target with no '.' gives an empty node name.
                int idx = targ.LastIndexOf('.');
                if (idx != -1)
                {
                    targetNode = targ.Substring(idx + 1);
                }

                // Each call gets a fresh record, so any handler that reads undo.value on undo gets
                // nothing from this path. The Tex operation keeps its own records in
                // LegacyUndoItems.
                MaterialCustomItem undo = new MaterialCustomItem(); // don't care, new code doesn't use undo
                blendfunc(mc, item, ref undo, Material, targetNode, false);
            }
        }
    }


    /// <summary>
    /// Reverts the same filtered items, in the same forward order as Apply_New, with Undo set to
    /// true for each handler.
    /// </summary>
    public void UnApply_New(MaterialCustomizer mc)
    {
        if (CustomizerDelegates == null)
        {
            SetupDelegates();
        }

        List<MaterialCustomItem> Items = new List<MaterialCustomItem>();
        foreach (MaterialCustomItem item in mc.Items)
        {
            if (item.matName == MaterialName)
                Items.Add(item);
        }

        for (int cnt = 0; cnt < Items.Count; cnt++)
        {
            MaterialCustomItem item = Items[cnt];
            CustomizerDelegate blendfunc;
            if (NewCustomizerDelegates.TryGetValue(item.operation, out blendfunc))
            {
                
            }
            else if (CustomizerDelegates.TryGetValue(item.parameter, out blendfunc))
            {
                
            }
            if (blendfunc != null)
            {
                string targ = item.target;
                string targetNode = string.Empty;
                int idx = targ.LastIndexOf('.');
                if (idx != -1)
                {
                    targetNode = targ.Substring(idx + 1);
                }

                MaterialCustomItem undo = new MaterialCustomItem(); // don't care, new code doesn't use undo
                blendfunc(mc, item, ref undo, Material, targetNode, true);
            }
        }
    }
    

    public void Apply_Old(MaterialCustomizer mc, bool IsUndo = false)
    {

        if (CustomizerDelegates == null)
        {
            SetupDelegates();
        }



        // Apply takes the full item list, not only this material's items. Undo empties the undo
        // stack in pop order, newest first.
        List<MaterialCustomItem> Items = new List<MaterialCustomItem>();
        List<MaterialCustomItem> otherItems = new List<MaterialCustomItem>();
        if (!IsUndo)
        {
            Items.AddRange(mc.Items);
        }
        else
        {
            while (mc.UndoItems.Count > 0)
            {
                MaterialCustomItem item = mc.UndoItems.Pop();
                Items.Add(item);
            }
        }
        foreach (MaterialCustomItem customItem in Items)
        {
            // Sends head eyelash-colour items to the "eye_lash" material. The item is changed in
            // place, so the new matName stays in the customizer's data.
            if (customItem.matName == "head_Material" && customItem.target == ".Eyelash_Color")
            {
                customItem.matName = "eye_lash";
            }

            if (customItem.matName == MaterialName)
            {
                CustomizerDelegate blendfunc;
                if (CustomizerDelegates.TryGetValue(customItem.parameter, out blendfunc))
                {
                    string targ = customItem.target;
                    string targetNode = string.Empty;
                    int idx = targ.LastIndexOf('.');
                    if (idx != -1)
                    {
                        targetNode = targ.Substring(idx + 1);
                    }
                    // Type nodes are skipped before any undo record is made, so nothing is pushed
                    // for them.
                    if (targetNode.EndsWith("_Type"))
                    {
                        continue;
                    }

                    // The record starts as a copy of the item. Colour handlers then overwrite
                    // value with the material's current colour, and texture handlers add the
                    // replaced textures.
                    MaterialCustomItem undo = new MaterialCustomItem();
                    undo.matName = customItem.matName;
                    undo.target = customItem.target;
                    undo.parameter = customItem.parameter;
                    undo.type = customItem.type;
                    undo.value = customItem.value;
                    undo.undo_tex = customItem.undo_tex;
                    undo.undo_tex2 = customItem.undo_tex2;
                    blendfunc(
                        mc,
                        customItem,
                        ref undo,
                        Material,
                        targetNode,
                        IsUndo);
                    // An apply pushes the record for a later undo. An undo does not push it back,
                    // so each record is used once.
                    if (!IsUndo)
                        mc.UndoItems.Push(undo);
                }
                else
                {
                    Debug.Log("Unsupported function:" + customItem.parameter);
                }
            }
            else
            {
                // On undo, records for other materials are kept so they can be returned to the
                // stack. Records for this material that were skipped or unsupported are not
                // returned.
                if (IsUndo)
                {
                    otherItems.Add(customItem);
                }
            }

        }
        // Pushed in reverse so the original stack order comes back. If the pops produced A then B,
        // pushing B then A leaves A on top again.
        for (int cnt = otherItems.Count - 1; cnt >= 0; cnt--)
        {
            mc.UndoItems.Push(otherItems[cnt]);
        }
    }


    /// <summary>
    /// Maps a shader-graph node name to a material texture property. Several nodes share one
    /// property: basemakeup, fullface and tattoo all write _BaseMakeupTex, so the last one applied
    /// wins. An unknown node gives an empty name.
    /// </summary>
    private static string GetTextureParamNameForNode(string nodename)
    {
        string TexParam = string.Empty;
        if (nodename == "color_con_bitmap")
        {
            TexParam = "_ContactLensTex";
        }
        else if (nodename == "basemakeup_bitmap")
        {
            TexParam = "_BaseMakeupTex";
        }
        else if (nodename == "fullface_bitmap")
        {
            TexParam = "_BaseMakeupTex";
        }
        else if (nodename == "tattoo_bitmap")
        {
            TexParam = "_BaseMakeupTex";
        }
        else if (nodename == "tattoo1_bitmap")
        {
            TexParam = "_TattooTex1";
        }
        else if (nodename == "tattoo2_bitmap")
        {
            TexParam = "_TattooTex2";
        }
        else if (nodename == "Lips_Bitmap")
        {
            TexParam = "_Lips";
        }
        else if (nodename == "Lips_Type")
        {
            TexParam = "_LipsMask";
        }
        else if (nodename == "Eye_Shadow_Bitmap")
        {
            TexParam = "_Eyeshadow";
        }
        else if (nodename == "Eye_Shadow_type" || nodename == "Eye_Shadow_Type")
        {
            TexParam = "_Eyeshadow";
        }
        else if (nodename == "Eye_Shadow_Color")
        {
            TexParam = "_Eyeshadow";
        }
        else if (nodename == "Eye_Brow_type" || nodename == "Eyebrow_Type" || nodename == "Eyebrow_Bitmap")
        {
            TexParam = "_Eyebrow";
        }
        else if (nodename == "Blush" || nodename == "Powder_Mask")
        {
            TexParam = "_Blush";
        }
        else if (nodename == "Eye_Lash_Bitmap")
        {
            TexParam = "_MainTex";
        }
        else if (nodename == "skinarms_bitmap")
        {
            TexParam = "_MainTex";
        }
        else if (nodename == "skinbody_bitmap")
        {
            TexParam = "_MainTex";
        }
        else if (nodename == "skinhead_bitmap")
        {
            TexParam = "_MainTex";
        }
        else if (nodename == "skinlegs_bitmap")
        {
            TexParam = "_MainTex";
        }
        else if (nodename == "normal_bitmap")
        {
            TexParam = "_BumpMap";
        }

        return TexParam;
    }

    /// <summary>
    /// Skin, eye and eyelash colour nodes all target _Color, since each lives on its own material.
    /// Unknown nodes give an empty name.
    /// </summary>
    private static string GetColorParamNameForNode(string nodename)
    {
        string color_param = string.Empty;
        if (nodename == "Skin_Color")
        {
            color_param = "_Color";
        }
        else if (nodename == "Eye_Color")
        {
            color_param = "_Color";
        }
        else if (nodename == "Lips_Color")
        {
            color_param = "_LipsColor";
        }
        else if (nodename == "Eyebrow_Color")
        {
            color_param = "_EyebrowColor";
        }
        else if (nodename == "Eyelash_Color")
        {
            color_param = "_Color";
        }
        else if (nodename == "Powder_Color")
        {
            color_param = "_PowderColor";
        }


        return color_param;
    }


    private void Apply_Color(MaterialCustomizer mc, MaterialCustomItem item, ref MaterialCustomItem undo, Material UeMat, string finalNode, bool Undo)
    {
        // Powder colour targets are ignored here even though a property name is mapped for them.
        if (item.target.Contains("Powder_Color"))
        {
            return;
        }

        // An undo sets back the color that the apply saved in its undo record.
        Color col = Undo ? MaterialCustomizer.StringToColor(undo.value) : item.color_val;
        string color_param = GetColorParamNameForNode(finalNode);
        if (UeMat.HasProperty(color_param))
        {
            // The current colour is read before the new one is set, in both directions. The record
            // therefore always holds the colour being replaced.
            Color ucol = UeMat.GetColor(color_param);
            // Stored as comma-separated float components, for example "1,0.5,0,1", which
            // StringToColor parses back on undo.
            undo.value = ucol.r + "," + ucol.g + "," + ucol.b + "," + ucol.a;

            UeMat.SetColor(color_param, col);
        }
    }

    /// <summary>
    /// Uses the same save-then-set pattern as Apply_Color, but on the fixed _Color property and
    /// without the node lookup.
    /// </summary>
    private void Apply_Color1(MaterialCustomizer mc, MaterialCustomItem item, ref MaterialCustomItem undo, Material UeMat, string finalNode, bool Undo)
    {
        Color col = Undo ? MaterialCustomizer.StringToColor(undo.value) : item.color_val;
        if (UeMat.HasProperty("_Color"))
        {
            Color ucol = UeMat.GetColor("_Color");
            undo.value = ucol.r + "," + ucol.g + "," + ucol.b + "," + ucol.a;
            UeMat.SetColor("_Color", col);
        }
    }

    /// <summary>
    /// Uses the same pattern on _Color2.
    /// </summary>
    private void Apply_Color2(MaterialCustomizer mc, MaterialCustomItem item, ref MaterialCustomItem undo, Material UeMat, string finalNode, bool Undo)
    {
        Color col = Undo ? MaterialCustomizer.StringToColor(undo.value) : item.color_val;
        if (UeMat.HasProperty("_Color2"))
        {
            Color ucol = UeMat.GetColor("_Color2");
            undo.value = ucol.r + "," + ucol.g + "," + ucol.b + "," + ucol.a;
            UeMat.SetColor("_Color2", col);
        }
    }

    /// <summary>
    /// Uses the same pattern on _Color3.
    /// </summary>
    private void Apply_Color3(MaterialCustomizer mc, MaterialCustomItem item, ref MaterialCustomItem undo, Material UeMat, string finalNode, bool Undo)
    {
        Color col = Undo ? MaterialCustomizer.StringToColor(undo.value) : item.color_val;
        if (UeMat.HasProperty("_Color3"))
        {
            Color ucol = UeMat.GetColor("_Color3");
            undo.value = ucol.r + "," + ucol.g + "," + ucol.b + "," + ucol.a;
            UeMat.SetColor("_Color3", col);
        }
    }
    private void Apply_Opacity(MaterialCustomizer mc, MaterialCustomItem item, ref MaterialCustomItem undo, Material UeMat, string finalNode, bool Undo)
    {
        int alph = item.int_val;
        if (UeMat.HasProperty("_ColorModulate"))
        {
            // Converts a 0–255 alpha to 0–1. For example, 128 becomes about 0.502.
            UeMat.SetFloat("_ColorModulate", (float)alph / 255.0f);
        }
    }


    private void Apply_Filename(MaterialCustomizer mc, MaterialCustomItem item, ref MaterialCustomItem undo, Material UeMat, string finalNode, bool Undo)
    {
        string TexParam = GetTextureParamNameForNode(finalNode);

        if (!Undo)
        {
            // Lookup the filename in our decompressed textures
            string fname = item.value;

            // If the named file is not found and exactly one decoded texture exists, that one is
            // used in its place.
            if (!mc.DecompressedTextures.ContainsKey(fname) && mc.DecompressedTextures.Count == 1)
            {
                fname = mc.DecompressedTextures.ElementAt(0).Key;
            }

            if (mc.DecompressedTextures.ContainsKey(fname))
            {
                // Used only for contact lenses. uv*2 − 0.5 maps uv 0.25..0.75 onto 0..1, so the
                // texture is drawn at half size, centred, and repeats outside that range.
                Vector2 tileScale = new Vector2(2, 2), scaleOffset = new Vector2(-0.5f, -0.5f);

                if (UeMat.HasProperty(TexParam))
                {
                    // The replaced texture is saved first, so undo can put it back.
                    undo.undo_tex = UeMat.GetTexture(TexParam);
                    // The key from GetKey is the one the undo branch later uses to release this
                    // texture.
                    Texture2D finalTexture = SolvavoComponent.CreateTexture(
                        fname,
                        mc.DecompressedTextures,
                        TextureWrapMode.Repeat,
                        0,
                        true, GetKey(mc, item));


                    undo.texture = finalTexture;
                    UeMat.SetTexture(TexParam, finalTexture);

                    if (finalNode.Equals("color_con_bitmap"))
                    {
                        UeMat.SetTextureOffset(TexParam, scaleOffset);
                        UeMat.SetTextureScale(TexParam, tileScale);
                    }
                }
                else
                {
                    EvdaFenDebugTrace.TaggedError(GetType().Name,
                        string.Format("Unable to find texture param={0} node name={1}", TexParam, finalNode));
                }

                // The bump map has no masked companion property, so the second texture is not
                // built.
                if (TexParam == "_BumpMap")
                {

                    return;
                }

                // See if we have a masked umat parameter
                string otherTexParam = SolvavoAssetImporter.GetMaskedPropertyName(TexParam);
                if (UeMat.HasProperty(otherTexParam))
                {
                    undo.undo_tex2 = UeMat.GetTexture(otherTexParam);
                    // Built under the "Alpha" variant of the key, so it is stored and released
                    // apart from the first texture.
                    Texture2D finalTexture2 = SolvavoComponent.CreateTexture(
                        fname,
                        mc.DecompressedTextures,
                        TextureWrapMode.Repeat,
                        1,
                        false,
                        GetKey(mc, item, true));
                    if (finalTexture2 != null)
                    {
                        undo.texture2 = finalTexture2;
                        UeMat.SetTexture(otherTexParam, finalTexture2);
                        if (finalNode.Equals("color_con_bitmap"))
                        {
                            UeMat.SetTextureOffset(otherTexParam, scaleOffset);
                            UeMat.SetTextureScale(otherTexParam, tileScale);
                        }
                    }
                }


            }
            else
            {
                EvdaFen.EvdaFenDebugTrace.TaggedError(GetType().Name, "Unable to find texture?:" + TexParam + ":" + fname);

                EvdaFen.EvdaFenDebugTrace.TaggedError(GetType().Name, "Mat count:" + mc.DecompressedTextures.Count);
                // Lists every decoded texture name to help match the requested file name.
                foreach (string ss in mc.DecompressedTextures.Keys)
                {
                    EvdaFen.EvdaFenDebugTrace.TaggedError(GetType().Name, "FN:" + ss);
                }
            }




        }
        else
        {
            if (UeMat.HasProperty(TexParam))
            {
                // Restores the saved texture and releases the created one. GetKey uses undo.value,
                // which must still equal the applied item's value for the key to match.
                UeMat.SetTexture(TexParam, undo.undo_tex);
                SolvavoComponent.RemoveTexture(undo.value, GetKey(mc, undo));
            }
            else
            {
                EvdaFenDebugTrace.TaggedError(GetType().Name,
                    string.Format("Unable to find texture param={0} node name={1}", TexParam, finalNode));
            }

            string otherTexParam = SolvavoAssetImporter.GetMaskedPropertyName(TexParam);

            if (UeMat.HasProperty(otherTexParam))
            {
                // If no second texture was saved, an eyelash base texture named "eyelash1_256"
                // also goes into the masked slot.
                if (undo.undo_tex2 != null)
                    UeMat.SetTexture(otherTexParam, undo.undo_tex2);
                else if (undo.undo_tex != null && undo.undo_tex.name == "eyelash1_256")
                {
                    UeMat.SetTexture(otherTexParam, undo.undo_tex);
                }
                SolvavoComponent.RemoveTexture(undo.value, GetKey(mc, undo, true));
            }
        }
    }

    string GetKey(MaterialCustomizer mc, MaterialCustomItem item, bool alpha = false)
    {
        // For an AssetId of "A7" and a value of "lash.png", this gives "A7:lash.png", or
        // "A7:lash.pngAlpha" with alpha set.
        return $"{mc.AssetId}:{item.value}{(alpha ? "Alpha" : string.Empty)}";
    }


    private void Apply_UVScale(MaterialCustomizer mc, MaterialCustomItem item, ref MaterialCustomItem undo, Material UeMat, string finalNode, bool Undo)
    {
        return;
    }

    private void Apply_UVOffset(MaterialCustomizer mc, MaterialCustomItem item, ref MaterialCustomItem undo, Material UeMat, string finalNode, bool Undo)
    {
        return;
    }

    private void Apply_UsePixelOffset(MaterialCustomizer mc, MaterialCustomItem item, ref MaterialCustomItem undo, Material UeMat, string finalNode, bool Undo)
    {
        return;
    }

    private void Apply_PixelOffset(MaterialCustomizer mc, MaterialCustomItem item, ref MaterialCustomItem undo, Material UeMat, string finalNode, bool Undo)
    {
        return;
    }

    private void Operation_BlendTextureLayer(MaterialCustomizer mc, MaterialCustomItem item, ref MaterialCustomItem undo, Material UeMat, string finalNode, bool Undo)
    {
        // Same "AssetId:value" form as BlendLayer.Id, so undo removes the layer this item added.
        string id = mc.AssetId + ":" + item.value;

        int idx = 0;
        bool found = false;
        if (Undo)
        {
            for (int cnt = 0; cnt < Layers.Count; cnt++)
            {
                idx = cnt;
                if (Layers[cnt].Id == id)
                {
                    found = true;
                    break;
                }
            }
            // Only the first matching layer is removed. No match leaves Layers unchanged.
            if (found)
            {
                Layers.RemoveAt(idx);
            }
        }
        else
        {
            BlendLayer layer = new BlendLayer();
            layer.Id = mc.AssetId + ":" + item.value;
            layer.TextureName = item.value;
            layer.mc = mc;
            // Unlike the Tex operation, this layer takes the item's placement: offset, tiling and
            // rotation.
            layer.uvOffset = item.uvOffset;
            layer.uvTiling = item.uvTiling;
            layer.rotDeg = item.uvRotDeg;
            Layers.Add(layer);
        }
        // Once the last layer is gone, a baked texture still on _MainTex (named with
        // "TattooRendered") is destroyed and cleared.
        if (Layers.Count == 0)
        {
            Texture2D tex = (Texture2D)Material.GetTexture("_MainTex");
            if (tex != null && tex.name.Contains("TattooRendered"))
            {
                DestroyImmediate(tex);
                tex = null;
                Material.SetTexture("_MainTex", null);
            }
        }
    }

    private void Operation_AddReplaceTextureLayer(MaterialCustomizer mc, MaterialCustomItem item, ref MaterialCustomItem undo, Material UeMat, string finalNode, bool Undo)
    {
        // everything except diffuse goes to the legacy parameter functions
        if (item.target.StartsWith("diffuse") == false)
        {
            CustomizerDelegate blendfunc;
            if (CustomizerDelegates.TryGetValue(item.parameter, out blendfunc))
            {
                string targ = item.target;
                string targetNode = string.Empty;
                int idx = targ.LastIndexOf('.');
                if (idx != -1)
                {
                    targetNode = targ.Substring(idx + 1);
                }
                // The handler's undo record is kept by item from apply to undo, as the old path
                // keeps it on its stack, so the undo restores what the apply replaced.
                MaterialCustomItem legacyUndo;
                // An apply always starts a new record. An undo reuses the record saved by the
                // matching apply, or a new one if none was saved.
                if (!Undo || !LegacyUndoItems.TryGetValue(item, out legacyUndo))
                {
                    legacyUndo = new MaterialCustomItem();
                    // Value is seeded so Apply_Filename builds the same texture keys on undo as on
                    // apply.
                    legacyUndo.value = item.value;
                }
                blendfunc(mc, item, ref legacyUndo, Material, targetNode, Undo);
                if (Undo)
                    LegacyUndoItems.Remove(item);
                else
                    LegacyUndoItems[item] = legacyUndo;
            }
            return;
        }

        string id = mc.AssetId + ":" + item.value;

        int layerIndex = 0;
        bool found = false;
        if (Undo)
        {
            // The head skin texture is a replacement base rather than a layer. Its undo only
            // destroys AltBaseTexture and leaves Layers untouched.
            if (item.target.Contains("skinhead_bitmap"))
            {
                if (AltBaseTexture != null)
                {
                    DestroyImmediate(AltBaseTexture);
                }
                AltBaseTexture = null;
                return;
            }

            for (int cnt = 0; cnt < Layers.Count; cnt++)
            {
                layerIndex = cnt;
                if (Layers[cnt].Id == id)
                {
                    found = true;
                    break;
                }
            }
            if (found)
            {
                Layers.RemoveAt(layerIndex);
            }
        }
        else
        {
            if (item.target.Contains("skinhead_bitmap"))
            {
                // Takes the first decoded texture regardless of item.value. First() throws when
                // the dictionary is empty.
                var decodedTexture = mc.DecompressedTextures.First();
                // cache this for rerendering, call it AltBaseTexture;

                var tex = decodedTexture.Value;
                AltBaseTexture = new Texture2D(tex.Width, tex.Height, tex.TextureFormat, false);
                AltBaseTexture.wrapMode = TextureWrapMode.Repeat;
                AltBaseTexture.LoadImageRaw(tex);
                return;
            }
            // The layer keeps the default placement from the BlendLayer constructor.
            BlendLayer layer = new BlendLayer();
            layer.Id = mc.AssetId + ":" + item.value;
            layer.TextureName = item.value;
            layer.mc = mc;
            Layers.Add(layer);
        }
    }

    private void Operation_OffsetScaleTextureLayer(MaterialCustomizer mc, MaterialCustomItem item, ref MaterialCustomItem undo, Material UeMat, string finalNode, bool Undo)
    {
        Debug.Log("Apply Offset and Scale");
    }

    private void Operation_SetMaterialColor(MaterialCustomizer mc, MaterialCustomItem item, ref MaterialCustomItem undo, Material UeMat, string finalNode, bool Undo)
    {
        // Only skin colour is kept. It takes effect at the next RenderMaterial.
        if (!item.target.Contains("Skin_Color"))
        {
            return;
        }
        Color col = item.color_val;
        MaterialBaseColor = col;
    }

    /// <summary>
    /// Builds both handler tables. Both apply paths call this once, while CustomizerDelegates is
    /// still null.
    /// </summary>
    private void SetupDelegates()
    {
        CustomizerDelegates = new Dictionary<string, CustomizerDelegate>
        {
            {"color", Apply_Color},
            {"color1", Apply_Color1},
            {"color2", Apply_Color2},
            {"color3", Apply_Color3},
            {"filename", Apply_Filename},
            {"opacity", Apply_Opacity},

            {"uvScale", Apply_UVScale},
            {"uvOffset", Apply_UVOffset},
            {"usePixelOffset", Apply_UsePixelOffset},
            {"pixelOffset", Apply_PixelOffset}
        };
        NewCustomizerDelegates = new Dictionary<string, CustomizerDelegate>
        {

            { "BlendLayer",  Operation_BlendTextureLayer },
            { "Tex",  Operation_AddReplaceTextureLayer },
            { "TexOffset",  Operation_OffsetScaleTextureLayer },
            { "Color",  Operation_SetMaterialColor },

        };

    }

    public void SetRTQuality(ShaderBinaryBlend.Quality quality)
    {
        // These setters only store the values. RenderMaterial passes them to the TattooRenderer on
        // each render.
        RTQuality = quality;
    }

    public void SetRTColorType(ShaderBinaryBlend.Colorbits colorType)
    {
        RTColorType = colorType;
    }

    public void SetTempTexFormat(TextureFormat format)
    {
        TempFormat = format;
    }

    public void SetCompressedFinal(bool compressed)
    {
        CompressedFinal = compressed;
    }

    [ContextMenu("Apply Render Queue")]
    public void ApplyRenderQueue()
    {
        Material.renderQueue = RenderQueue;
    }

    public void SetRenderQueueOffset(int offset)
    {
        // For example, an offset of 5 gives 3005, and it is applied to the material at once.
        RenderQueue = (int)RenderQueueLayer.Transparent + offset;
        ApplyRenderQueue();
    }

    /// <summary>
    /// The default temp format here is RGB24, while the field starts as RGB565.
    /// </summary>
    public void SetRenderQuality(bool compressed, ShaderBinaryBlend.Quality RTQuality, ShaderBinaryBlend.Colorbits RTColorType, TextureFormat tempformat = TextureFormat.RGB24)
    {
        CompressedFinal = compressed;
        TempFormat = tempformat;
        this.RTColorType = RTColorType;
        this.RTQuality = RTQuality;
    }

    [ContextMenu("RenderLayer")]
    public void RenderLayer()
    {

        RenderMaterial();

    }

    public void RenderMaterial(bool PingPong = false)
    {
        if (Material.name.Contains("eye"))
        {
            return;
        }

        if (MaterialBaseTexture == null)
        {
            Debug.Log("Base Material is null!!!");
            return;
        }

        // Cleared before the renderer lookup, so it also ends up false when no tagged renderer
        // object exists and nothing is drawn.
        Changed = false;

        if (_TattooRendererObject == null)
        {
            _TattooRendererObject = GameObject.FindGameObjectWithTag("TattooRenderer");
        }
        if (_TattooRendererObject != null)
        {
            if (_TattooRenderer == null)
            {
                _TattooRenderer = _TattooRendererObject.GetComponent<TattooRenderer>();
            }

            if (_LayerRenderer == null)
            {
                _LayerRenderer = _TattooRendererObject.GetComponent<LayerRenderer>();
            }

            // Resets the shared renderer's material before drawing this material's layers.
            _TattooRenderer.ResetRendererMaterial();


            if (Layers.Count == 0)
            {
                //we start with just the BASE texture for now:
                Material.SetTexture("_MainTex", MaterialBaseTexture);
                Material.SetColor("_Color", MaterialBaseColor);
                return;
            }

            // RQ, RTCol can change at any time!

            bool crop1to1 = true;

            if (MaterialBaseTexture != null)
            {
                // Square bases render with crop1to1 true. A 1024×512 base gives false.
                crop1to1 = MaterialBaseTexture.width == MaterialBaseTexture.height;
            }

            _TattooRenderer.SetRTQuality(RTQuality, RTColorType, crop1to1);
            _TattooRenderer.SetTempTexFormat(TempFormat);
            _TattooRenderer.UsePingPong = PingPong;
            bool editorPreview = false;
            _TattooRenderer.PreRenderSetup(name, editorPreview);
            //lets build a simple set of layers:
            LayerProperties lp0 = new LayerProperties();
            lp0.Color = MaterialBaseColor;
            lp0.Texture = MaterialBaseTexture;
            if (AltBaseTexture != null)
            {
                lp0.Texture = AltBaseTexture;
            }
            // The bottom layer uses the renderer's default opaque alpha, so it covers the render
            // target fully.
            lp0.TextureAlpha = _TattooRenderer.GetDefaultOpaque();

            _TattooRenderer.RenderLayer(lp0);

            Texture2D lastTexture = null;
            Texture2D lastAlphaTex = null;

            for (int idx = 0; idx < Layers.Count; idx++)
            {
                lp0 = new LayerProperties();
                lp0.Color = Layers[idx].layerColor;

                // Each layer draws the first decoded texture of its own customizer.
                KeyValuePair<string, TextureDecoder> tex = Layers[idx].mc.DecompressedTextures.First();
                TextureDecoder decodedTexture = tex.Value;

                // Scratch textures are reused across layers of the same size and rebuilt when the
                // size changes. For example, two 512×512 layers share one texture, and a following
                // 1024×1024 layer replaces it.
                if (lastTexture == null || (lastTexture.width != decodedTexture.Width ||
                    lastTexture.height != decodedTexture.Height))
                {
                    if (lastTexture)
                    {
                        UnityEngine.Object.DestroyImmediate(lastTexture);
                    }

                    lastTexture = new Texture2D(
                        decodedTexture.Width,
                        decodedTexture.Height,
                        decodedTexture.TextureFormat, false);
                }
                lastTexture.wrapMode = TextureWrapMode.Repeat;
                lastTexture.LoadImageRaw(decodedTexture);
                lastTexture.name = idx.ToString();
                lp0.Texture = lastTexture;

                // A second decoded channel becomes the layer's alpha texture. With a single
                // channel, TextureAlpha is left at the default of the new LayerProperties.
                if (decodedTexture.TextureCount > 1)
                {
                    if (lastAlphaTex == null || (lastAlphaTex.width != decodedTexture.Width ||
                        lastAlphaTex.height != decodedTexture.Height))
                    {
                        if (lastAlphaTex)
                        {
                            UnityEngine.Object.DestroyImmediate(lastAlphaTex);
                        }

                        lastAlphaTex = new Texture2D(
                            decodedTexture.Width,
                            decodedTexture.Height,
                            decodedTexture.TextureFormat, false);
                    }
                    lastAlphaTex.wrapMode = TextureWrapMode.Repeat;
                    lastAlphaTex.LoadImageRaw(decodedTexture, 1);
                    lastAlphaTex.name = idx.ToString() + "_A";
                    lp0.TextureAlpha = lastAlphaTex;
                }

                lp0.Color = Color.white;

                lp0.Tiling = Layers[idx].uvTiling;
                lp0.Offset = Layers[idx].uvOffset;
                lp0.RotDegrees = Layers[idx].rotDeg;

                _TattooRenderer.RenderLayer(lp0);

            }

            // The scratch textures are destroyed only after every layer has been drawn with them.
            if (lastTexture)
            {
                UnityEngine.Object.DestroyImmediate(lastTexture);
                lastTexture = null;
            }
            if (lastAlphaTex)
            {
                UnityEngine.Object.DestroyImmediate(lastAlphaTex);
                lastAlphaTex = null;
            }

            bool forceCompress = CompressedFinal;
            // The previous result is destroyed and replaced only after the new clone exists.
            Texture2D newtex = _TattooRenderer.GetClonedTexture(forceCompress, name);
            if (ClonedTexture != null)
            {
                DestroyImmediate(ClonedTexture);
            }
            ClonedTexture = newtex;

            Material.SetTexture("_MainTex", newtex);
            // The base colour is already baked into the bottom layer, so the material colour is
            // reset to white to avoid tinting twice.
            Material.SetColor("_Color", Color.white);

            // Teardown runs after the clone, so the cloned result holds the finished render.
            _TattooRenderer.PostRenderTeardown();
        }
    }

}
