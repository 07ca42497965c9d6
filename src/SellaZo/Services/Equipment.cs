using System.Collections.Generic;

using UnityEngine;


using Cirrious.CrossCore;
using SellaZo.Models;
using SellaZo.Models.DB;

using EvdaFen.Solvavo;
using EvdaFen.Imaging;
using EvdaFen.WebService;


namespace SellaZo.Services
{
	/// <summary>
	/// Pairs an equipped item with the scene objects made for it, namely its SOLVAVO root, material
	/// customizer and decoded textures keyed by name.
	/// </summary>
	public class Equipment
	{
		public Item item;
		public SolvavoRootComponent solvavoRootComponent;
		public MaterialCustomizer materialCustomizer;

		public Dictionary<string, TextureDecoder> DecompressedTextures;
	}
}
