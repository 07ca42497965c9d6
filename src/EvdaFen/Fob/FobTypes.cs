/*
 * Lists the enums for this data format: block and sub-block type codes, parameter value types,
 * texture slots, color storage, and the alpha, RGB and blend settings of blend nodes.
 */
namespace EvdaFen.Fob
{
    public enum AlphaOutMode
    {
        ImageRGBAvg = 0,
        AlphaSrc = 1,
    }

    /// <summary>
    /// ImageRGBAvg is 1 here but 0 in AlphaOutMode, so values must not be cast between the two
    /// enums.
    /// </summary>
    public enum AlphaSourceMode
    {
        ImageAlpha = 0,
        ImageRGBAvg = 1,
        One = 2,
    }

    /// <summary>
    /// Values start at 1, so a field left at its default of 0 matches no named member.
    /// </summary>
    public enum BlendNodeType
    {
        generic = 1,
        bitmap = 2,
        mask_blend = 3,
        gradient = 4,
        mask = 5,
    }

    /// <summary>
    /// Explicit codes run 0 to 22 with no gaps; normal is 0, so it is also the default of an unset
    /// field.
    /// </summary>
    public enum BlendOperation
    {
        normal = 0,
        multiply = 1,
        screen = 2,
        additive = 3,
        subtractive = 4,
        stamp = 5,
        difference = 6,
        negation = 7,
        exclusion = 8,
        darken = 9,
        lighten = 10,
        overlay = 11,
        hard_light = 12,
        soft_light = 13,
        dodge = 14,
        burn = 15,
        quadratic = 16,
        interpolation = 17,
        average = 18,
        hue = 19,
        saturation = 20,
        luminance = 21,
        color = 22,
    }

    public enum ColorStorageType
    {
        Byte = 0,
        Float = 1,
    }

    /// <summary>
    /// Stored as ushort, so each code fits in 16 bits; the block codes run 1 to 11, and TYPE_VER
    /// stands apart at 0x1000, which is 4096.
    /// </summary>
    public enum DataBlockType : ushort
    {
        TYPE_MESH = 1,
        TYPE_HIERARCHY = 2,
        TYPE_ANIMATION = 3,
        TYPE_MATERIAL = 4,
        TYPE_SKIN_BINDING = 5,
        TYPE_ACTOR_SKELETON = 6,
        TYPE_VISUAL_OBJECT = 7,
        TYPE_TRANSFORM_OBJECT = 8,
        TYPE_MORPH_CHANNEL = 9,
        TYPE_REF_BIND_TRANS = 10,
        TYPE_MORPH_CHANNEL_REFERENCE = 11,
        TYPE_VER = 0x1000,
    }

    /// <summary>
    /// Also ushort; codes run 1 to 28 and then 30, and no member has the value 29.
    /// </summary>
    public enum DataSubType : ushort
    {
        SUBTYPE_VERTEX_ARRAY = 1,
        SUBTYPE_NORMAL_ARRAY = 2,
        SUBTYPE_UV_ARRAY = 3,
        SUBTYPE_VERTEX_WEIGHT_ARRAY = 4,
        SUBTYPE_INFLUENCE_MAP = 5,
        SUBTYPE_TRANSFORM_HIERARCHY = 6,
        SUBTYPE_FACE_INDICES = 7,
        SUBTYPE_MATERIAL = 8,
        SUBTYPE_TEXTURE_LIST = 9,
        SUBTYPE_TRANSFORM_NODES = 10,
        SUBTYPE_ANIMATION_TRACK = 11,
        SUBTYPE_TRACK_PR = 12,
        SUBTYPE_TRACK_R = 13,
        SUBTYPE_MORPH_TARGET = 14,
        SUBTYPE_MATERIAL_NODE_LIST = 15,
        SUBTYPE_MATERIAL_SHADER_LIST = 16,
        SUBTYPE_MATERIAL_SHADER = 17,
        SUBTYPE_MATERIAL_BLENDRECT = 18,
        SUBTYPE_PARAMETER_BLOCK = 19,
        SUBTYPE_TRACK_FLOAT = 20,
        SUBTYPE_TRACK_BFLOAT_UV = 21,
        SUBTYPE_TRACK_RXYZ = 22,
        SUBTYPE_TRACK_PRS = 23,
        SUBTYPE_TRACK_PC = 24,
        SUBTYPE_TRACK_RC = 25,
        SUBTYPE_TRACK_SC = 26,
        SUBTYPE_BIND_REFERENCE = 27,
        SUBTYPE_TEXTURE_PARAMS = 28,
        SUBTYPE_MORPH_TARGET_REFERENCE = 30,
    }

    /// <summary>
    /// Byte-sized codes 1 to 10 for how a parameter value is typed: string, bool, float, signed or
    /// unsigned integers of 8, 16 or 32 bits, or a vector.
    /// </summary>
    public enum ParamDataType : byte
    {
        TYPE_STRING = 1,
        TYPE_BOOL = 2,
        TYPE_FLOAT = 3,
        TYPE_U8 = 4,
        TYPE_S8 = 5,
        TYPE_U16 = 6,
        TYPE_S16 = 7,
        TYPE_U32 = 8,
        TYPE_S32 = 9,
        TYPE_VECTOR = 10,
    }

    public enum RgbOutMode
    {
        ImageRGB = 0,
        AlphaSrc = 1,
    }

    /// <summary>
    /// Byte-sized and not contiguous: 4 and every value from 6 to 99 has no name, and
    /// DiffuseOpacity sits at 100.
    /// </summary>
    public enum TextureSlot : byte
    {
        Diffuse = 1,
        Specular = 2,
        Bump = 3,
        SelfIllumination = 5,
        DiffuseOpacity = 100,
    }
}
