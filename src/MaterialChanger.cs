/*
 * Edits the texture, UV tiling and offset, and color of renderers by passing every call through to
 * the assigned MaterialPropertyBlockSetter, so the setter holds all the state. Each texture edit
 * reads the current tiling-and-offset vector, changes one part, and writes the whole vector back.
 * A horizontal flip negates the x tiling and mirrors the x offset. The vertical offset steps move
 * w by OffsetAmount, clamped to OffsetMin..OffsetMax.
 */
using UnityEngine;
using System.Collections.Generic;
using EvdaFen.Solvavo;

public class MaterialChanger : MonoBehaviour
{
    public Texture TextureToUse;
    public MaterialPropertyBlockSetter MaterialPropertyBlockSetter;

    /// <summary>
    /// Reads through to the setter on each access; no list is kept here.
    /// </summary>
    public List<Renderer> Renderers
    {
        get
        {
            return MaterialPropertyBlockSetter.Renderers;
        }
    }
    
    public List<Texture> Textures = new List<Texture>();

    /// <summary>
    /// The step for each OffsetTextureUp or OffsetTextureDown call; with the defaults, w moves by
    /// 0.1 and stops at -0.9 or 0.9.
    /// </summary>
    public float OffsetAmount = 0.1f;
    public float OffsetMin = -0.9f;
    public float OffsetMax = 0.9f;

    [AdvancedInspector.Inspect]
    public void UseTexture()
    {
        // The texture is handed to the setter before UseTexture runs, so the setter applies this
        // component's choice.
        MaterialPropertyBlockSetter.TextureToUse = TextureToUse;
        MaterialPropertyBlockSetter.UseTexture();
    }
    
    [AdvancedInspector.Inspect]
    public void FlipTexture()
    {
        Vector4 tilingAndOffset = MaterialPropertyBlockSetter.GetTextureTilingAndOffset();
        // Taking x as the horizontal tiling and z as the horizontal offset, negating x and setting
        // z to 1 - z mirrors the image about its center. For example, tiling 1 with offset 0
        // becomes tiling -1 with offset 1, so UVs 0..1 read 1..0. A second flip restores the
        // original values.
        tilingAndOffset.x *= -1;
        tilingAndOffset.z = 1 - tilingAndOffset.z;
        MaterialPropertyBlockSetter.SetTextureTilingAndOffset(tilingAndOffset);
    }
    
    public bool IsTextureFlipped()
    {
        // A negative horizontal tiling counts as flipped, and FlipTexture toggles its sign.
        return MaterialPropertyBlockSetter.GetTextureTilingAndOffset().x < 0;
    }

    [AdvancedInspector.Inspect]
    public void OffsetTextureUp()
    {
        Vector4 tilingAndOffset = MaterialPropertyBlockSetter.GetTextureTilingAndOffset();
        // Up decreases w, and Max clamps it at OffsetMin: from -0.85 with a 0.1 step, -0.95
        // becomes -0.9.
        tilingAndOffset.w = Mathf.Max(tilingAndOffset.w - OffsetAmount, OffsetMin);
        MaterialPropertyBlockSetter.SetTextureTilingAndOffset(tilingAndOffset);
    }

    [AdvancedInspector.Inspect]
    public void OffsetTextureDown()
    {
        Vector4 tilingAndOffset = MaterialPropertyBlockSetter.GetTextureTilingAndOffset();
        // Down increases w, and Min clamps it at OffsetMax.
        tilingAndOffset.w = Mathf.Min(tilingAndOffset.w + OffsetAmount, OffsetMax);
        MaterialPropertyBlockSetter.SetTextureTilingAndOffset(tilingAndOffset);
    }

    public Vector4 GetTextureTilingAndOffset()
    {
        return MaterialPropertyBlockSetter.GetTextureTilingAndOffset();
    }

    public void SetTextureTilingAndOffset(Vector4 textureTilingAndOffset)
    {
        MaterialPropertyBlockSetter.SetTextureTilingAndOffset(textureTilingAndOffset);
    }

    public Color GetColor()
    {

        return MaterialPropertyBlockSetter.GetColor();
    }

    public void SetColor(Color color)
    {
        MaterialPropertyBlockSetter.SetColor(color);
    }
}
