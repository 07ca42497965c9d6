/*
 * Defines blend-tree nodes for bitmap images, color gradients, masks and mask blending, each a
 * BlendNode subclass that keeps its settings in the base class's keyed parameter dictionaries.
 * Properties cast values out of those dictionaries and write through the Set helpers, so every key
 * a getter reads must exist first, which the constructors ensure with defaults. Copy constructors
 * back Clone, and DeserializeBlendNodeSpecific reads each node's own fields in a fixed order.
 * BitmapNode also holds the decoded image, widens the tree's output size to fit it and can
 * resample pixel arrays with bilinear or nearest sampling.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using DayTexDictionary = System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, UnityEngine.Texture2D>>;
using DayMatDictionary = System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, UnityEngine.Material>>;
using EnvDictionary= System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, UnityEngine.Texture2D>>;

using UnityEngine;

namespace EvdaFen.Fob
{
    public class BitmapNode : BlendNode
    {
        public TextureData BitmapData;

        public BitmapNode(String name)
            : base(name)
        {
            // Every key is assigned here because the getters index the dictionaries directly and
            // would throw KeyNotFoundException for a missing key.
            FileName = string.Empty;
            AlphaOutMode = AlphaOutMode.AlphaSrc;
            RgbOutMode = RgbOutMode.ImageRGB;
            AlphaSourceMode = AlphaSourceMode.ImageAlpha;
            PixelOffset = Vector2.zero;
            UsePixelOffset = false;
            Premultiplied = false;
            FilterMode = FilterMode.Bilinear;
            // Rectangle in 0..1 units covering the whole output; the Clip* properties scale it by
            // the output size.
            ClipRectangle = new Rect(0, 0, 1, 1);
        }

        protected BitmapNode(BitmapNode other) : base(other)
        {
            BitmapData = other.BitmapData;
            FileName = other.FileName;
            AlphaOutMode = other.AlphaOutMode;
            RgbOutMode = other.RgbOutMode;
            AlphaSourceMode = other.AlphaSourceMode;
            PixelOffset = other.PixelOffset;
            UsePixelOffset = other.UsePixelOffset;
            Premultiplied = other.Premultiplied;
            FilterMode = other.FilterMode;
            ClipRectangle = other.ClipRectangle;
        }

        public String FileName
        {
            get { return stringParams["filename"] as String; }
            set { SetString("filename", value); }
        }

        public RgbOutMode RgbOutMode
        {
            get { return (RgbOutMode)intParams["rgbOutMode"]; }
            set { SetInt("rgbOutMode", (int)value); }
        }

        public AlphaOutMode AlphaOutMode
        {
            get { return (AlphaOutMode)intParams["alphaOutMode"]; }
            set { SetInt("alphaOutMode", (int)value); }
        }

        public AlphaSourceMode AlphaSourceMode
        {
            get { return (AlphaSourceMode)intParams["alphaSrcMode"]; }
            set { SetInt("alphaSrcMode", (int)value); }
        }

        public Vector2 PixelOffset
        {
            // The stored value is read back as a Vector4, and only its x and y are kept.
            get { var offset = (Vector4)vectorParams["pixelOffset"]; return new Vector2(offset.x, offset.y); }
            set { SetVector2("pixelOffset", value); }
        }

        public bool UsePixelOffset
        {
            get { return (bool)boolParams["usePixelOffset"]; }
            set { SetBool("usePixelOffset", value); }
        }

        public bool Premultiplied
        {
            get { return (bool)boolParams["preMultiply"]; }
            set { SetBool("preMultiply", value); }
        }

        public FilterMode FilterMode
        {
            get { return (FilterMode)intParams["filterMode"]; }
            set { SetInt("filterMode", (int)value); }
        }

        public Rect ClipRectangle
        {
            get { var clip = (Vector4)vectorParams["clipRect"]; return new Rect(clip.x, clip.y, clip.z, clip.w); }
            // Written straight into vectorParams as (xMin, yMin, width, height), matching the
            // getter's x, y, z, w unpacking.
            set { vectorParams["clipRect"] = new UnityEngine.Vector4(value.xMin, value.yMin, value.width, value.height); }
        }

        /// <summary>
        /// The parameter name is ignored: any texture assigned to this node becomes BitmapData.
        /// </summary>
        protected override bool SetTextureCore(string parameter, TextureData value)
        {
            BitmapData = value;
            return true;
        }

        /// <summary>
        /// Returns -1 while no image is attached, a value that never enlarges the size in
        /// CalculateOutputSize.
        /// </summary>
        public int ImageWidth
        {
            get
            {
                if (null == BitmapData)
                {
                    return -1;
                }

                return BitmapData.Width;
            }
        }

        public int ImageHeight
        {
            get
            {
                if (null == BitmapData)
                {
                    return -1;
                }

                return BitmapData.Height;
            }
        }

        /// <summary>
        /// Scales the normalized clip rectangle to output pixels: x 0.25 with OutputWidth 512 gives
        /// 128.
        /// </summary>
        private int ClipX { get { return (int)Math.Round(ClipRectangle.x * OutputWidth); } }
        private int ClipY { get { return (int)Math.Round(ClipRectangle.y * OutputHeight); } }
        private int ClipWidth { get { return (int)Math.Round(ClipRectangle.width * OutputWidth); } }
        private int ClipHeight { get { return (int)Math.Round(ClipRectangle.height * OutputHeight); } }

        public override BlendNodeType BlendNodeType
        {
            get { return BlendNodeType.bitmap; }
        }

        public override object Clone()
        {
            return new BitmapNode(this);
        }

        /// <summary>
        /// Only grows the running size: width 256 and an image 512 wide give 512, while a 128-wide
        /// image leaves 256.
        /// </summary>
        protected override void CalculateOutputSize(ref int width, ref int height)
        {
            if (ImageWidth > width)
            {
                width = ImageWidth;
            }
            if (ImageHeight > height)
            {
                height = ImageHeight;
            }
        }

        public override string GetFullTreeTagName()
        {
            // Produces a tag such as "[base:stone]" from the node name and file name.
            return "[" + Name + ":" + FileName + "]";
        }

        /// <summary>
        /// Resamples the row-major src of inWidth by inHeight pixels into a new outWidth by
        /// outHeight array assigned to colorArray. If Canceled is set on entry or during the loops,
        /// the method returns without assigning, so colorArray keeps its previous contents.
        /// </summary>
        private void Resize(Color[] src, int inWidth, int inHeight, int outWidth, int outHeight, bool filter, ref Color[] colorArray)
        {
            if (Canceled) { return; }

            //  same size
            if (inWidth == outWidth && inHeight == outHeight)
            {
                // Equal sizes take a plain element copy into a fresh array, so the result never
                // shares storage with src.
                colorArray = new Color[src.Length];
                for (int i = 0; i < src.Length; i++)
                {
                    colorArray[i] = src[i];
                }
                return;
            }

            FobLoader.TaggedTrace("BlendTree", "DY In Resize : out size : " + outWidth + " : " + outHeight );

            Color[] temp = new Color[outHeight * outWidth];

            // Source pixels advanced per output pixel: in 4, out 2 gives 2.0, so columns 0 and 2
            // are sampled; in 2, out 4 gives 0.5.
            float ratioWidth = ((float)inWidth) / (float)outWidth;
            float ratioHeight = ((float)inHeight) / (float)outHeight;

            if (filter)
            {
                int x, y, x1, y1;
                float yy = 0; 
                int count = 0;
                for (int i = 0; i < outHeight; i++)
                {
                    // The integer part picks the row and tt weights the next row; on the last row
                    // y1 is clamped to y so no read goes past src.
                    y = (int)yy;
                    y1 = y + 1; if (y1 >= inHeight) { y1 = y; }
                    float tt = yy - y;
                    int cy = y * inWidth;
                    int cy1 = y1 * inWidth;

                    float xx = 0;
                    for (int j = 0; j < outWidth; j++)
                    {
                        if (Canceled) { return; }
                        x = (int)xx; x1 = x + 1; if (x1 >= inWidth) { x1 = x; }
                        float t = xx - x;

                        // Bilinear sampling: blend horizontally on both rows, then vertically.
                        // With in 2 and out 4, xx runs 0, 0.5, 1, 1.5; at 1.5, x is 1 and x1 is
                        // clamped to 1, so the last column repeats.
                        Color c1 = Color.Lerp(src[x + cy], src[x1 + cy], t);
                        Color c2 = Color.Lerp(src[x + cy1], src[x1 + cy1], t);

                        temp[j + count] = Color.Lerp(c1, c2, tt);

                        xx += ratioWidth;
                    }
                    yy += ratioHeight;
                    // count is the start of the next output row in temp.
                    count += outWidth;
                }
            }
            else
            {
                float yy = 0;
                int count = 0;
                for (int i = 0; i < outHeight; i++)
                {
                    // Nearest sampling truncates the source coordinate and clamps it to the last
                    // row.
                    int y = (int)yy; if (y >= inHeight) { y = inHeight - 1; }
                    // cy is computed from the clamped y, so it always starts a row inside src.
                    int cy = y * inWidth;
                    int x;

                    float xx = 0;
                    for (int j = 0; j < outWidth; j++)
                    {
                        if (Canceled) { return; }
                        x = (int)xx; if (x >= inWidth) { x = inWidth - 1; } if (y >= inHeight) { y = inHeight - 1; }
                        temp[j + count] = src[x + cy];
                        xx += ratioWidth;
                    }
                    yy += ratioHeight;
                    count += outWidth;
                }
            }

            colorArray = temp;
        }

        protected override void DeserializeBlendNodeSpecific(BinaryReader reader)
        {
            // Field order is fixed: file name, then the alpha out, RGB out and alpha source modes
            // as one byte each. The name loses its image extension only while StripImageExtension
            // is set.
            FileName = reader.ReadString().GetPathWithoutImageExtension();
            AlphaOutMode = (EvdaFen.Fob.AlphaOutMode)reader.ReadByte();
            RgbOutMode = (EvdaFen.Fob.RgbOutMode)reader.ReadByte();
            AlphaSourceMode = (EvdaFen.Fob.AlphaSourceMode)reader.ReadByte();
        }
    }

    /// <summary>
    /// Three-color gradient node with a middle-stop position and a linear flag.
    /// </summary>
    public class GradientNode : BlendNode
    {
        public GradientNode(String name)
            : base(name)
        {
            // All colors default to white and the middle stop to 0, so every key the getters read
            // exists.
            Color1 = UnityEngine.Color.white;
            Color2 = UnityEngine.Color.white;
            Color3 = UnityEngine.Color.white;
            Color2Position = 0.0f;
            IsLinear = true;
        }

        protected GradientNode(GradientNode other) : base(other)
        {
            Color1 = other.Color1;
            Color2 = other.Color2;
            Color3 = other.Color3;
            Color2Position = other.Color2Position;
            IsLinear = other.IsLinear;
        }

        public Color Color1
        {
            get { return (Color)colorParams["color1"]; }
            set { SetColor("color1", value); }
        }

        public Color Color2
        {
            get { return (Color)colorParams["color2"]; }
            set { SetColor("color2", value); }
        }

        public Color Color3
        {
            get { return (Color)colorParams["color3"]; }
            set { SetColor("color3", value); }
        }

        public float Color2Position
        {
            get { return (float)floatParams["color2Pos"]; }
            set { SetFloat("color2Pos", value); }
        }

        public bool IsLinear
        {
            get { return (bool)boolParams["isLinear"]; }
            set { SetBool("isLinear", value); }
        }

        protected override bool SetColorCore(string parameter, Color color)
        {
            // The generic "color" parameter sets all three stops at once; any other name is stored
            // under that name as given.
            if ("color".Equals(parameter))
            {
                colorParams["color1"] = color;
                colorParams["color2"] = color;
                colorParams["color3"] = color;
            }
            else
            {
                colorParams[parameter] = color;
            }
            return true;
        }

        public override BlendNodeType BlendNodeType
        {
            get { return BlendNodeType.gradient; }
        }

        public override object Clone()
        {
            return new GradientNode(this);
        }

        protected override void DeserializeBlendNodeSpecific(BinaryReader reader)
        {
            // Reads 41 bytes: three 12-byte RGB colors with alpha forced to 1, a float position
            // and one flag byte.
            Color1 = ReadRgb(reader);
            Color2 = ReadRgb(reader);
            Color3 = ReadRgb(reader);
            Color2Position = reader.ReadSingle();
            // IsLinear is true when the stored byte is zero and false for any other value.
            IsLinear = reader.ReadByte() == 0;
        }
    }

    /// <summary>
    /// Adds no parameters or fields of its own; it only reports the mask type and clones itself.
    /// </summary>
    public class MaskNode : BlendNode
    {
        public MaskNode(String name)
            : base(name)
        {
        }

        public MaskNode(MaskNode other) : base(other)
        {
        }

        public override BlendNodeType BlendNodeType
        {
            get { return BlendNodeType.mask; }
        }

        public override object Clone()
        {
            return new MaskNode(this);
        }
    }

    public class MaskBlendNode : BlendNode
    {
        public MaskBlendNode(String name)
            : base(name)
        {
            InvertMask = false;
        }

        protected MaskBlendNode(MaskBlendNode other) : base(other)
        {
            InvertMask = other.InvertMask;
        }

        /// <summary>
        /// Backed by the "invertMask" key, which the constructor seeds with false.
        /// </summary>
        public bool InvertMask
        {
            get { return (bool)boolParams["invertMask"]; }
            set { SetBool("invertMask", value); }
        }

        public override BlendNodeType BlendNodeType
        {
            get { return BlendNodeType.mask_blend; }
        }

        public override object Clone()
        {
            return new MaskBlendNode(this);
        }

        protected override void DeserializeBlendNodeSpecific(BinaryReader reader)
        {
            // Any nonzero byte sets InvertMask; zero clears it.
            InvertMask = (reader.ReadByte() != 0);
        }
    }

}
