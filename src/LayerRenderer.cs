/*
 * Holds per-layer texture, colour, tiling, offset and rotation settings in a serializable class,
 * plus a component that keeps an array of them.
 */
using UnityEngine;
using System;

[Serializable]
public class LayerProperties
{
    public Texture2D Texture;
    public Texture2D TextureAlpha;
    public Color Color;
    public Vector2 Tiling;
    public Vector2 Offset;
    public float RotDegrees;

    /// <summary>
    /// Defaults are white colour, unit tiling, zero offset and no rotation. A layer given only a
    /// Texture, as LayeredRendererTester creates, keeps these values.
    /// </summary>
    public LayerProperties()
    {
        Color = UnityEngine.Color.white;
        Tiling=UnityEngine.Vector2.one;
        Offset=UnityEngine.Vector2.zero;
        RotDegrees = 0;
        Texture=null;
        TextureAlpha=null;
    }
}

public class LayerRenderer : MonoBehaviour
{
    public LayerProperties[] Layers;
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Assigns an empty array rather than null, so loops over Layers see zero entries.
    /// </summary>
    public void ClearAllLayers()
    {
        Layers = new LayerProperties[0];
    }


    
}
