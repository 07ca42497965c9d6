/*
 * Renders a stack of textures through a TattooRenderer found by tag and stores the cloned result
 * in Result. It can also re-render every MaterialComponent under a tagged character root.
 * TestTattoRendering is the context-menu entry that calls the main routine with timing logged.
 */
using UnityEngine;
using System.Diagnostics;

public class LayeredRendererTester : MonoBehaviour
{
    public Texture2D[] TextureLayers;
    public Texture2D Result;
    public bool PingPongMode = false;
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    [ContextMenu("TestLayered Rendering")]
    public void TestTattoRendering()
    {
        TestLayeredRendering(PingPongMode, logTiming: true);
    }


    /// <summary>
    /// Requires a scene object tagged TattooRenderer that carries a TattooRenderer component. The
    /// locals start null, so the lookups always run, and tr is used afterwards without another null
    /// check.
    /// </summary>
    public void TestLayeredRendering(bool PingPong = false, bool logTiming = false)
    {
        GameObject CharacterRoot = null;
        TattooRenderer tr = null;
        LayerRenderer lr = null;
        var sw = new Stopwatch();
        sw.Start();

        if (CharacterRoot == null)
		{
			CharacterRoot = GameObject.FindGameObjectWithTag("TattooRenderer");
		}
        if (CharacterRoot != null)
        {
            if (tr == null)
                tr = CharacterRoot.GetComponent<TattooRenderer>();
            if (lr == null)
                lr = CharacterRoot.GetComponent<LayerRenderer>();
            tr.ResetRendererMaterial();
        }

        tr.SetRTQuality(ShaderBinaryBlend.Quality.R512, ShaderBinaryBlend.Colorbits.ARGB, true);
        tr.SetTempTexFormat(TextureFormat.RGB24);
        tr.UsePingPong = PingPong;
        tr.PreRenderSetup("");
        

        // Null entries in TextureLayers are skipped. Each remaining texture is rendered as its own
        // layer with default LayerProperties.
        for (int i = 0;i<TextureLayers.Length;i++)
        {
            if (TextureLayers[i]!=null)
            {
                LayerProperties lp = new LayerProperties();
                lp.Texture = TextureLayers[i];
                tr.RenderLayer(lp);
            }
        }
        Texture2D tex = null;
        
        // elapsed covers setup and layer rendering; elapsed2 minus elapsed covers cloning the
        // texture and teardown.
        long elapsed = sw.ElapsedMilliseconds;
        tex = tr.GetClonedTexture();
        tr.PostRenderTeardown();
        long elapsed2 = sw.ElapsedMilliseconds;
        sw.Stop();
        // The previous Result is destroyed before it is replaced, so repeated runs do not pile up
        // textures.
        if (Result != null)
        {
            UnityEngine.GameObject.DestroyImmediate(Result);
        }
        Result = tex;

        if (logTiming == true)
        {
            UnityEngine.Debug.Log("Tattoo rendering:" + PingPong + ":" + elapsed + ":" + (elapsed2 - elapsed));
        }

    }

    [ContextMenu("RefreshAvatarMaterials")]
    public void RefreshAvatarMaterials()
    {
        GameObject CharacterRoot = GameObject.FindGameObjectWithTag("CharacterRoot");
        if (CharacterRoot != null)
        {
            // Passing true includes inactive children in the search.
            var foundMaterialComp = CharacterRoot.GetComponentsInChildren<MaterialComponent>(true);
            foreach (MaterialComponent tempmc in foundMaterialComp)
            {
                tempmc.RenderMaterial(false);   
            }
        }
    }
}
