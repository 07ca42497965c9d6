/*
 * Composites a stack of layer textures by drawing PreviewMaterial again and again, where
 * "_MainTex" holds the result so far and "_Layer_1" the next layer, so each pass's output becomes
 * the input to the next. There are three routes: a camera render (RenderAndAssign,
 * RenderLayer_Camera), a blit whose result is read back into a Texture2D every layer (NPPM), and a
 * blit that ping-pongs between two temporary render textures and keeps the result on the GPU until
 * GetClonedTexture (PPM). Target size and format come from the quality settings set through
 * SetRTQuality. Temporary render textures are borrowed lazily by property getters and returned by
 * assigning to the property. For ping-pong, set UsePingPong, then call PreRenderSetup, then
 * RenderLayer once per layer, then GetClonedTexture, and finally PostRenderTeardown.
 */
using UnityEngine;
using System.Diagnostics;

public class TattooRenderer : ShaderBinaryBlend
{
    private TextureFormat TempTexFormat = TextureFormat.RGB24;

    public RenderTexture _tempRT;
    /// <summary>
    /// Borrows a temporary render texture on first read, sized RTTargetWidth by RTTargetHeight with
    /// no depth buffer and format RTFormat. With the defaults that is 1024x1024 RGB565. Assigning
    /// any value, even a non-null one, releases the texture and clears the field, so the next read
    /// borrows a fresh one that picks up any quality change.
    /// </summary>
    public RenderTexture ActiveRT
    {
        get
        {
            // Safeguard in case user invokes texture from null
            if (_tempRT == null)
            {
                _tempRT = RenderTexture.GetTemporary(RTTargetWidth, RTTargetHeight, 0, RTFormat);

                // Creates the GPU resource up front, so a camera or blit that targets the texture
                // right after this has something to draw into.
                if (!_tempRT.IsCreated())
                {
                    _tempRT.Create();
                }
            }

            return _tempRT;
        }
        set
        {
            RenderTexture.ReleaseTemporary(_tempRT);
            _tempRT = null;
        }
    }

    private RenderTexture _RT1;
    /// <summary>
    /// Same lazy borrow and release pattern as ActiveRT, but without the explicit Create. RT1 and
    /// RT2 are the pair used for ping-pong.
    /// </summary>
    public RenderTexture RT1
    {
        get
        {
            if (_RT1 == null)
            {
                _RT1 = RenderTexture.GetTemporary(RTTargetWidth, RTTargetHeight, 0, RTFormat);
            }

            return _RT1;
        }
        set
        {
            RenderTexture.ReleaseTemporary(_RT1);
            _RT1 = null;
        }
    }

    private RenderTexture _RT2;
    public RenderTexture RT2
    {
        get
        {
            if (_RT2 == null)
            {
                _RT2 = RenderTexture.GetTemporary(RTTargetWidth, RTTargetHeight, 0, RTFormat);
            }
            return _RT2;
        }
        set
        {
            RenderTexture.ReleaseTemporary(_RT2);
            _RT2 = null;
        }
    }

    /// <summary>
    /// In ping-pong mode baseRT holds the latest composite and is the blit source, while targetRT
    /// receives the next pass. The two are swapped after every layer.
    /// </summary>
    private RenderTexture baseRT;
    private RenderTexture targetRT;
    
    public Shader RGBA_Shader;
    public Shader RGB_A_Shader;
    
    public Color BaseColor;
    public Texture2D BaseTexture;

    public Color LayerColor;
    public Texture2D Layer;

    public Material PreviewMaterial;
    public Renderer TargetRenderer;

    public Texture2D RenderedTexture;
    
    public GameObject RendererObject;
    
    private Camera TheCamera;
    
    private string Owner = string.Empty;
    private bool DebugMode = false;

    /// <summary>
    /// Reset by PreRenderSetup and ResetRendererMaterial. Incremented once per pass in the NPPM and
    /// camera routes.
    /// </summary>
    private int count;

    private Texture2D DefaultOpaque;

    /// <summary>
    /// Builds a 2x2 all-white texture that TestCurrentBlit uses as its blit source. Also switches
    /// PreviewMaterial to RGB_A_Shader, so PreviewMaterial must already be assigned.
    /// </summary>
    void Start()
    {
        DefaultOpaque = new Texture2D(2,2);
        for (int x = 0; x < 2; x++)
        {
            for (int y = 0; y < 2; y++)
            {
                DefaultOpaque.SetPixel(x,y,Color.white);
            }
        }
        DefaultOpaque.Apply(false);
        DefaultOpaque.name = "DefaultOne";

        PreviewMaterial.shader = RGB_A_Shader;
    }

    public void SetTempTexFormat(TextureFormat texfmt)
    {
        this.TempTexFormat = texfmt;
    }

    /// <summary>
    /// The defaults give a square 1024x1024 RGB565 target until SetRTQuality is called.
    /// </summary>
    private Quality RTQuality = Quality.R1024;
    private Colorbits RTColortype = Colorbits.RGB565;

    private bool SquareRT = true;

    /// <summary>
    /// In non-square mode the width is twice the height, for example R1024 gives 2048x1024. An enum
    /// value not listed here falls through to a width of 0.
    /// </summary>
    public int RTTargetWidth
    {
        get
        {
            if (SquareRT)
            {
                switch (RTQuality)
                {
                    case Quality.R4096:
                        return 4096;
                    case Quality.R2048:
                        return 2048;
                    case Quality.R1024:
                        return 1024;
                    case Quality.R512:
                        return 512;
                    case Quality.R256:
                        return 256;
                    case Quality.R128:
                        return 128;
                    case Quality.R64:
                        return 64;

                }
            }
            else
            {
                switch (RTQuality)
                {
                    case Quality.R4096:
                        return 8192;
                    case Quality.R2048:
                        return 4096;
                    case Quality.R1024:
                        return 2048;
                    case Quality.R512:
                        return 1024;
                    case Quality.R256:
                        return 512;
                    case Quality.R128:
                        return 256;
                    case Quality.R64:
                        return 128;
                }

            }

            return 0;
        }
    }

    /// <summary>
    /// Ignores SquareRT, so only the width changes with the square setting. An unlisted value falls
    /// back to 64.
    /// </summary>
    public int RTTargetHeight
    {
        get
        {
            switch (RTQuality)
            {
                case Quality.R4096:
                    return 4096;
                case Quality.R2048:
                    return 2048;
                case Quality.R1024:
                    return 1024;
                case Quality.R512:
                    return 512;
                case Quality.R256:
                    return 256;
                case Quality.R128:
                    return 128;
                case Quality.R64:
                    return 64;
            }



            return 64;
        }
    }

    /// <summary>
    /// An unlisted value falls back to RGB565, which has no alpha channel.
    /// </summary>
    public RenderTextureFormat RTFormat
    {
        get
        {
            switch (RTColortype)
            {
                case Colorbits.RGB565:
                    return RenderTextureFormat.RGB565;
                case Colorbits.ARGB:
                    return RenderTextureFormat.ARGB32;
                case Colorbits.Default:
                    return RenderTextureFormat.Default;
            }

            return RenderTextureFormat.RGB565;
        }
    }

    /// <summary>
    /// Only affects textures borrowed later. An ActiveRT or RT1/RT2 already held keeps its old size
    /// until it is released by assigning to it or by PostRenderTeardown.
    /// </summary>
    public void SetRTQuality(Quality Quality, Colorbits Colortype, bool square = true)
    {
        RTQuality = Quality;
        RTColortype = Colortype;
        SquareRT = square;
    }

    /// <summary>
    /// Renders the camera once into ActiveRT with BaseTexture and Layer bound. It reads the result
    /// into a new RGB24 texture the size of the camera's pixel rect, which follows the target
    /// texture, then restores the camera's original target.
    /// </summary>
    [ContextMenu("Render")]
    public void RenderAndAssignAsBase()
    {
        TheCamera = GetComponent<Camera>();

        RenderTexture RT = TheCamera.targetTexture;
        TheCamera.targetTexture = ActiveRT;

        PreviewMaterial.SetTexture("_MainTex", BaseTexture);
        PreviewMaterial.SetTexture("_Layer_0", Layer);

        // ReadPixels copies from RenderTexture.active, so the render target must be made active
        // before the readback below.
        RenderTexture.active = TheCamera.targetTexture;

        TheCamera.Render();

        RenderedTexture = new Texture2D(TheCamera.pixelWidth, TheCamera.pixelHeight, TextureFormat.RGB24, false);
        RenderedTexture.ReadPixels(new Rect(0, 0, RenderedTexture.width, RenderedTexture.height), 0, 0);
        RenderedTexture.Apply();

        TheCamera.targetTexture = RT;
    }

    [ContextMenu("AssignToPreview")]
    public void AssignToPreview()
    {
        // No-op
    }

    /// <summary>
    /// Writes to sharedMaterial, so every renderer using that material sees the new texture.
    /// </summary>
    [ContextMenu("AssignToTarget")]
    public void AssignToTarget()
    {
        if (TargetRenderer != null)
        {
            Material mat = TargetRenderer.sharedMaterial;
            mat.SetTexture("_MainTex", RenderedTexture);
        }
    }

    [ContextMenu("RenderAndAssignFollowLayer")]
    public void RenderAndAssign()
    {
        Camera renderCamera = GetComponent<Camera>();

        RenderTexture RT = renderCamera.targetTexture;
        renderCamera.targetTexture = ActiveRT;
        RenderTexture.active = renderCamera.targetTexture;

        // Had to reverse as shader adds stuff together ( needed base to be opaque in order to show )
        // so initial texture has to be empty and it will be base for next
        PreviewMaterial.SetTexture("_MainTex", null);
        PreviewMaterial.SetColor("_Color", Color.white);
        PreviewMaterial.SetTexture("_Layer_1", null);
        PreviewMaterial.SetColor("_Color_1", Color.white);

        LayerRenderer layerRenderer = GetComponent<LayerRenderer>();

        RendererObject.SetActive(true);

        if (layerRenderer != null && layerRenderer.Layers != null && layerRenderer.Layers.Length > 0)
        {
            // For each layer
            for (int i = 0; i < layerRenderer.Layers.Length; i++)
            {
                UnityEngine.Debug.Log("Doing layer :" + i);

                Texture2D layerTexture = layerRenderer.Layers[i].Texture;
                Vector2 layerTiling = layerRenderer.Layers[i].Tiling;
                Vector2 layerOffset = layerRenderer.Layers[i].Offset;
                Color layerColor = layerRenderer.Layers[i].Color;
                // Converts degrees to radians for the shader, for example 90 degrees becomes about
                // 1.5708.
                float layerRot = layerRenderer.Layers[i].RotDegrees * Mathf.PI / 180f;

                PreviewMaterial.SetTexture("_Layer_1", layerTexture);
                PreviewMaterial.SetTextureScale("_Layer_1", layerTiling);
                PreviewMaterial.SetTextureOffset("_Layer_1", layerOffset);
                PreviewMaterial.SetColor("_Color_1", layerColor);

                PreviewMaterial.SetFloat("_Rotation", layerRot);

                renderCamera.Render();

                // A new Texture2D is allocated on every layer here. The previous one is
                // destroyed first.
                if (RenderedTexture != null)
                {
                    // The previous readback is still bound as "_MainTex" at this point. It has
                    // already been drawn from by the render above and is rebound to the new
                    // texture a few lines below.
                    DestroyImmediate(RenderedTexture);
                }
                RenderedTexture = new Texture2D(renderCamera.pixelWidth, renderCamera.pixelHeight, TextureFormat.RGB24, false);
                RenderedTexture.ReadPixels(new Rect(0, 0, RenderedTexture.width, RenderedTexture.height), 0, 0);
                RenderedTexture.Apply();

                PreviewMaterial.SetTexture("_MainTex", RenderedTexture);
                // Resets scale, offset and tint so the previous result is sampled one to one and
                // untinted on the next pass.
                PreviewMaterial.SetTextureScale("_MainTex", Vector2.one);
                PreviewMaterial.SetTextureOffset("_MainTex", Vector2.zero);
                PreviewMaterial.SetColor("_Color", Color.white);
            }
        }

        RendererObject.SetActive(false);

        renderCamera.targetTexture = RT;
        // Runs after the camera target is restored, handing the final composite to TargetRenderer.
        AssignToTarget();
    }

    /// <summary>
    /// Destroys a Texture2D bound as "_MainTex" (a readback made by this class) but leaves render
    /// textures alone, since those are temporaries returned through the property setters. It then
    /// clears the material bindings and the pass counter. "_Layer_1A" is cleared only for shaders
    /// whose name ends in "ETC1".
    /// </summary>
    public void ResetRendererMaterial()
    {
        Texture texMainTex = PreviewMaterial.GetTexture("_MainTex");
        if (texMainTex != null && !(texMainTex is RenderTexture))
        {
            // No need to release it, we created it ourselves not taken from TemporaryRT
            Texture2D texMant2D = (Texture2D)PreviewMaterial.GetTexture("_MainTex");
            DestroyImmediate(texMant2D);

            RenderedTexture = null;
        }
        PreviewMaterial.SetTexture("_MainTex", null);
        PreviewMaterial.SetColor("_Color", Color.white);
        PreviewMaterial.SetTexture("_Layer_1", null);
        PreviewMaterial.SetColor("_Color_1", Color.white);
        if (PreviewMaterial.shader.name.EndsWith("ETC1")) {
            PreviewMaterial.SetTexture("_Layer_1A", null);
        }
        count = 0;
    }

    public Texture2D GetDefaultOpaque()
    {
        return DefaultOpaque;
    }

    public void RenderLayer(LayerProperties layerProps)
    {
        RenderLayer_Blit(layerProps);
    }

#region Blit Capability
    private bool _modePingPong;
    
    public bool UsePingPong
    {
        get { return _modePingPong; }
        set { _modePingPong = value; }
    }
    /// <summary>
    /// In ping-pong mode, borrows RT1 and RT2, clears the base to transparent black and binds it as
    /// "_MainTex", so the first layer composites onto an empty image. Without ping-pong it only
    /// records the owner and debug flag and resets the counter.
    /// </summary>
    public void PreRenderSetup(string owner = "", bool debug = false)
    {
        Owner = owner;
		count = 0;

        DebugMode = debug;

        if (UsePingPong)
        {
            baseRT = RT1;
            targetRT = RT2;

            RenderTexture currActive = RenderTexture.active;

            RenderTexture.active = baseRT;
            // GL.Clear acts on the active render texture, hence the switch before it and the
            // restore after it.
            GL.Clear(true,true,new Color(0f,0f,0f,0f));

            RenderTexture.active = currActive;

            PreviewMaterial.SetTexture("_MainTex", baseRT);
            PreviewMaterial.SetTextureScale("_MainTex", Vector2.one);
            PreviewMaterial.SetTextureOffset("_MainTex", Vector2.zero);
            PreviewMaterial.SetColor("_Color", Color.white);
        }
    }

    /// <summary>
    /// Returns both ping-pong textures. Call it only after GetClonedTexture, because that method
    /// reads baseRT.
    /// </summary>
    public void PostRenderTeardown()
    {
        if (UsePingPong)
        {
            baseRT = null;
            targetRT = null;
            RT1 = null;
            RT2 = null;
        }
    }

    public void RenderLayer_Blit(LayerProperties layerProps)
    {
        if (UsePingPong)
        {
            RenderLayer_Blit_PPM(layerProps);
        }
        else
        {
            RenderLayer_Blit_NPPM(layerProps);
        }
    }

    /// <summary>
    /// Blits baseRT through the material into targetRT, binds the new result as "_MainTex" and
    /// swaps the pair. After setup (base RT1, target RT2), layer A writes RT2 and the swap makes
    /// RT2 the base. Layer B then writes RT1 and makes RT1 the base. So baseRT always holds the
    /// latest composite.
    /// </summary>
    public void RenderLayer_Blit_PPM(LayerProperties layerProps)
    {
        Texture2D layerTexture = layerProps.Texture;
        Texture2D layerTextureAlpha = layerProps.TextureAlpha;
        Vector2 layerTiling = layerProps.Tiling;
        Vector2 layerOffset = layerProps.Offset;
        Color layerColor = layerProps.Color;
        float layerRot = layerProps.RotDegrees * Mathf.PI / 180f;

        PreviewMaterial.SetTexture("_Layer_1", layerTexture);
        PreviewMaterial.SetTextureScale("_Layer_1", layerTiling);
        PreviewMaterial.SetTextureOffset("_Layer_1", layerOffset);
        PreviewMaterial.SetColor("_Color_1", layerColor);
        PreviewMaterial.SetFloat("_Rotation", layerRot);
        
        if (PreviewMaterial.HasProperty("_Layer_1A"))
        {
            PreviewMaterial.SetTexture("_Layer_1A", layerTextureAlpha);
        }
        
        RenderTexture dstRT = targetRT;
        RenderTexture prevActive = RenderTexture.active;
        

        RenderTexture.active = dstRT; 
        
        // The blit overwrites the whole target, so its old contents do not need to be kept.
        dstRT.DiscardContents();


        Graphics.SetRenderTarget(dstRT);
        
        Graphics.Blit(baseRT, PreviewMaterial);
        
        PreviewMaterial.SetTexture("_MainTex", targetRT);
        PreviewMaterial.SetTextureScale("_MainTex", Vector2.one);
        PreviewMaterial.SetTextureOffset("_MainTex", Vector2.zero);
        PreviewMaterial.SetColor("_Color", Color.white);

        RenderTexture temp = targetRT;
        targetRT = baseRT;
        baseRT = temp;

        RenderTexture.active = prevActive;
        // Returns any texture ActiveRT is holding. This route draws only into the ping-pong pair.
        ActiveRT = null;
    }

    /// <summary>
    /// Blits the current "_MainTex" through the material into a freshly borrowed ActiveRT, reads it
    /// back into RenderedTexture and binds that as the next "_MainTex". The cast requires
    /// "_MainTex" to be a Texture2D or null. A render texture left there by ping-pong setup would
    /// throw, so ResetRendererMaterial belongs between the two modes.
    /// </summary>
    public void RenderLayer_Blit_NPPM(LayerProperties layerProps)
    {
        Texture2D layerTexture = layerProps.Texture;
        Texture2D layerTextureAlpha = layerProps.TextureAlpha;
        Vector2 layerTiling = layerProps.Tiling;
        Vector2 layerOffset = layerProps.Offset;
        Color layerColor = layerProps.Color;
        float layerRot = layerProps.RotDegrees * Mathf.PI / 180f;
        PreviewMaterial.SetTexture("_Layer_1", layerTexture);
        PreviewMaterial.SetTextureScale("_Layer_1", layerTiling);
        PreviewMaterial.SetTextureOffset("_Layer_1", layerOffset);
        PreviewMaterial.SetColor("_Color_1", layerColor);
        PreviewMaterial.SetFloat("_Rotation", layerRot);

        if (PreviewMaterial.HasProperty("_Layer_1A"))
        {
            PreviewMaterial.SetTexture("_Layer_1A", layerTextureAlpha);
        }

        RenderTexture RT = ActiveRT;
        RenderTexture prevActive = RenderTexture.active;
        RenderTexture.active = RT;

        Texture2D MainTex = (Texture2D)PreviewMaterial.GetTexture("_MainTex");
        
        Graphics.SetRenderTarget(RT);
        Graphics.Blit(MainTex, PreviewMaterial);

        // A readback texture is allocated for the first pass, or when the size no longer matches,
        // for example after SetRTQuality changes the target size. Otherwise RenderedTexture is
        // overwritten in place.
        if (MainTex == null)
        {
            RenderedTexture = new Texture2D(RT.width, RT.height, TextureFormat.RGB24, false);
            RenderedTexture.name = "TattooRenderedTemp_Preview";
        }
        else if (MainTex.width != RT.width || MainTex.height != RT.height)
        {
            DestroyImmediate(RenderedTexture);
            RenderedTexture = new Texture2D(RT.width, RT.height, TextureFormat.RGB24, false);
            RenderedTexture.name = "TattooRenderedTemp_Preview";
        }
        // Reads from RT, which was made active above.
        RenderedTexture.ReadPixels(new Rect(0, 0, RT.width, RT.height), 0, 0);
        RenderedTexture.Apply();

        PreviewMaterial.SetTexture("_MainTex", RenderedTexture);
        PreviewMaterial.SetTextureScale("_MainTex", Vector2.one);
        PreviewMaterial.SetTextureOffset("_MainTex", Vector2.zero);
        PreviewMaterial.SetColor("_Color", Color.white);

        RenderTexture.active = prevActive;
        // Releases the target only after the readback, so the next layer borrows a fresh one.
        ActiveRT = null;
        
        count++;
    }
#endregion

#region Camera Rendering Capability
    /// <summary>
    /// Camera version of a single layer pass. RendererObject is enabled only for the render. The
    /// texture currently bound as "_MainTex" is reused as the readback destination, so the new
    /// render overwrites the previous result in place.
    /// </summary>
    public void RenderLayer_Camera(LayerProperties layerProps)
    {
        RendererObject.SetActive(true);

        Camera renderCamera = GetComponent<Camera>();
        RenderTexture RT = renderCamera.targetTexture;
        renderCamera.targetTexture = ActiveRT;
        RenderTexture.active = renderCamera.targetTexture;

        Texture2D layerTexture = layerProps.Texture;
        Texture2D layerTextureAlpha = layerProps.TextureAlpha;
        Vector2 layerTiling = layerProps.Tiling;
        Vector2 layerOffset = layerProps.Offset;
        Color layerColor = layerProps.Color;
        float layerRot = layerProps.RotDegrees * Mathf.PI / 180f;

        PreviewMaterial.SetTexture("_Layer_1", layerTexture);
        PreviewMaterial.SetTextureScale("_Layer_1", layerTiling);
        PreviewMaterial.SetTextureOffset("_Layer_1", layerOffset);
        PreviewMaterial.SetColor("_Color_1", layerColor);
        PreviewMaterial.SetFloat("_Rotation", layerRot);

        if (PreviewMaterial.HasProperty("_Layer_1A"))
        {
            PreviewMaterial.SetTexture("_Layer_1A", layerTextureAlpha);
        }

        renderCamera.Render();
        
        RenderedTexture = (Texture2D)PreviewMaterial.GetTexture("_MainTex");

        if (RenderedTexture == null)
        {
            RenderedTexture = new Texture2D(renderCamera.pixelWidth, renderCamera.pixelHeight, TextureFormat.RGB24, false);
            RenderedTexture.name = "TattooRenderedTemp_Preview";
        }
        else if (RenderedTexture.width != renderCamera.pixelWidth)
        {
            DestroyImmediate(RenderedTexture);
            RenderedTexture = new Texture2D(renderCamera.pixelWidth, renderCamera.pixelHeight, TextureFormat.RGB24, false);
            RenderedTexture.name = "TattooRenderedTemp_Preview";
        }
        RenderedTexture.ReadPixels(new Rect(0, 0, RenderedTexture.width, RenderedTexture.height), 0, 0);
        RenderedTexture.Apply();

        PreviewMaterial.SetTexture("_MainTex", RenderedTexture);
        PreviewMaterial.SetTextureScale("_MainTex", Vector2.one);
        PreviewMaterial.SetTextureOffset("_MainTex", Vector2.zero);
        PreviewMaterial.SetColor("_Color", Color.white);

        renderCamera.targetTexture = RT;
        RendererObject.SetActive(false);

        // The camera target was restored above, so the borrowed texture can be released here.
        ActiveRT = null;

        count++;
    }

#endregion


    /// <summary>
    /// Holds the last readback from the NPPM or camera route. The ping-pong route does not update
    /// it.
    /// </summary>
    public Texture2D GetTargetTexture()
    {
        return RenderedTexture;
    }
        
    public Texture2D GetClonedTexture(bool compressed = true, string owner = "")
    {
        if (UsePingPong)
        {
            return GetClonedTexture_PPM(compressed, owner);
        }
        else
        {
            return GetClonedTexture_NPPM(compressed);
        }
    }

    /// <summary>
    /// Copies baseRT, the latest ping-pong composite, into a new RGB24 texture, timing each step.
    /// Uncompressed, that copy is returned and the timings are logged. Otherwise it is encoded with
    /// ETC1Encoder and the intermediate copy is destroyed. Either way the result is a new texture
    /// separate from the render textures.
    /// </summary>
    public Texture2D GetClonedTexture_PPM(bool compressed = true, string owner = "")
    {
        long l1 = 0;
        long l2 = 0;
        long l3 = 0;
        long l4 = 0;
        Stopwatch watch = new Stopwatch();
        watch.Start();
        RenderTexture curr = RenderTexture.active;
        RenderTexture.active = baseRT;
        Texture2D tex = new Texture2D(baseRT.width, baseRT.height, TextureFormat.RGB24, false);
        l1 = watch.ElapsedMilliseconds;
        // The final false skips recalculating mipmaps, since the texture is created without any.
        tex.ReadPixels(new Rect(0, 0, baseRT.width, baseRT.height), 0, 0, false);
        l2 = watch.ElapsedMilliseconds;
        tex.Apply();
        l3 = watch.ElapsedMilliseconds;
        RenderTexture.active = curr;
        if (!compressed) {
            tex.name = "TattooRenderedPPM";
            UnityEngine.Debug.Log("NC:" + l1 + ":" + l2 + ":" + l3 + "(" + baseRT.width + "," + baseRT.height + "):" + owner);
            return tex;
        }
        Texture2D compressedTex = null;

        compressedTex = ETC1Encoder.EncodeETC1(tex);

        l4 = watch.ElapsedMilliseconds;
        compressedTex.name = "TattooRenderedTempPPM_Compressed";
        DestroyImmediate(tex);
        watch.Stop();
        return compressedTex;
    }

    /// <summary>
    /// The uncompressed path copies RenderedTexture with Instantiate. Apply(false, true) uploads
    /// the copy and marks it no longer readable, which drops its CPU-side pixel copy. The
    /// compressed path encodes RenderedTexture directly and leaves it as it is.
    /// </summary>
    public Texture2D GetClonedTexture_NPPM(bool compressed = true)
    {
        Texture2D tex = null;
        if (! compressed) {
            tex = (Texture2D)Instantiate(GetTargetTexture());
            tex.name = "TattooRenderedTemp";
            tex.Apply(false, true);
            return tex;
        }

        Stopwatch watch = new Stopwatch();
        watch.Start();
        tex = ETC1Encoder.EncodeETC1(GetTargetTexture());
        tex.name = "TattooRenderedTemp_Compressed";
        watch.Stop();
        return tex;
    }

    /// <summary>
    /// Blits the 2x2 white texture from Start through the material into ActiveRT, so it needs Start
    /// to have run.
    /// </summary>
    [ContextMenu("TestBlit")]
    public void TestCurrentBlit()
    {
        // DEBUG - just blit out - thi is simulating the Layer_0 logic without the single function
        RenderTexture RT = ActiveRT;
        Graphics.SetRenderTarget(RT);

        // Had to reverse as shader adds stuff together ( needed base to be opaque in order to show )
        // so initial texture has to be empty and it will be base for next
        Graphics.Blit(GetDefaultOpaque(), PreviewMaterial);
    }

    /// <summary>
    /// SetRenderTarget also makes RT the active render texture, which is where ReadPixels copies
    /// from.
    /// </summary>
    [ContextMenu("CopyBlit")]
    public void CopyBlit()
    {
        // DEBUG - just blit out - thi is simulating the Layer_0 logic without the single function
        RenderTexture RT = ActiveRT;
        Graphics.SetRenderTarget(RT);

        RenderedTexture = new Texture2D(RT.width, RT.height, TextureFormat.RGB24, false);
        RenderedTexture.name = "CopyBlit";
        RenderedTexture.ReadPixels(new Rect(0, 0, RT.width, RT.height), 0, 0);
        RenderedTexture.Apply();
    }
    
}
