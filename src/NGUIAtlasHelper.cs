/*
 * Rebuilds an NGUI atlas at runtime from external data. LoadAtlasTextures swaps the atlas
 * material's shader between its colored and masked variants and assigns one or two textures. The
 * LoadSpriteData overloads turn a JSON sprite sheet description, given as a text asset or a
 * string, into the atlas's sprite list. Both public JSON entry points parse the text into a
 * Hashtable and pass it to a private overload that does the actual rebuilding. Border values on
 * existing sprites survive a reload because the old list is searched by name before it is
 * replaced.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NGUIAtlasHelper {

    /// <summary>
    /// Loads Textures into an NGUI atlas
    /// </summary>
    /// <param name="atlas">Existing NGUIAtlas</param>
    /// <param name="textures">Array of textures, either 1 or two textures (mask)</param>
    public static void LoadAtlasTextures(UIAtlas atlas, Texture[] textures) {
        // error checking
        if (atlas == null) {return; }

        // One texture means an unmasked atlas: a masked shader is swapped for the colored shader
        // with the same numeric suffix, and any other shader is left alone. Any other array length
        // takes the masked branch, which reads elements 0 and 1.
        if (textures.Length == 1) {
            // switch shaders if needed
            if (atlas.spriteMaterial.shader.name == "Unlit/Transparent Masked") {
                atlas.spriteMaterial.shader = Shader.Find("Unlit/Transparent Colored");
            }else if (atlas.spriteMaterial.shader.name == "Unlit/Transparent Masked 1") {
                atlas.spriteMaterial.shader = Shader.Find("Unlit/Transparent Colored 1");
            }else if (atlas.spriteMaterial.shader.name == "Unlit/Transparent Masked 2") {
                atlas.spriteMaterial.shader = Shader.Find("Unlit/Transparent Colored 2");
            }else if (atlas.spriteMaterial.shader.name == "Unlit/Transparent Masked 3") {
                atlas.spriteMaterial.shader = Shader.Find("Unlit/Transparent Colored 3");
            }

            atlas.spriteMaterial.mainTexture = textures[0];

        }else {
            // switch shaders if needed
            if (atlas.spriteMaterial.shader.name == "Unlit/Transparent Colored") {
                atlas.spriteMaterial.shader = Shader.Find("Unlit/Transparent Masked");
            }else if (atlas.spriteMaterial.shader.name == "Unlit/Transparent Colored 1") {
                atlas.spriteMaterial.shader = Shader.Find("Unlit/Transparent Masked 1");
            }else if (atlas.spriteMaterial.shader.name == "Unlit/Transparent Colored 2") {
                atlas.spriteMaterial.shader = Shader.Find("Unlit/Transparent Masked 2");
            }else if (atlas.spriteMaterial.shader.name == "Unlit/Transparent Colored 3") {
                atlas.spriteMaterial.shader = Shader.Find("Unlit/Transparent Masked 3");
            }

            // The second texture goes into the masked shader's _Mask property; elements past index
            // 1 are never read.
            atlas.spriteMaterial.mainTexture = textures[0];
            atlas.spriteMaterial.SetTexture("_Mask",textures[1]);

        }
    }

    /// <summary>
    /// Loads sprite data from a json file into an atlas
    /// </summary>
    /// <param name="atlas">NGUI Atlas</param>
    /// <param name="asset">Json text asset</param>
    public static void LoadSpriteData(UIAtlas atlas, TextAsset asset) {
        // A null asset or atlas returns before anything is parsed, leaving the atlas unchanged.
        if (asset == null || atlas == null) {return; }

        string jsonString = asset.text;

        Hashtable decodedHash = MiniJsonExtensions.hashtableFromJson(jsonString);

        // A null result from hashtableFromJson counts as a parse failure: a warning names the
        // asset and the sprite list is not touched.
        if (decodedHash == null) {
            Debug.LogWarning("Unable to parse Json file: " + asset.name);
        }else {
            LoadSpriteData(atlas, decodedHash);
        }

        // cleanup just in case
        asset = null;
        // Runs after both outcomes; nulling the parameter only drops this method's own reference
        // before Unity is asked to unload unreferenced assets.
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Loads sprite data from a json string into an atlas
    /// </summary>

    public static void LoadSpriteData(UIAtlas atlas, string jsonData) {
        // Unlike the asset overload, an empty string also returns early, and no asset unloading
        // follows the parse.
        if (string.IsNullOrEmpty(jsonData) || atlas == null) {return;}

        Hashtable decodedHash = MiniJsonExtensions.hashtableFromJson(jsonData);
        if (decodedHash == null) {
            Debug.LogWarning ("Unable to parse the provided Json string");
        } else {
            LoadSpriteData(atlas, decodedHash);
        }
    }

    /// <summary>
    /// Expects a top-level "frames" object whose keys are sprite names and whose values hold
    /// "frame", "sourceSize" and "spriteSourceSize" objects. The previous list is replaced
    /// outright, so sprites missing from the new data disappear from the atlas.
    /// </summary>
    private static void LoadSpriteData(UIAtlas atlas, Hashtable decodedHash) {
        if (decodedHash == null || atlas == null) { return; }

        // save current border sizes
        List<UISpriteData> spriteData = atlas.spriteList;
        // create blank sprite list
        atlas.spriteList = new List<UISpriteData>();

        // process sprites
        Hashtable frames = (Hashtable)decodedHash["frames"];
        foreach (DictionaryEntry item in frames) {

            UISpriteData sprite = new UISpriteData();
            sprite.name = item.Key.ToString();

            // see if there is old data
            bool doBorder = false;
            // A key that matches an old name, ignoring case, keeps its extension; only new names
            // lose ".png" and ".tga", and Replace removes them anywhere in the name. So an old
            // "icon" and the key "icon.png" do not match here, and the key is stripped to "icon".
            foreach (UISpriteData old in spriteData) {
                if (old.name.Equals(sprite.name, System.StringComparison.OrdinalIgnoreCase)) {
                    doBorder = true;
                    break;
                }
            }
            if(!doBorder) {
                // extra cleanup for filenames
                sprite.name = sprite.name.Replace(".png", string.Empty);
                sprite.name = sprite.name.Replace(".tga", string.Empty);    
            }

            Hashtable data = (Hashtable)item.Value;

            // get frame data ( x,y,width,height)
            Hashtable frame = (Hashtable)data["frame"];
            // Values go through ToString, so whatever numeric type the parser produced is accepted
            // as long as its text is a whole number; text such as "12.5" makes int.Parse throw.
            int x = int.Parse(frame["x"].ToString());
            int y = int.Parse(frame["y"].ToString());
            int width = int.Parse(frame["w"].ToString());
            int height = int.Parse(frame["h"].ToString());

            sprite.x = x;
            sprite.y = y;
            sprite.width = width;
            sprite.height = height;

            // get padding
            Hashtable spriteSourceSize = (Hashtable)data["sourceSize"];
            Hashtable frameTrimmed = (Hashtable)data["spriteSourceSize"];

            // apply padding
            if (frameTrimmed != null && spriteSourceSize != null) {
                // Reached only when both size tables exist, and each axis is padded only if its
                // frame size is non-zero. Right padding is the untrimmed width minus the trimmed
                // offset and width: sourceSize w 64 with spriteSourceSize x 4 and w 50 gives
                // paddingLeft 4 and paddingRight 64 - (4 + 50) = 10.
                if (width > 0) {
                    int paddingLeft = int.Parse(frameTrimmed["x"].ToString());
                    int trimmedWidth = int.Parse(frameTrimmed["w"].ToString());
                    int baseWidth = int.Parse(spriteSourceSize["w"].ToString());

                    sprite.paddingLeft = paddingLeft;
                    sprite.paddingRight = baseWidth - (paddingLeft + trimmedWidth);
                }
                // Same formula vertically: sourceSize h 32 with spriteSourceSize y 2 and h 26
                // gives paddingTop 2 and paddingBottom 32 - (2 + 26) = 4.
                if (height > 0) {
                    int paddingTop = int.Parse(frameTrimmed["y"].ToString());
                    int trimmedHeight = int.Parse(frameTrimmed["h"].ToString());
                    int baseHeight = int.Parse(spriteSourceSize["h"].ToString());

                    sprite.paddingTop = paddingTop;
                    sprite.paddingBottom = baseHeight - (paddingTop + trimmedHeight);
                }
            }

            // apply borders (if exists)
            foreach (UISpriteData old in spriteData) {
                // This match uses the name after any stripping, so the "icon.png" key stripped to
                // "icon" still picks up the old "icon" borders. The loop does not break, so if
                // several old entries match, the last one supplies the borders.
                if (old.name.Equals(sprite.name, System.StringComparison.OrdinalIgnoreCase)) {
                    sprite.borderLeft = old.borderLeft;
                    sprite.borderRight = old.borderRight;
                    sprite.borderBottom = old.borderBottom;
                    sprite.borderTop = old.borderTop;
                }
            }

            atlas.spriteList.Add(sprite);
        }

        // need to sort sprite list or buttons won't work quite right
        atlas.spriteList.Sort(CompareSprites);
        Debug.Log("Imported " + atlas.spriteList.Count + " sprites");
    }

    /// <summary>
    /// Sorts by name in ascending order using string.CompareTo, which is culture-sensitive rather
    /// than ordinal.
    /// </summary>
    private static int CompareSprites(UISpriteData a, UISpriteData b) {
        return a.name.CompareTo(b.name);
    }
}
