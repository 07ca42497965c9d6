/*
 * Flattens a stack of decoded layer textures into one RGB texture by rendering them through a
 * camera. AssignTheList supplies the decoders and base color, and SetRTQuality (run from Start)
 * picks the render texture the camera draws into. RenderAndAssign then loads the decoders in
 * batches of maxLayer into SourceMaterial's layer slots, renders each batch, and reads the result
 * back into TempTex. Each finished pass is fed back as layer 0 of the next pass, so the passes
 * build on one another, and the final TempTex becomes TargetMaterial's _MainTex. GetClonedTexture
 * returns a copy of that result, optionally passed through ETC1Encoder.
 */
using System;
using System.Collections.Generic;
using EvdaFen.IO;
using UnityEngine;
using EvdaFen.Imaging;
using System.Diagnostics;

/// <summary>
/// Keeps TempTex between calls, so each render reuses and overwrites the same result texture; a
/// caller that wants to keep a result should take a copy from GetClonedTexture.
/// </summary>
public class CascadeRTTester : ShaderBinaryBlend
{

    /// <summary>
    /// These values are dependent on what the shader tops out at.  If it tops out at 3 layers, leave this at 3.
    /// </summary>
    public int maxLayer = 3;

    /// <summary>
    /// Five ARGB render targets, one per Quality step; SetRTQuality picks one of them as both the
    /// camera target and ActiveRT.
    /// </summary>
    public RenderTexture RTTexture64;
    public RenderTexture RTTexture128;
    public RenderTexture RTTexture256;
    public RenderTexture RTTexture512;
    public RenderTexture RTTexture1024;
    /// <summary>
    /// The RGB565 counterparts, chosen when Colorbits.RGB565 is passed to SetRTQuality.
    /// </summary>
    public RenderTexture RTTexture64_565;
    public RenderTexture RTTexture128_565;
    public RenderTexture RTTexture256_565;
    public RenderTexture RTTexture512_565;
    public RenderTexture RTTexture1024_565;

    /// <summary>
    /// Its targetTexture is kept equal to ActiveRT, so its pixelWidth and pixelHeight match the
    /// size of the read-back.
    /// </summary>
    public Camera TheCamera;

    /// <summary>
    /// Layer0 goes into slot 0 through SetDefaultSkinLayer and the single-pass path; Layer1 to
    /// Layer7 fill slots 1 to 7 through PopulateAllLayers.
    /// </summary>
    public Texture2D Layer0;
    public Texture2D Layer1;
    public Texture2D Layer2;
    public Texture2D Layer3;
    public Texture2D Layer4;
    public Texture2D Layer5;
    public Texture2D Layer6;
    public Texture2D Layer7;

    /// <summary>
    /// Receives the flattened result as _MainTex at the end of each render.
    /// </summary>
    public Material TargetMaterial;
    /// <summary>
    /// Carries the _Layer_N slots, the _Color tint and, in ETC1 mode, the _Layer_NA alpha slots
    /// that the camera renders.
    /// </summary>
    public Material SourceMaterial;

    /// <summary>
    /// Set only by AssignTheList; the render methods read it without a null check, so AssignTheList
    /// has to run first.
    /// </summary>
    private List<TextureDecoder> LoadedDecoders;

    /// <summary>
    /// Applied to SourceMaterial for the first pass only; after each full batch the tint is
    /// switched to white.
    /// </summary>
    private Color BaseColor;

    /// <summary>
    /// Shared read-back target in RGB24, so alpha is dropped; it also serves as the slot 0 input
    /// for the next pass and is what GetTargetTexture returns.
    /// </summary>
    private Texture2D TempTex;

    public Colorbits RTColorType;

    /// <summary>
    /// Stays null until Start or ReSetRTQuality has run; ReadPixels copies from it after every
    /// render.
    /// </summary>
    private RenderTexture ActiveRT;

    private TextureFormat TempTexFormat = TextureFormat.RGB24;

    public bool RenderHQ = true;
    /// <summary>
    /// Selects RenderAndAssignRGB_A, which loads a second alpha texture per decoder, instead of
    /// RenderAndAssignRGBA.
    /// </summary>
    public bool isETC1 = false;
    public Quality RTQualitySetting = Quality.R128;

    public bool Log = false;

    public bool DebugTexture = false;
    /// <summary>
    /// When DebugTexture is on, holds one copy of TempTex per render pass, indexed by pass number.
    /// </summary>
    public Texture2D[] DebugTemp = new Texture2D[8];

    public void SetTempTexFormat(TextureFormat texfmt)
    {
        TempTexFormat = texfmt;
    }

    /// <summary>
    /// Points the camera and ActiveRT at the render texture that matches the requested size and
    /// color depth. Both start at RTTexture256, so any Quality or Colorbits value without a case
    /// falls back to the 256 ARGB target.
    /// </summary>
    public void SetRTQuality(Quality Quality, Colorbits Colortype)
    {
        TheCamera.targetTexture = RTTexture256;
        ActiveRT = RTTexture256;

        switch (Colortype)
        {
            case Colorbits.ARGB:

                switch (Quality)
                {
                    case Quality.R64:
                        TheCamera.targetTexture = RTTexture64;
                        ActiveRT = RTTexture64;
                        break;
                    case Quality.R128:
                        TheCamera.targetTexture = RTTexture128;
                        ActiveRT = RTTexture128;
                        break;
                    case Quality.R256:
                        TheCamera.targetTexture = RTTexture256;
                        ActiveRT = RTTexture256;
                        break;
                    case Quality.R512:
                        TheCamera.targetTexture = RTTexture512;
                        ActiveRT = RTTexture512;
                        break;
                    case Quality.R1024:
                        TheCamera.targetTexture = RTTexture1024;
                        ActiveRT = RTTexture1024;
                        break;
                }

                break;
            case Colorbits.RGB565:

                switch (Quality)
                {
                    case Quality.R64:
                        TheCamera.targetTexture = RTTexture64_565;
                        ActiveRT = RTTexture64_565;
                        break;
                    case Quality.R128:
                        TheCamera.targetTexture = RTTexture128_565;
                        ActiveRT = RTTexture128_565;
                        break;
                    case Quality.R256:
                        TheCamera.targetTexture = RTTexture256_565;
                        ActiveRT = RTTexture256_565;
                        break;
                    case Quality.R512:
                        TheCamera.targetTexture = RTTexture512_565;
                        ActiveRT = RTTexture512_565;
                        break;
                    case Quality.R1024:
                        TheCamera.targetTexture = RTTexture1024_565;
                        ActiveRT = RTTexture1024_565;
                        break;
                }

                break;

        }

    }

    /// <summary>
    /// Picks the render target once at startup; later changes to RTQualitySetting take effect only
    /// through ReSetRTQuality or SetRTQuality.
    /// </summary>
    void Start()
    {
        SetRTQuality(RTQualitySetting, RTColorType);
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Nulls all eight _Layer_N slots; in ETC1 mode slots 1 to 3 also get their alpha slot nulled,
    /// because textureAlpha defaults to null.
    /// </summary>
    public void ClearSourceMaterial(bool debug = false)
    {

        SetSourceLayer(0, null);
        SetSourceLayer(1, null);
        SetSourceLayer(2, null);
        SetSourceLayer(3, null);
        SetSourceLayer(4, null);
        SetSourceLayer(5, null);
        SetSourceLayer(6, null);
        SetSourceLayer(7, null);
    }

    private void SetSourceColor(Color col)
    {
        SourceMaterial.SetColor("_Color", col);
    }

    public void SetSourceScaling(int layer)
    {

    }

    /// <summary>
    /// Property names are built as "_Layer_" plus the slot number: slot 2 becomes "_Layer_2" and,
    /// in ETC1 mode, its alpha goes to "_Layer_2A". Only slots 1 to 3 get an alpha property; slot 0
    /// and slots 4 and up take only the color texture.
    /// </summary>
    public void SetSourceLayer(int layer, Texture2D texture, Texture2D textureAlpha = null)
    {

        if (isETC1 == false)
        {
            var LayerName = "_Layer_" + layer.ToString();
            SourceMaterial.SetTexture(LayerName, texture);
        }
        else
        {
            var LayerName = "_Layer_" + layer.ToString();
            if (layer > 0 && layer < 4)
            {
                var LayerNameAlpha = LayerName + "A";
                SourceMaterial.SetTexture(LayerNameAlpha, textureAlpha);
            }

            SourceMaterial.SetTexture(LayerName, texture);
        }
    }

    void PopulateAllLayers()
    {
        SetSourceLayer(1, Layer1);
        SetSourceLayer(2, Layer2);
        SetSourceLayer(3, Layer3);
        SetSourceLayer(4, Layer4);
        SetSourceLayer(5, Layer5);
        SetSourceLayer(6, Layer6);
        SetSourceLayer(7, Layer7);
    }

    /// <summary>
    /// Both paths need AssignTheList and a chosen render target beforehand.
    /// </summary>
    public void RenderAndAssign()
    {
        if (isETC1)
        {
            RenderAndAssignRGB_A();
        }
        else
        {
            RenderAndAssignRGBA();
        }
    }

    public void AssignTheList(List<TextureDecoder> loadedDecoders, Color baseColor)
    {
        LoadedDecoders = loadedDecoders;
        BaseColor = baseColor;
    }
    //this gets the Target texture (the one being drawn to)
    public Texture2D GetTargetTexture()
    {
        return TempTex;
    }

    /// <summary>
    /// Uncompressed, it returns an instantiated copy of TempTex, uploaded with Apply(false, true),
    /// which also makes the copy unreadable on the CPU. Compressed, it returns
    /// ETC1Encoder.EncodeETC1 applied to TempTex. Either way TempTex itself stays with this
    /// component.
    /// </summary>
    public Texture2D GetClonedTexture(bool compressed = true)
    {
        Texture2D newTex = null;

        if (!compressed)
        {
            newTex = Instantiate(GetTargetTexture());
            newTex.name = "RenderedTemp";
            newTex.Apply(false, true);

            return newTex;
        }

        Stopwatch watch = new Stopwatch();
        watch.Start();

        newTex = ETC1Encoder.EncodeETC1(TempTex);


        newTex.name = "RenderedTempCompressed";
       
        watch.Stop();

        return newTex;
    }

    public void SetDefaultSkinLayer()
    {
        SetSourceLayer(0, Layer0);
    }

    /// <summary>
    /// Call this if youve changed any layersetttings and you want to render, no overrides.
    /// 
    /// For RGB_A we need MaterialInstances for each layer of the skin in order
    /// to assemble the chained rendering events.
    /// 
    /// </summary>
    public void RenderAndAssignRGB_A()
    {

        // Copies from the previous call are destroyed first, so DebugTemp only ever holds the
        // latest render.
        for (int i = 0; i < DebugTemp.Length; i++)
        {
            if (DebugTemp[i] != null)
            {
                DestroyImmediate(DebugTemp[i]);
                DebugTemp[i] = null;
            }
        }

        if(Log)
           UnityEngine.Debug.Log("Render Start");

        if (TempTex == null) //set up the TempTexture if necessary.
        {
            TempTex = new Texture2D(TheCamera.pixelWidth, TheCamera.pixelHeight, TextureFormat.RGB24, false);
            TempTex.name = "TempTexFlatten";
        }

        // The camera's pixel size follows the chosen render texture, so after SetRTQuality
        // switches to a different width the old TempTex is replaced.
        if (TempTex.width != TheCamera.pixelWidth)
        {
            DestroyImmediate(TempTex);
            TempTex = new Texture2D(TheCamera.pixelWidth, TheCamera.pixelHeight, TextureFormat.RGB24, false);
            TempTex.name = "TempTexFlatten";
        }

        Stopwatch watch = new Stopwatch();
        watch.Start();


        SetSourceColor(BaseColor);

        // ReadPixels copies from RenderTexture.active, so the current active target is saved here
        // and restored after all passes.
        RenderTexture activePattern = RenderTexture.active;

        List<Texture2D> toDestroy = new List<Texture2D>();

        var yindex = 0;
        // Decoders are consumed in batches of maxLayer into slots 1 to maxLayer. With maxLayer 3
        // and 7 decoders, i 0 to 2 fill slots 1 to 3 and render; i 3 to 5 render again over the
        // first result held in slot 0; i 6 alone fills slot 1 and renders as the last item, which
        // leaves yindex at 3.
        for (int i = 0; i < LoadedDecoders.Count; i++)
        {
            var layer = i % maxLayer;
            var decoder = LoadedDecoders[i];

                // Each decoder yields two textures of the same size and format: LoadImageRaw is
                // called with argument 0 for the color texture and argument 1 for the alpha
                // texture.
                var texture = new Texture2D(decoder.Width, decoder.Height, decoder.TextureFormat, false);
                texture.LoadImageRaw(decoder, 0, true);
                texture.name = i.ToString();

              var texture_alpha = new Texture2D(decoder.Width, decoder.Height, decoder.TextureFormat, false);
              texture_alpha.LoadImageRaw(decoder, 1, true);

              texture_alpha.name = i.ToString() + "Alpha";

            SetSourceLayer(layer + 1, texture, texture_alpha); //set the layer before setting the color -- the shader is automatically pumping white overtop if you dont.

            // Both textures stay alive until the pass that uses them has rendered, and then they
            // are destroyed together.
            toDestroy.Add(texture);
            toDestroy.Add(texture_alpha);
            
            // A full batch renders, is read back into TempTex, and then the slots are cleared and
            // TempTex goes into slot 0 with a white tint, so the next batch draws over the
            // accumulated result.
            if (layer == maxLayer - 1)
            {
                TheCamera.Render();

                RenderTexture.active = ActiveRT;
                TempTex.ReadPixels(new Rect(0, 0, ActiveRT.width, ActiveRT.height), 0, 0);
                TempTex.Apply();


                if (DebugTexture)
                {
                    var copy = GameObject.Instantiate(TempTex);
                    DebugTemp[yindex] = copy;
                }

                // Clearing also nulls slot 0; it is set to TempTex again just below.
                ClearSourceMaterial();

                for(int u = 0; u< toDestroy.Count; u++)
                {
                    GameObject.DestroyImmediate(toDestroy[u]);
                }

                toDestroy.Clear();

                SetSourceLayer(0, TempTex);
                SetSourceColor(Color.white);

                yindex++;
                 
            }
            else if ( i == LoadedDecoders.Count - 1)
            {
                // A final partial batch, such as one leftover decoder, still renders; slot 0 is
                // not refilled because no batch follows.
                TheCamera.Render();

                RenderTexture.active = ActiveRT;
                TempTex.ReadPixels(new Rect(0, 0, ActiveRT.width, ActiveRT.height), 0, 0);
                TempTex.Apply();

                if (DebugTexture)
                {
                    var copy = GameObject.Instantiate(TempTex);
                    DebugTemp[yindex] = copy;
                }

                ClearSourceMaterial();

                for (int u = 0; u < toDestroy.Count; u++)
                {
                    GameObject.DestroyImmediate(toDestroy[u]);
                }

                toDestroy.Clear();
                yindex++;

            }
        }

        // With no decoders the loop never renders, so one render is done here with BaseColor and
        // whatever slots the material already holds.
        if (LoadedDecoders.Count == 0)
        {

            if (Log)
                UnityEngine.Debug.Log("Doing special!!!!");

            TheCamera.Render();

            yindex++;
            RenderTexture.active = ActiveRT;
            TempTex.ReadPixels(new Rect(0, 0, ActiveRT.width, ActiveRT.height), 0, 0);
            TempTex.Apply();

            ClearSourceMaterial();
        }

        RenderTexture.active = activePattern;


        watch.Stop();

        // TempTex is assigned directly, not copied, so the next render changes what TargetMaterial
        // shows.
        TargetMaterial.SetTexture("_MainTex", TempTex);

        // Reports the milliseconds taken, the number of render passes and the decoder count.
        if (Log)
            UnityEngine.Debug.Log("Elapsed:" + watch.ElapsedMilliseconds + ":" + yindex + ":" + LoadedDecoders.Count);

     
    }

    /// <summary>
    /// Uses the same batching as RenderAndAssignRGB_A, but with one texture per decoder, no alpha
    /// slots, no debug copies and no logging.
    /// </summary>
    public void RenderAndAssignRGBA()
    {

        if (TempTex == null) //set up the TempTexture if necessary.
        {
            TempTex = new Texture2D(TheCamera.pixelWidth, TheCamera.pixelHeight, TextureFormat.RGB24, false);
        }
        if (TempTex.width != TheCamera.pixelWidth)
        {
            DestroyImmediate(TempTex);
            TempTex = new Texture2D(TheCamera.pixelWidth, TheCamera.pixelHeight, TextureFormat.RGB24, false);
        }

        Stopwatch watch = new Stopwatch();
        watch.Start();


        SetSourceColor(BaseColor);

        RenderTexture activePattern = RenderTexture.active;


        List<Texture2D> toDestroy = new List<Texture2D>();

        var yindex = 0;
        for (int i = 0; i < LoadedDecoders.Count; i++)
        {
            var layer = i % maxLayer;
            var decoder = LoadedDecoders[i];


            var texture = new Texture2D(decoder.Width, decoder.Height, decoder.TextureFormat, false);
            texture.LoadImageRaw(decoder, 0, true);
            texture.name = i.ToString();

            SetSourceLayer(layer + 1, texture); //set the layer before setting the color -- the shader is automatically pumping white overtop if you dont.

            toDestroy.Add(texture);

            if (layer == maxLayer - 1)
            {
                TheCamera.Render();
                yindex++;

                RenderTexture.active = ActiveRT;
                TempTex.ReadPixels(new Rect(0, 0, ActiveRT.width, ActiveRT.height), 0, 0);
                TempTex.Apply();

                ClearSourceMaterial();

                for (int u = 0; u < toDestroy.Count; u++)
                {
                    GameObject.DestroyImmediate(toDestroy[u]);
                }

                toDestroy.Clear();

                // Slot 0 carries the accumulated result into the next batch, as in the ETC1 path.
                SetSourceLayer(0, TempTex);
                SetSourceColor(Color.white);
            }
            else if (i == LoadedDecoders.Count - 1)
            {
                TheCamera.Render();
                yindex++;

                RenderTexture.active = ActiveRT;
                TempTex.ReadPixels(new Rect(0, 0, ActiveRT.width, ActiveRT.height), 0, 0);
                TempTex.Apply();

                ClearSourceMaterial();

                for (int u = 0; u < toDestroy.Count; u++)
                {
                    GameObject.DestroyImmediate(toDestroy[u]);
                }

                toDestroy.Clear();

            }
        }

        if (LoadedDecoders.Count == 0)
        {
            TheCamera.Render();
            yindex++;
            RenderTexture.active = ActiveRT;
            TempTex.ReadPixels(new Rect(0, 0, ActiveRT.width, ActiveRT.height), 0, 0);
            TempTex.Apply();

            ClearSourceMaterial();
        }

        RenderTexture.active = activePattern;


        watch.Stop();

        TargetMaterial.SetTexture("_MainTex", TempTex);
    }

    /// <summary>
    /// Reapplies the inspector's quality and color-depth settings from the component's context
    /// menu.
    /// </summary>
    [ContextMenu("ReSetRTQuality")]
    public void ReSetRTQuality()
    {
        SetRTQuality(RTQualitySetting, RTColorType);
    }

    //Used for OLD proceedure that was a single material route.
    [ContextMenu("RenderAndAssign")]
    public void RenderAndAssignRGBA_Old()
    {
        // Despite the menu label "RenderAndAssign", this runs a single pass over all eight Layer
        // fields into a newly created texture each call. It relies on ActiveRT having already been
        // set.
        Stopwatch watch = new Stopwatch();
        watch.Start();


        ClearSourceMaterial();
        SetSourceLayer(0, Layer0);
        PopulateAllLayers();
        TheCamera.Render();
        UnityEngine.Debug.Log(TheCamera.pixelWidth + ":" + TheCamera.pixelHeight);
        Texture2D newTex = new Texture2D(TheCamera.pixelWidth, TheCamera.pixelHeight, TextureFormat.RGB24, false);

        RenderTexture.active = ActiveRT;
        newTex.ReadPixels(new Rect(0, 0, ActiveRT.width, ActiveRT.height), 0, 0);
        newTex.Apply();

        watch.Stop();
        TargetMaterial.SetTexture("_MainTex", newTex);
        UnityEngine.Debug.Log("Elapsed:" + watch.ElapsedMilliseconds);
    }



    //Old Menu Items
    #region MenuItems

    [ContextMenu("ClearTarget")]
    public void ClearTarget()
    {
        // Only the material slot is cleared; TempTex itself is kept.
        TargetMaterial.SetTexture("_MainTex", null);
    }

    [ContextMenu("ClearSource")]
    public void ClearSource()
    {
        ClearSourceMaterial(true);
    }

    [ContextMenu("ClearBoth")]
    public void ClearBoth()
    {
        UnityEngine.Debug.Log("Clearing both!");
        ClearSourceMaterial(true);
        ClearTarget();
    }


    #endregion


}
