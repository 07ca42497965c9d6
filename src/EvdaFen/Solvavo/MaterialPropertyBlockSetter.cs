/*
 * Keeps serializable lists of named color, float, vector and texture overrides and pushes them
 * onto child renderers through one MaterialPropertyBlock. The working order is UpdateRendererList,
 * then UpdateMaterialPropertyBlock, then Apply. UpdateRendererList gathers renderers under this
 * object, or only those with a shared material named MaterialName. UpdateMaterialPropertyBlock
 * rebuilds the block from the lists, and Apply sets it on each gathered renderer; Reset sets an
 * empty block instead. The _MainTex, _MainTex_ST and _Color helpers edit the lists and then
 * re-apply.
 */
using UnityEngine;
using AdvancedInspector;
using VoxelBusters.RuntimeSerialization;
using System.Collections.Generic;

using System;

namespace EvdaFen.Solvavo {
	[RuntimeSerializable(typeof(MonoBehaviour), true, false)]
	public class MaterialPropertyBlockSetter : MonoBehaviour {
		[Serializable]
		public class ColorProperty {
			public string Name;
			public Color Value;
		}
		
		[Serializable]
		public class VectorProperty {
			public string Name;
			public Vector4 Value;
		}
		
		[Serializable]
		public class FloatProperty {
			public string Name;
			public float Value;
		}
		
		[Serializable][RuntimeSerializable(typeof(MonoBehaviour), true, false)]
		public class TextureProperty {
			public string Name;
			public Texture Value;
		}
		
		public List<ColorProperty> ColorOverrides = new List<ColorProperty>();
		public List<FloatProperty> FloatOverrides = new List<FloatProperty>();
		public List<VectorProperty> VectorOverrides = new List<VectorProperty>();
		public List<TextureProperty> TextureOverrides = new List<TextureProperty>();
	
		public string MaterialName;
	
		private List<Renderer> _Renderers = new List<Renderer>();
		
		/// <summary>
		/// Static, so one lazily created empty block serves every instance; this class only ever
		/// passes it to SetPropertyBlock.
		/// </summary>
		static private MaterialPropertyBlock _Empty;
		
		static private MaterialPropertyBlock Empty {
			get {
				return _Empty == null ? _Empty = new MaterialPropertyBlock() : _Empty;
			}
		}
		
		private MaterialPropertyBlock _MaterialPropertyBlock;
		
		private MaterialPropertyBlock MaterialPropertyBlock {
			get {
				return _MaterialPropertyBlock == null ? _MaterialPropertyBlock = new MaterialPropertyBlock() : _MaterialPropertyBlock;
			}
		}
		
	  	[Inspect]
		public void UpdateMaterialPropertyBlock() {
	  	
	  		// Clearing first stops overrides removed from the lists from staying in the block.
	  		// Colors, vectors, floats and then textures are written in that order.
	  		MaterialPropertyBlock.Clear();
			foreach (var colorOverride in this.ColorOverrides) {
				MaterialPropertyBlock.SetColor(colorOverride.Name, colorOverride.Value);
			}
			
			foreach (var vectorOverride in this.VectorOverrides) {
				MaterialPropertyBlock.SetVector(vectorOverride.Name, vectorOverride.Value);
			}
			
			foreach (var floatOverride in this.FloatOverrides) {
				MaterialPropertyBlock.SetFloat(floatOverride.Name, floatOverride.Value);
			}
			
			foreach (var textureOverride in this.TextureOverrides) {
				// Unity's bool conversion is false for null or destroyed textures, so those
				// entries are skipped rather than set.
				if (textureOverride.Value) {
					MaterialPropertyBlock.SetTexture(textureOverride.Name, textureOverride.Value);
				}
			}
	  	}
		
		public List<Renderer> Renderers {
			get  {
				return _Renderers;
			}
			set  {
				// Replaces the list reference and logs through GameController; UpdateRendererList
				// later clears whatever list was assigned here.
				_Renderers = value;
				GameController.Instance.Log("set Renderer");
			}
		}
		
		[Inspect]
		public void UpdateRendererList() {
			var renderers = this.GetComponentsInChildren<Renderer>();
			
			// Clears the list in place before refilling it. The break stops a renderer from being
			// added twice when several of its materials match the name.
			Renderers.Clear();
			
			if (string.IsNullOrEmpty(MaterialName))
			{
				Renderers.AddRange(renderers);
			}
			else 
			{
				foreach (var r in renderers) 
				{
					foreach (var m in r.sharedMaterials) 
					{
						if (m.name == MaterialName) {
							Renderers.Add(r);
							break;
						}
					}
				}
			}
		}
		
		#region Child Control
		[Inspect]
		public void Apply()
	  	{
			// Uses the block as it stands, so after editing the lists call
			// UpdateMaterialPropertyBlock first.
			foreach (var renderer in Renderers)
				renderer.SetPropertyBlock(MaterialPropertyBlock);
		}
		
		[Inspect]
		public void Reset() 
		{
			foreach (var renderer in Renderers)
				renderer.SetPropertyBlock(Empty);
		}
		#endregion
		
		#region for preview texture in inspector
		[Group("Change Texture")][Inspect]
		public void UseTexture()
		{
			// Reuses an existing _MainTex entry or adds one, then rebuilds and applies so the
			// inspector preview shows up right away.
			var texOverride = TextureOverrides.Find(p => p.Name == "_MainTex");
			if (texOverride == null) {
				TextureOverrides.Add(texOverride = new TextureProperty() {
					Name = "_MainTex"
				});
			}
			texOverride.Value = TextureToUse;
			
			this.UpdateMaterialPropertyBlock();
			this.Apply();
		}
		
		[Group("Change Texture")]
		public Texture TextureToUse;
		#endregion for preview texture in inspector
		
		#region General Details
		public Vector4 GetTextureTilingAndOffset()
		{
			var texToIntensityProp = VectorOverrides.Find(p => p.Name == "_MainTex_ST");
			// Without an override it returns (1,1,0,0), meaning scale 1 in xy and offset 0 in zw
			// in the _ST layout.
			return texToIntensityProp == null ? new Vector4(1f,1f,0f,0f) : texToIntensityProp.Value;
		}
		
		public void SetTextureTilingAndOffset(Vector4 tilingAndOffset)
		{
			var texToIntensityProp = VectorOverrides.Find(p => p.Name == "_MainTex_ST");
			if (texToIntensityProp == null) {
				VectorOverrides.Add(texToIntensityProp = new VectorProperty() {
					Name = "_MainTex_ST",
					Value = new Vector4(1f,1f,0f,0f)
				});
			}
			texToIntensityProp.Value = tilingAndOffset;
			this.UpdateMaterialPropertyBlock();
			this.Apply();
		}
		
		public Color GetColor()
		{
			var colorProp = ColorOverrides.Find(p => p.Name == "_Color");
			// Without an override it returns transparent black (0,0,0,0).
			return colorProp == null ? new Color(0,0,0,0f) : colorProp.Value;
		}
		
		public void SetColor(Color color)
		{
			var colorProp = ColorOverrides.Find(p => p.Name == "_Color");
			if (colorProp == null) {
				ColorOverrides.Add(colorProp = new ColorProperty() {
					Name = "_Color",
					Value = new Color(0,0,0,0f)
				});
			}
			colorProp.Value = color;
			
			// Writes only the color overrides onto the current block without clearing it, so
			// values already in the block stay. If the block was never rebuilt, only the colors
			// reach the renderers.
			foreach (var colorOverride in this.ColorOverrides) {
				MaterialPropertyBlock.SetColor(colorOverride.Name, colorOverride.Value);
			}
			this.Apply();
		}
		#endregion General Details
	}
	
}
