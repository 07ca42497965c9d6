/*
 * Defines the asset type names and an XML parser that turns an asset description into display
 * settings and material customizations. StartElement copies attributes from the root element into
 * public fields. It then turns each later BlendLayer, Tex or Color element into a
 * MaterialCustomItem added to MaterialCustomizer, and records nothing for any other element. Once
 * one BlendLayer has been added, every element after it is skipped, so the order of elements in
 * the XML decides what is kept.
 */
using System;
using System.Collections.Generic;
using System.Globalization;


using System.Xml.XPath;
using EvdaFen.Fob;

namespace EvdaFen.Solvavo {
	public static class AssetType {
		public const string Solvavo = "solvavo";
		public const string Json = "json";

		public static string[] AllTypes = {Solvavo,Json}; 
	}
	
	public class AssetXMLParser : XMLParser {

		public string DisplayObject = string.Empty;
		public string ParentNode = string.Empty;
		public string Layer = string.Empty;
		
		public float HeelHeight,ShoeHeight;
		
		public bool HasHeelHeight,HasShoeHeight;
		public bool SmoothTangents;

		/// <summary>
		/// Set after the first complete BlendLayer; from then on StartElement returns at once for
		/// every non-root element, before checking its name.
		/// </summary>
		private bool SkipRest;

		public MaterialCustomizer MaterialCustomizer = new MaterialCustomizer();
		public List<string> TextureMaterial = new List<string>(); 
		
		protected override void StartElement(string elementName, Dictionary<string, string> attrList)
		{
			if(IsParsingRootElement){//<asset display="IHT_SamplePoster" iniParam="render=NoShadow">
				string iniParam =string.Empty;
				if(!attrList.TryGetValue("iniParam", out iniParam)){
					iniParam = string.Empty;
				}
				if(!attrList.TryGetValue("display", out DisplayObject)){
					DisplayObject = string.Empty;
				}
				if(!attrList.TryGetValue("parentNode", out ParentNode)){
					ParentNode = string.Empty;
				}
				if(!attrList.TryGetValue("layer", out Layer)){
					Layer = string.Empty;
				}
				
				string heelHeight = string.Empty;
				// Parsing uses the invariant culture and allows thousands separators, so '1,250.5'
				// reads as 1250.5 on any device locale. A missing or unparseable value sets
				// HeelHeight to 0 and leaves HasHeelHeight as it was, since this code only ever
				// sets it true; the shoe height below follows the same rule.
				if(!attrList.TryGetValue("heel", out heelHeight) || !float.TryParse(heelHeight, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out HeelHeight)){
					HeelHeight = 0f;
				}else{
					HasHeelHeight = true;
				}
				heelHeight = string.Empty;
				if(!attrList.TryGetValue("shoe", out heelHeight) || !float.TryParse(heelHeight, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out ShoeHeight)){
					ShoeHeight = 0f;
				}else{
					HasShoeHeight = true;
				}


				string smoothTangents = string.Empty;
				int smoothTanget;
				// Only an integer is accepted: '1' or '2' gives true, '0' gives false, and a word
				// such as 'true' fails int.TryParse and also gives false.
				if(!attrList.TryGetValue("smoothTangents", out smoothTangents) || !int.TryParse(smoothTangents, out smoothTanget)){
					SmoothTangents = false;
				}else{
					SmoothTangents = (smoothTanget!=0)?true:false;
				}
				
			}else{
				if(SkipRest){
					return;
				}
				if("BlendLayer".Equals(elementName)){
					
					string materialName;
					// A BlendLayer lacking mtl or fname is dropped without setting SkipRest, so a
					// later complete BlendLayer can still be taken.
					if(!attrList.TryGetValue("mtl", out materialName)){
						return;
					}

					string textureName;
					if(!attrList.TryGetValue("fname", out textureName)){
						return;
					}
					MaterialCustomItem materialCustomItem = new MaterialCustomItem();
					materialCustomItem.operation = elementName; 
					materialCustomItem.matName = materialName; 
					materialCustomItem.type = "Texture"; 
					materialCustomItem.parameter = "filename";
					// The file name is kept without its image extension; tiling, offset and
					// rotation are set only when their attributes are present.
					materialCustomItem.value = textureName.GetPathWithoutImageExtension(); 
					string uvStr;
					if(attrList.TryGetValue("ftiling", out uvStr)) {
						materialCustomItem.uvTiling = MaterialCustomizer.StringToVector2(uvStr);
					}
					if(attrList.TryGetValue("foffset", out uvStr)) {
						materialCustomItem.uvOffset = MaterialCustomizer.StringToVector2(uvStr);
					}
					if(attrList.TryGetValue("frotdeg", out uvStr)) {
						materialCustomItem.uvRotDeg = MaterialCustomizer.StringToFloat(uvStr);
					}
					
					MaterialCustomizer.AddItem(materialCustomItem);
					
					SkipRest = true;
					return;
				}
				
				if("Tex".Equals(elementName)){
					
					string materialName;
					if(!attrList.TryGetValue("mtl", out materialName)){
						return;
					}
					string field;
					if(!attrList.TryGetValue("field", out field)){
						return;
					}
					string value;
					if(!attrList.TryGetValue("value", out value)){
						return;
					}
					string fieldLower = field.ToLower();
					// The match runs on a lowered copy, so case is ignored: a field
					// 'Diffuse_Bitmap' becomes 'diffuse_bitmap' and is kept, while a field with
					// neither '_bitmap' nor '_mask' is dropped. TextureMaterial is a List, so a
					// material named in several matching Tex elements is added once per element.
					if (fieldLower.Contains("_bitmap") || fieldLower.Contains("_mask")) {
						MaterialCustomItem materialCustomItem = new MaterialCustomItem();
						materialCustomItem.operation = elementName; 
						materialCustomItem.matName = materialName; 
						materialCustomItem.type = "Texture"; 
						materialCustomItem.target = field;
						materialCustomItem.parameter = "filename";
						materialCustomItem.value = value.GetPathWithoutImageExtension(); 
						MaterialCustomizer.AddItem(materialCustomItem);
						this.TextureMaterial.Add(materialName);
					}
					return;
				}
				// MonoOut, Opacity and Blend return with nothing recorded, the same result as for
				// any element name not handled here.
				if("MonoOut".Equals(elementName)){
					return;
				}
				if("Opacity".Equals(elementName)){
					return;
				}
				if("Blend".Equals(elementName)){
					return;
				}
				if("Color".Equals(elementName)){
					
					string materialName;
					if(!attrList.TryGetValue("mtl", out materialName)){
						return;
					}
					string field;
					if(!attrList.TryGetValue("field", out field)){
						return;
					}
					string value;
					if(!attrList.TryGetValue("value", out value)){
						return;
					}
					MaterialCustomItem materialCustomItem = new MaterialCustomItem();
					materialCustomItem.operation = elementName; 
					materialCustomItem.matName = materialName; 
					materialCustomItem.type = "Color"; 
					materialCustomItem.target = field;
					materialCustomItem.parameter = "color";
					materialCustomItem.value = value; 
					// The raw value string is kept alongside the Color that
					// MaterialCustomizer.StringToColor derives from it.
					materialCustomItem.color_val = MaterialCustomizer.StringToColor(materialCustomItem.value);
					MaterialCustomizer.AddItem(materialCustomItem);
					return;
				}
				
			}

		}
	}
	
}
