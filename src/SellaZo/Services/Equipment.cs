using System.Collections.Generic;

using BestHTTP;
using UnityEngine;


using Cirrious.CrossCore;
using SellaZo.Models;
using SellaZo.Models.DB;
using SellaZo.Models.Json;

using EvdaFen.Solvavo;
using EvdaFen.Extensions;
using EvdaFen.Imaging;
using EvdaFen.WebService;

using ZipConstants = Pathfinding.Ionic.Zip.ZipConstants;
using Pathfinding.Ionic.Zip;
using Numerics;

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
