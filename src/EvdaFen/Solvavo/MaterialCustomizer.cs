/*
 * Builds and holds an ordered list of material edit records. Each record names a material, a
 * dotted target, a parameter and a value, kept both as a string and as typed fields. Static
 * helpers parse and format numbers, colors and vectors with a fixed en-US number format. The
 * legacy color adders spread one color into Color records on fixed material names, and every
 * record passes through AddItem, which turns a percent opacity into a 0–255 Int opacity before
 * storing it. An undo stack and a map of decoded textures sit beside the list, and Clone copies
 * the list but shares that map.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using EvdaFen.Imaging;

namespace EvdaFen.Solvavo
{
	/// <summary>
	/// One edit record; ToString prints "matName.target.parameter:type=value" followed by the two
	/// texture names and the two undo texture names, using "none" for each null.
	/// </summary>
	public class MaterialCustomItem
	{
		public string operation = string.Empty;
		public string matName = string.Empty;
		public string type = string.Empty;
		public string target = string.Empty; // string contains "."
		public string parameter = string.Empty;
		public string value = string.Empty; // string value for filename, Vector2 values, struct Clip value and a comma seperate Color value(r,g,b,a)
		public string shaderName = string.Empty;
		public Color color_val;
		public Vector3 vec3_val;
		public Vector4 vec4_val;
		public Vector2 vec2_val;
		public int int_val;
		public Texture undo_tex; //for undo, save tex
		public Texture texture;
		public Texture undo_tex2; //for undo, save tex2
		public Texture texture2;
		public Vector2 uvTiling = Vector2.one;
		public Vector2 uvOffset = Vector2.zero;
		public float uvRotDeg;

		public override string ToString()
		{
			return string.Format(
				"{0}.{1}.{2}:{3}={4} [{5},{6}][{7},{8}]",
				matName, target, parameter, type, value, 
				(texture == null ? "none" : texture.name), (texture2 == null ? "none" : texture2.name),
				(undo_tex == null ? "none" : undo_tex.name), (undo_tex2 == null ? "none" : undo_tex2.name));
		}
	}
	
	public class MaterialCustomizer
	{
		/// <summary>
		/// The en-US format makes '.' the decimal separator and ',' the thousands separator
		/// whatever the device culture is, so stored strings read back the same everywhere.
		/// </summary>
		public static readonly NumberFormatInfo numberFormat = new CultureInfo("en-US", false).NumberFormat;
		public string AssetId;
		public Dictionary<string, TextureDecoder> DecompressedTextures = new Dictionary<string, TextureDecoder>(StringComparer.OrdinalIgnoreCase);
		public Stack<MaterialCustomItem> UndoItems = new Stack<MaterialCustomItem>();
		
		static public float ParseFloat(string str)
		{
			// Parses, then round-trips through FloatToString so the result has at most seven
			// decimal places, e.g. "0.123456789" becomes 0.1234568. It throws on unparseable
			// input, unlike StringToFloat.
			return float.Parse(FloatToString(float.Parse(str, numberFormat)), numberFormat);
		}
		
		static public string FloatToString(float f)
		{
			try
			{
				// "0.#######" drops trailing zeros, so 1.5f prints "1.5" and 2f prints "2".
				return string.Format(numberFormat, "{0:0.#######}", f);
			}
			catch (Exception e)
			{
				EvdaFenDebugTrace.TaggedError(nameof(MaterialCustomizer), $"FloatToString({f}) exception caught: {e.Message}", e);
				return "0";
			}
		}
		
		static public float StringToFloat(string str)
		{
			return StringToFloat(str, 0);
		}

		static public float StringToFloat(string str, float def)
		{
			float val;
			// Returns def when parsing fails; because AllowThousands is set, "1,000.5" parses to
			// 1000.5.
			return float.TryParse(str, NumberStyles.Float | NumberStyles.AllowThousands, numberFormat, out val) ? val : def;
		}

		static public int StringToInt(string str)
		{
			return StringToInt(str, 0);
		}
	
		static public int StringToInt(string str, int def) 
		{
			int val;
			return int.TryParse(str, NumberStyles.Integer | NumberStyles.AllowThousands, numberFormat, out val) ? val : def;
		}
		
		static public Color StringToColor(string str)
		{
		    try 
		    { 
		        char delimiter = ',';
		        // Splitting on ',' means thousands separators can't appear in a component. Fewer
		        // than three parts, a null string or any bad number gives white, and alpha
		        // defaults to 1, so "0.5,0.25,1" becomes (0.5, 0.25, 1, 1).
		        var parts = str.Split(delimiter);
		        if (parts == null || parts.Length < 3)
		            return Color.white;
		            
		        var r = ParseFloat(parts[0]); 
		        var g = ParseFloat(parts[1]); 
		        var b = ParseFloat(parts[2]); 
		        var a = 1.0f; 
		        if (parts.Length > 3) a = ParseFloat(parts[3]); 
		        return new Color(r, g, b, a);
		    }
		    catch (Exception)
		    { 
		        return Color.white;
		    }
		}
		
		static public Vector2 StringToVector2(string str) {
			try {
				// "1.5,2" gives (1.5, 2), and extra parts are ignored. Fewer than two parts or any
				// parse error gives Vector2.zero.
				var vecParts = str.Split(',');
				if (vecParts.Length >= 2) {
					return new Vector2(ParseFloat(vecParts[0]), ParseFloat(vecParts[1]));
				} else {
					return Vector2.zero;
				}
			} catch (Exception){ return Vector2.zero; }
		}
				
		static public int HashString(string str)
		{
			// Mixes each char in the manner of the one-at-a-time hash, then applies a final
			// shift-and-xor avalanche. The arithmetic is signed, so >> keeps the sign bit and
			// overflow wraps in the default unchecked context. An empty string returns 0.
			int length	= str.Length;
			char[] chars	= str.ToCharArray();
			int hash;
			int index = hash	= 0;
			while (index < length)
			{
				hash	+= chars[index];
				hash	+= hash << 10;
				hash	^= hash >> 6;
				index++;
			}
			int mixed	= hash + (hash << 3);
			int folded	= mixed ^ mixed >> 11;
			return folded + (folded << 15);
		}	

		static public void SplitTargetString(string paramName, out string matName, out string target, out string parameter)
		{
			// "head_Material" sets only matName. "head_Material.Skin_Color" gives target
			// "Skin_Color" and parameter "filename". "a.b.c.color" gives target "b.c" and
			// parameter "color". The target has no leading dot here, unlike the ".Skin_Color"
			// targets the legacy adders set.
			var splitted = paramName.Split(new char[]{'.'});
			matName = splitted[0];
			if (splitted.Length == 1) { // mat name
				target = string.Empty;	
				parameter = string.Empty;
			} else if (splitted.Length == 2) { // mat_name.param_name
				target = splitted[1];	
				parameter = "filename";
			} else { 
				parameter = splitted[splitted.Length -1]; // last ele is parameter
				target = string.Empty;	
				for (int i = 1; i < splitted.Length -1; i++) {
					if (i > 1) target += ".";
					target += splitted[i];
				}
			}
		}
		

		
		
		#region Legacy Add
		
		public MaterialCustomizer AddColor(string jsonType, Color color)
		{
			switch(jsonType) {
				case "skin_color": AddSkinColor(color); break;
				case "lip_color": AddLipColor(color); break;
				case "eyelash_color": AddEyelashColor(color); break;
				case "eye_color": AddEyeColor(color); break;
				case "eyebrow_color": AddEyebrowColor(color); break;
				default: 
					// Any key other than the five listed throws ArgumentException.
					throw new ArgumentException(jsonType+" is not a valid color type","jsonType");
			}
			return this;	
		}
	
		public MaterialCustomizer AddSkinColor(Color color)
		{
			// The string value joins floats with the current culture's default formatting and
			// drops alpha, while color_val keeps the full color.
			var str = color.r +","+ color.g +","+ color.b;

			// Each of the four materials gets its own item object, so changing one record leaves
			// the others as they are.
			var item = new MaterialCustomItem ();
			item.value = str;
			item.matName = "UpperLimbs";
			item.operation = "Color";
			item.parameter ="color";
			item.target = ".Skin_Color";
			item.color_val = color;
			this.AddItem (item);	
			
			item = new MaterialCustomItem ();
			item.value = str;
			item.matName = "LowerLimbs";
			item.operation = "Color";
			item.parameter ="color";
			item.target = ".Skin_Color";
			item.color_val = color;
			this.AddItem (item);	
			
			item = new MaterialCustomItem ();
			item.value = str;
			item.matName = "body";
			item.operation = "Color";
			item.parameter ="color";
			item.target = ".Skin_Color";
			item.color_val = color;
			this.AddItem (item);
			
			item = new MaterialCustomItem ();
			item.value = str;
			item.matName = "head_Material";
			item.operation = "Color";
			item.parameter ="color";
			item.target = ".Skin_Color";
			item.color_val = color;
			this.AddItem (item);	
			
			return this;	
		}
			 
		public MaterialCustomizer AddLipColor(Color color)
		{
			var str = color.r +","+ color.g +","+ color.b;

			var item = new MaterialCustomItem ();
			item.value = str;
			item.matName = "head_Material";
			item.operation = "Color";
			item.parameter ="color";
			item.target = ".Lips_Color";
			item.color_val = color;
			this.AddItem (item);	
			
			return this;	
		}
		
		public MaterialCustomizer AddEyelashColor(Color color)
		{
			var str = color.r +","+ color.g +","+ color.b;

			var item = new MaterialCustomItem ();
			item.value = str;
			item.matName = "head_Material";
			item.operation = "Color";
			item.parameter ="color";
			item.target = ".Eyelash_Color";
			item.color_val = color;
			this.AddItem (item);	
			
			return this;	
		}
		
		public MaterialCustomizer AddEyeColor(Color color)
		{
			var str = color.r +","+ color.g +","+ color.b;
			var item = new MaterialCustomItem ();
			item.value = str;
			item.matName = "eye_color_L";
			item.operation = "Color";
			item.parameter ="color";
			item.target = ".Eye_Color";
			item.color_val = color;
			this.AddItem (item);	
			
			item = new MaterialCustomItem ();
			item.value = str;
			item.matName = "eye_color_R";
			item.operation = "Color";
			item.parameter ="color";
			item.target = ".Eye_Color";
			item.color_val = color;
			this.AddItem (item);	
			
			return this;	
		}
		
		public MaterialCustomizer AddEyebrowColor(Color color)
		{
			var str = color.r +","+ color.g +","+ color.b;
			var item = new MaterialCustomItem ();
			item.value = str;
			item.matName = "head_Material";
			item.operation = "Color";
			item.parameter ="color";
			item.target = ".Eyebrow_Color";
			item.color_val = color;
			this.AddItem (item);	
			
			return this;	
		}		
		
		#endregion
		
		
		private List<MaterialCustomItem> items = new List<MaterialCustomItem>();
		/// <summary>
		/// Exposes the live list, so items added through it skip AddItem's opacity conversion.
		/// </summary>
		public List<MaterialCustomItem> Items
		{
			get { return this.items; }
		}
		
		public bool IsEmpty
		{
			get {
				return this.items.Count == 0;
			}
		}
		
		public void AddItem(MaterialCustomItem item)
		{
			
			// Changes the caller's item in place: "50" gives 50*255/100 = 127.5, truncated to 127,
			// then clamped to 0..255. A non-numeric value becomes 0.
			if ("Float".Equals(item.type) && "opacity_percent".Equals(item.parameter)) {
				item.type = "Int";
				item.parameter = "opacity";
				var opacity = Mathf.Clamp((int)(MaterialCustomizer.StringToFloat(item.value) * 255f / 100f),0,255);
				item.value = opacity.ToString();
			}
			
			items.Add(item);
		}
		
		public void ClearItems()
		{
			items.Clear();
		}

		public override string ToString()
		{
			// AssetId on the first line, then one "index:item" line per item, starting at 0.
			return string.Format("{0}\n{1}", 
				AssetId,
				string.Join("\n", this.Items.Select((x,index) => string.Format("{0}:{1}", index, x.ToString())).ToArray()));
		}

		public MaterialCustomizer Clone()
		{
			MaterialCustomizer clone = new MaterialCustomizer();
			// The clone shares the same texture dictionary and the same item instances, and it
			// starts with an empty undo stack.
			clone.DecompressedTextures = this.DecompressedTextures;
			clone.items.AddRange(this.items);
			clone.AssetId = this.AssetId;
			return clone;
		}
		
	}
}
