/*
 * A texture-compression harness. It feeds TestTexture's pixels to a native ETC1 encoder, a managed
 * PVRTC encoder and a native PVRTC encoder, logs timings, and shows results on up to three
 * materials. Pixel arrays are pinned with GCHandles so native code can read them, and the handles
 * are freed after the native calls. A managed half-scale routine samples ETC1 block data down to
 * smaller sizes, and SearchAndReduce applies it in place to every loaded ETC1 texture.
 * DestroyAllTextures clears the three materials' main textures, and a coroutine repeats an
 * encode-and-destroy cycle 500 times.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Runtime.InteropServices;
using System.Collections.Generic;

public class NativePluginsDebugger : MonoBehaviour
{
    public Texture2D TestTexture;
    public Material TargetMat;
    public Material TargetMat2;
    public Material TargetMat3;

    void Start()
    {

    }

    void Update()
    {

    }

    [ContextMenu("Init ETC1 plugin")]
    public void InitETC1()
    {
        ETC1EncoderWrapper.InitLibrary();

    }

    [ContextMenu("CompressETC1")]
    public void CompressETC1()
    {
        ETC1EncoderWrapper.InitLibrary();
        long totalTime = 0;
        // With no TestTexture, nothing happens after the library is initialized.
        if (TestTexture != null)
        {
            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();

            sw.Start();
            byte[] buff = TestTexture.GetRawTextureData();

            // Two parallel arrays: the handles keep each mip's pixel array pinned, and argbBuff
            // holds the matching addresses for the native side.
            GCHandle[] buffTmp = new GCHandle[TestTexture.mipmapCount];
            IntPtr[] argbBuff = new IntPtr[TestTexture.mipmapCount];
            try
            {
                for (int m = 0; m < TestTexture.mipmapCount; m++)
                {
                    Color32[] colors = TestTexture.GetPixels32(m);
                    // Pinning keeps the garbage collector from moving the array while native code
                    // reads it through a raw pointer.
                    buffTmp[m] = GCHandle.Alloc(colors, GCHandleType.Pinned);
                    argbBuff[m] = buffTmp[m].AddrOfPinnedObject();
                }
            }
            catch (Exception)
            {
                // If reading or pinning fails partway, the handles already made are freed before
                // returning; slots never filled are default handles, whose IsAllocated is false.
                for (int m = 0; m < TestTexture.mipmapCount; m++)
                {
                    if (buffTmp[m].IsAllocated)
                    {
                        buffTmp[m].Free();
                    }
                }
                return;
            }
            // Covers only pixel reading and pinning; the stopwatch keeps running through
            // compression.
            totalTime = sw.ElapsedMilliseconds;
            // Returns a native compressor handle that the compress, size and copy calls then use.
            IntPtr id = ETC1EncoderWrapper.GenTextureCompressor(TestTexture.width, TestTexture.height, TestTexture.mipmapCount, argbBuff);

            ETC1EncoderWrapper.CompressTexture(id);

            // The size is read after compression, so the managed buffer is allocated at exactly
            // that length.
            int length = ETC1EncoderWrapper.GetCompressedDataSize(id);
            sw.Stop();
            Debug.Log("Compressed size:" + length + ":" + sw.ElapsedMilliseconds);
            sw.Reset();
            sw.Start();
            byte[] arr = new byte[length];
            // The destination is pinned only for the copy and released right after it.
            GCHandle tmpT = GCHandle.Alloc(arr, GCHandleType.Pinned);
            IntPtr pT = tmpT.AddrOfPinnedObject();
            ETC1EncoderWrapper.CopyCompressedData(id, pT);
            tmpT.Free();
            for (int m = 0; m < buffTmp.Length; m++)
            {
                buffTmp[m].Free();
            }
            sw.Stop();
            Debug.Log("Done copy:" + sw.ElapsedMilliseconds);

            // ETC_RGB4 stores 4 bits per pixel, so a 256x256 level needs 32768 bytes.
            Texture2D target = new Texture2D(TestTexture.width, TestTexture.height, TextureFormat.ETC_RGB4, false);
            target.LoadRawTextureData(arr);
            target.Apply();

            System.Diagnostics.Stopwatch sw2 = new System.Diagnostics.Stopwatch();
            sw2.Reset();
            sw2.Start();

            // GetPixels32 decodes the ETC1 data back into width*height 32-bit colors.
            Color32[] pixels = target.GetPixels32();
            sw.Stop();
            Debug.Log("Color length:" + pixels.Length + ":" + sw2.ElapsedMilliseconds);

            Texture2D target2 = new Texture2D(TestTexture.width, TestTexture.height, TextureFormat.RGBA32, false);
            target2.SetPixels32(pixels);
            target2.Apply();

            Byte[] bytes = target2.EncodeToPNG();
            // FileMode.Create overwrites any existing file; the relative path resolves against the
            // process's current directory.
            FileStream file = File.Open("testpngWP.png", FileMode.Create);
            file.Write(bytes, 0, bytes.Length);
            file.Close();

            TargetMat.SetTexture("_MainTex", target);
        }
    }

    [ContextMenu("CompressPVRTC")]
    public void CompressPVRTC()
    {
        System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
        sw.Reset();
        sw.Start();
        PvrtcCompress pc = new PvrtcCompress();

        byte[] buff = pc.EncodeRgb4Bpp(TestTexture);
        sw.Stop();
        Debug.Log("PVRTC compress:" + sw.ElapsedMilliseconds);
        sw.Reset();

        sw.Start();
        GCHandle pinnedT, buffPinned;
        Color32[] p = TestTexture.GetPixels32();
        pinnedT = GCHandle.Alloc(p, GCHandleType.Pinned);
        IntPtr pT = pinnedT.AddrOfPinnedObject();
        PVRTCEncoderWrapper.InitLibrary();

        // Four bits per pixel is half a byte, so a 512x512 texture needs 131072 bytes.
        byte[] buffT = new byte[TestTexture.width * TestTexture.height / 2];
        buffPinned = GCHandle.Alloc(buffT, GCHandleType.Pinned);
        IntPtr returnPtr1 = buffPinned.AddrOfPinnedObject();

        PVRTCEncoderWrapper.EncodeToBuffer(pT, TestTexture.width, TestTexture.height, returnPtr1);

        // Both pins are released once the native encode has returned.
        pinnedT.Free();
        buffPinned.Free();
        sw.Stop();
        Debug.Log("Native compress:" + sw.ElapsedMilliseconds);
    }

    /// <summary>
    /// Encodes TestTexture with the managed ETC1 encoder and shows it on TargetMat; DoTest calls
    /// this on every round.
    /// </summary>
    public void TestTextureEncoding()
    {
        Texture2D tex = ETC1Encoder.EncodeETC1(TestTexture);
        TargetMat.SetTexture("_MainTex", tex);
    }

    /// <summary>
    /// Encodes mip 0 with the managed encoder, halves the result twice, and shows full, half and
    /// quarter sizes on the three materials. Each texture's size matches the scale of its data; a
    /// 256-wide source gives 256, 128 and 64.
    /// </summary>
    public void NewETC1ScaleTestFunction()
    {
        Color32[] colors = TestTexture.GetPixels32(0);
        byte[] etc1blocks = ETC1Encoder.EncodeETC1(colors, TestTexture.width, TestTexture.height);
        byte[] halfScale = ETC1Encoder.HalfScaleETC1(etc1blocks, TestTexture.width, TestTexture.height);
        byte[] quarterScale = ETC1Encoder.HalfScaleETC1(halfScale, TestTexture.width / 2, TestTexture.height / 2);

        Texture2D target = new Texture2D(TestTexture.width, TestTexture.height, TextureFormat.ETC_RGB4, false);
        target.LoadRawTextureData(etc1blocks);
        // Apply(false, true) skips mip generation and makes the texture unreadable, which drops
        // its CPU-side copy.
        target.Apply(false, true);

        TargetMat.SetTexture("_MainTex", target);

        Texture2D target2 = new Texture2D(TestTexture.width / 2, TestTexture.height / 2, TextureFormat.ETC_RGB4, false);
        target2.LoadRawTextureData(halfScale);
        target2.Apply(false, true);

        TargetMat2.SetTexture("_MainTex", target2);

        Texture2D target3 = new Texture2D(TestTexture.width / 4, TestTexture.height / 4, TextureFormat.ETC_RGB4, false);
        target3.LoadRawTextureData(quarterScale);
        target3.Apply(false, true);

        TargetMat3.SetTexture("_MainTex", target3);
    }

    [ContextMenu("Cheap ETC1 scale")]
    public void CheapETC1Scale()
    {
        ETC1EncoderWrapper.InitLibrary();

        byte[] buff = TestTexture.GetRawTextureData();

        GCHandle[] buffTmp = new GCHandle[TestTexture.mipmapCount];
        IntPtr[] argbBuff = new IntPtr[TestTexture.mipmapCount];
        try
        {
            for (int m = 0; m < TestTexture.mipmapCount; m++)
            {
                Color32[] colors = TestTexture.GetPixels32(m);
                buffTmp[m] = GCHandle.Alloc(colors, GCHandleType.Pinned);
                argbBuff[m] = buffTmp[m].AddrOfPinnedObject();
            }
            IntPtr id = ETC1EncoderWrapper.GenTextureCompressor(TestTexture.width, TestTexture.height, TestTexture.mipmapCount, argbBuff);
            ETC1EncoderWrapper.CompressTexture(id);

            int length = ETC1EncoderWrapper.GetCompressedDataSize(id);
            byte[] arr = new byte[length];
            GCHandle tmpT = GCHandle.Alloc(arr, GCHandleType.Pinned);
            IntPtr pT = tmpT.AddrOfPinnedObject();
            ETC1EncoderWrapper.CopyCompressedData(id, pT);
            tmpT.Free();

            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Reset();
            sw.Start();
            byte[] halfScale = ETC1Encoder.HalfScaleETC1(arr, TestTexture.width, TestTexture.height);
            sw.Stop();

            Texture2D target2 = new Texture2D(TestTexture.width / 2, TestTexture.height / 2, TextureFormat.ETC_RGB4, false);
            Texture2D tex1 = new Texture2D(TestTexture.width, TestTexture.height, TextureFormat.ETC_RGB4, false);
            tex1.LoadRawTextureData(arr);
            tex1.Apply();
            // The inner try logs a failed half-size upload and still lets the quarter-size step
            // run.
            try
            {
                target2.LoadRawTextureData(halfScale);

                target2.Apply();

                TargetMat.SetTexture("_MainTex", target2);
                TargetMat2.SetTexture("_MainTex", tex1);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
            byte[] quarterScale = ETC1Encoder.HalfScaleETC1(halfScale, TestTexture.width / 2, TestTexture.height / 2);
            Texture2D target3 = new Texture2D(TestTexture.width / 4, TestTexture.height / 4, TextureFormat.ETC_RGB4, false);
            target3.LoadRawTextureData(quarterScale);
            target3.Apply(false, true);

            TargetMat3.SetTexture("_MainTex", target3);
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }
        finally
        {
            // In finally, so it runs on both success and failure; IsAllocated skips slots that
            // were never pinned.
            for (int m = 0; m < buffTmp.Length; m++)
            {
                if (buffTmp[m].IsAllocated)
                {
                    buffTmp[m].Free();
                }
            }
        }
    }

    /// <summary>
    /// Destroys each material's main texture at once and clears the slot, so repeated DoTest rounds
    /// do not pile up textures.
    /// </summary>
    public void DestroyAllTextures()
    {
        if (TargetMat.GetTexture("_MainTex") != null)
        {
            DestroyImmediate(TargetMat.GetTexture("_MainTex"));
            TargetMat.SetTexture("_MainTex", null);
        }
        if (TargetMat2.GetTexture("_MainTex") != null)
        {
            DestroyImmediate(TargetMat2.GetTexture("_MainTex"));
            TargetMat2.SetTexture("_MainTex", null);
        }
        if (TargetMat3.GetTexture("_MainTex") != null)
        {
            DestroyImmediate(TargetMat3.GetTexture("_MainTex"));
            TargetMat3.SetTexture("_MainTex", null);
        }
    }

    /// <summary>
    /// Makes a half-size ETC1 image by dropping blocks, not blending them: it keeps the 8-byte
    /// block at each even column of each even block row. Width and height are in pixels and are
    /// divided by 4 to count blocks, so any remainder under 4 is ignored. For example, a 16x16
    /// image has 4x4 blocks; the blocks at (0,0), (2,0), (0,2) and (2,2) are kept, giving 32 bytes,
    /// the size of an 8x8 ETC1 image.
    /// </summary>
    public static byte[] HalfScaleETC1(byte[] etc1blocks, int width, int height)
    {
        byte[] output = null;

        // allocate out exact width/height without padding (we don't need it for this purpose)
        int num_blocks_wide = width / 4;
        int num_blocks_high = height / 4;

        // The stream grows as blocks are appended, and ToArray returns exactly the bytes written.
        MemoryStream str = new MemoryStream();

        // 1) process ETC1 image and write down each "left" code word of each 4x4 block 
        //    NOTE: copy won't work since blocks need to be seperated in dest
        int i = 0; // source

        for (int yy = 0; yy < num_blocks_high; yy++)
        {
            for (int xx=0; xx < num_blocks_wide; xx++, xx++)
            {
                // i is the byte start of the current block row and each block is 8 bytes, so
                // column xx starts at i + xx*8.
                str.Write(etc1blocks, i + xx * 8, 8);
            }

            yy++; // skip every n+1

            // expected result since we copied every 2
            i += num_blocks_wide * 8;
            // Together the two additions move i forward by two block rows; with 4 blocks per row,
            // that is 64 bytes per outer pass.
            i += num_blocks_wide * 8;
        }

        return str.ToArray();
    }

    [ContextMenu("Search and reduce")]
    public void SearchAndReduce()
    {
        Texture2D[] allObj = Resources.FindObjectsOfTypeAll<Texture2D>();

        for (int index = 0; index < allObj.Length; index++)
        {
            if (allObj[index].format == TextureFormat.ETC_RGB4)
            {
                try
                {
                    byte[] rawTextureData = allObj[index].GetRawTextureData();
                    // The half dimensions are taken from the old size before Resize, so the
                    // texture's new size matches the reduced block data.
                    int width = allObj[index].width / 2;
                    int height = allObj[index].height / 2;
                    rawTextureData = HalfScaleETC1(rawTextureData, allObj[index].width, allObj[index].height);
                    allObj[index].Resize(width, height);
                    allObj[index].LoadRawTextureData(rawTextureData);
                    allObj[index].Apply();
                }
                catch (Exception)
                {
                }
            }
        }
    }

    /// <summary>
    /// Runs 500 rounds of encode, half-second wait and destroy, about 250 seconds in all; each
    /// round's texture is alive only during its wait.
    /// </summary>
    IEnumerator DoTest()
    {
        for (int i = 0; i < 500; i++)
        {
            this.TestTextureEncoding();
            yield return new WaitForSeconds(0.5f);
            DestroyAllTextures();
            Debug.Log("Done:" + i);
        }
    }

    public void DoManyTimesStart()
    {
        // Runs on this component, so deactivating its GameObject or destroying the component ends
        // the loop.
        StartCoroutine(DoTest());
    }
}
