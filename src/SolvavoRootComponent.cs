/*
 * Acts as the root of a loaded character part. It keeps a case-insensitive name-to-Transform bone
 * map and a morph parameter map, and copies both into parallel lists around Unity serialization.
 * AttachTo parents the part under a bone found in another root's map, falling back to a head bone
 * or that root itself. Skin binding, morphing and material work are passed on to the
 * SkinBindComponent, MorphComponent and MaterialComponent arrays, and CreateTexture caches decoded
 * textures by name. BakeMesh turns skinned renderers into static meshes, and when CleanUpOnDestroy
 * is set, destruction frees the meshes, materials, textures and components held here.
 */
using EvdaFen;
using EvdaFen.Solvavo;
using EvdaFen.Imaging;
using SellaZo.Services;
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

using Debug = UnityEngine.Debug;

[SelectionBase]
[VoxelBusters.RuntimeSerialization.RuntimeSerializable(typeof(MonoBehaviour), true, false)]
public class SolvavoRootComponent : MonoBehaviour, ISerializationCallbackReceiver
{
	public bool HasShoeHeight = false;
	public float ShoeHeight = 0.0f;
	public bool HasHeelHeight = false;
	public float HeelHeight = 0.0f;

	public SkinBindComponent[] SkinBindComponents;
	public MorphComponent[] MorphComponents;
	public MaterialComponent[] MaterialComponents;

	public string ParentNode = string.Empty;
	/// <summary>
	/// Keys compare case-insensitively, so "Head" and "head" are one entry; Add on such a duplicate
	/// throws.
	/// </summary>
	public Dictionary<string, Transform> Bones = new Dictionary<string, Transform>(StringComparer.OrdinalIgnoreCase);

	/// <summary>
	/// Parallel key/value lists that hold Bones for Unity, which cannot serialize a Dictionary;
	/// index i of each list forms one entry.
	/// </summary>
	[HideInInspector, SerializeField]
	private List<string> _BoneKeys = new List<string>();
	[SerializeField]
	private List<Transform> _BoneValues = new List<Transform>();

	public List<GameObject> VisualObjects = new List<GameObject>();

	public MeshFilter[] MeshFilters;
	public MeshRenderer[] MeshRenderers;
	public SkinnedMeshRenderer[] SkinnedMeshRenderers;

	public List<Texture2D> Textures = new List<Texture2D>();
	public List<UnityEngine.Material> Materials = new List<UnityEngine.Material>();
	public Dictionary<string, float> MorphChannelParameters = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);

	[HideInInspector, SerializeField]
	private List<string> _MorphChannelParameterKeys = new List<string>();
	[HideInInspector, SerializeField]
	private List<float> _MorphChannelParameterValues = new List<float>();

	/// <summary>
	/// Roots whose bone maps are passed to every SkinBindComponent in ApplySkinBind; duplicates are
	/// kept out by AddSkinBindBoneSource.
	/// </summary>
	[SerializeField]
	private List<SolvavoRootComponent> _SkinBindBoneSources = new List<SolvavoRootComponent>();

	/// <summary>
	/// Gates all asset freeing in OnDestroy, and also whether BakeMesh destroys the original
	/// skinned meshes.
	/// </summary>
	public bool CleanUpOnDestroy = true;

	public void OnBeforeSerialize()
	{
		SaveBoneMapChanges();
		SerializeDictionary(MorphChannelParameters, _MorphChannelParameterKeys, _MorphChannelParameterValues);
	}

	/// <summary>
	/// Call this after editing Bones directly, or the change is lost at the next serialization
	/// round trip.
	/// </summary>
	public void SaveBoneMapChanges()
	{
		SerializeDictionary(Bones, _BoneKeys, _BoneValues);
	}

	/// <summary>
	/// Rewrites both lists from scratch in dictionary enumeration order, so keys[i] always pairs
	/// with values[i].
	/// </summary>
	private void SerializeDictionary<TKey, TValue>(Dictionary<TKey, TValue> dictionary, List<TKey> keys, List<TValue> values)
	{
		keys.Clear();
		values.Clear();
		foreach (var item in dictionary)
		{
			keys.Add(item.Key);
			values.Add(item.Value);
		}
	}

	public void OnAfterDeserialize()
	{
		DeserializeDictionary(Bones, _BoneKeys, _BoneValues);
		DeserializeDictionary(MorphChannelParameters, _MorphChannelParameterKeys, _MorphChannelParameterValues);
	}

	/// <summary>
	/// Uses the shorter list length, so 3 keys with 2 values rebuild only 2 entries; a repeated key
	/// makes Add throw.
	/// </summary>
	private void DeserializeDictionary<TKey, TValue>(Dictionary<TKey, TValue> dictionary, List<TKey> keys, List<TValue> values)
	{
		dictionary.Clear();
		int count = Math.Min(keys.Count, values.Count);
		for (int i = 0; i < count; i++)
		{
			dictionary.Add(keys[i], values[i]);
		}
	}

	/// <summary>
	/// Destroy is deferred to the end of the frame; sharedMesh is nulled right away so nothing
	/// renders a mesh that is about to go.
	/// </summary>
	void OnDestroy()
	{
		if (!CleanUpOnDestroy) return;

		if (MeshFilters != null)
		{
			foreach (MeshFilter meshFilter in MeshFilters)
			{
				if (meshFilter && meshFilter.sharedMesh)
				{
					Destroy(meshFilter.sharedMesh);
					meshFilter.sharedMesh = null;
				}
			}
		}

		if (SkinnedMeshRenderers != null)
		{
			foreach (SkinnedMeshRenderer renderer in SkinnedMeshRenderers)
			{
				if (renderer && renderer.sharedMesh)
				{
					Destroy(renderer.sharedMesh);
					renderer.sharedMesh = null;
				}
			}
		}

		if (Materials != null)
		{
			foreach (UnityEngine.Material material in Materials)
			{
				if (material)
				{
					// Only a main texture whose name contains TattooRendered is freed along with
					// its material; other textures are freed from Textures below.
					Texture2D texture = material.GetTexture("_MainTex") as Texture2D;
					if (texture != null && texture.name.Contains("TattooRendered")) Destroy(texture);
					Destroy(material);
				}
			}
		}

		if (Textures != null)
		{
			foreach (Texture2D texture in Textures)
			{
				if (texture) Destroy(texture);
			}
		}

		if (SkinBindComponents != null)
		{
			foreach (SkinBindComponent skinBindComponent in SkinBindComponents)
			{
				if (skinBindComponent) Destroy(skinBindComponent);
			}
		}

		if (MorphComponents != null)
		{
			foreach (MorphComponent morphComponent in MorphComponents)
			{
				if (morphComponent) Destroy(morphComponent);
			}
		}

		if (MaterialComponents != null)
		{
			foreach (MaterialComponent materialComponent in MaterialComponents)
			{
				if (materialComponent) Destroy(materialComponent);
			}
		}
	}

	/// <summary>
	/// IsChildOf is also true for this transform itself; bones outside this hierarchy are silently
	/// ignored.
	/// </summary>
	public void AddBone(Transform bone)
	{
		if (bone.IsChildOf(transform))
		{
			Bones.Add(bone.name, bone);
			SaveBoneMapChanges();
		}
	}

	public void AddAllBones(Transform bone)
	{
		if (bone.IsChildOf(transform))
		{
			bool bonesAdded = false;
			// GetComponentsInChildren includes bone itself, so the starting transform is added too
			// unless it has a Renderer.
			Transform[] transforms = bone.GetComponentsInChildren<Transform>();
			foreach (Transform transform in transforms)
			{
				// Transforms carrying a Renderer are treated as visuals, not bones.
				if (transform.GetComponent<Renderer>())
					continue;
				
				Bones.Add(transform.name, transform);
				
				bonesAdded = true;
			}

			if (bonesAdded) SaveBoneMapChanges();
		}
	}

	/// <summary>
	/// Finds the entry by value rather than by name, because the map key may differ from the
	/// Transform's current name; only the first match is removed.
	/// </summary>
	public void RemoveBone(Transform bone)
	{
		string removeKey = null;
		foreach (KeyValuePair<string, Transform> item in Bones)
		{
			if (item.Value == bone)
			{
				removeKey = item.Key;
				break;
			}
		}

		if (removeKey != null)
		{
			Bones.Remove(removeKey);
			SaveBoneMapChanges();
		}
	}

	/// <summary>
	/// Walks bone and its descendants, skipping those with a Renderer, and looks each up in Bones
	/// by value; the serialized lists are refreshed once at the end, not after each removal.
	/// </summary>
	public void RemoveAllBones(Transform bone)
	{
		bool bonesRemoved = false;
		string removeKey = null;
		Transform[] transforms = bone.GetComponentsInChildren<Transform>();
		foreach (Transform transform in transforms)
		{
			if (transform.GetComponent<Renderer>())
				continue;
			foreach (KeyValuePair<string, Transform> item in Bones)
			{
				if (item.Value == transform)
				{
					removeKey = item.Key;
					break;
				}
			}

			if (removeKey != null)
			{
				Bones.Remove(removeKey);
				bonesRemoved = true;
			}
		}

		if (bonesRemoved) SaveBoneMapChanges();
	}

	/// <summary>
	/// Only the bone objects and listed VisualObjects are changed; their other children keep their
	/// layers.
	/// </summary>
	public void SetLayer(int layer)
	{
		foreach (var value in Bones.Values)
		{
			value.gameObject.layer = layer;
		}

		foreach (var item in VisualObjects)
		{
			item.layer = layer;
		}
	}

	/// <summary>
	/// A null or destroyed target means detach. Any exception is caught and logged, so a failed
	/// attach leaves the transform wherever it was.
	/// </summary>
	public void AttachTo(SolvavoRootComponent target, bool isHead = false)
	{
		try
		{
			if(!target)
			{
				Detach();
				return;
			}

			// Uses the object name as it stands; these markers only decide the analytics logging
			// and the head-bone fallback below.
			bool isEyelash = name == "Head" || name.Contains(".9539") || name.Contains(".9536") || name.Contains(".9544") || name.Contains(".9547");
			bool parentNodeEmpty = string.IsNullOrEmpty(ParentNode);
            if (parentNodeEmpty)
            {
                // Turns a null ParentNode into an empty string, since Dictionary.TryGetValue
                // throws on a null key.
                ParentNode = string.Empty;
            }

            Transform parentBone;
			bool parentBoneNotFound = !target.Bones.TryGetValue(ParentNode, out parentBone);
			if (parentNodeEmpty || parentBoneNotFound)
			{				
				if (isEyelash)
				{
					// Logging needs a scene object named GAv4 with the analytics service; without
					// it the fallback still runs and nothing is logged.
					GameObject go_GA = GameObject.Find("GAv4");

					if(go_GA)
					{
						OmgGoogleAnalyticsService g = go_GA.GetComponent<OmgGoogleAnalyticsService>();
						if (g != null)
						{
							// Tells apart a part with no parent name from one whose parent name is
							// missing from target's bone map.
							if (parentNodeEmpty)
							{
								g.LogEvent("SolvavoError", "NoParent", "", 1);
								Debug.LogError("Log error to GA, SolvavoError:NoParent");
							}
							else
							{
								g.LogEvent("SolvavoError", "NotInHierarchy", ParentNode, 1);
								Debug.LogError("Log error to GA, SolvavoError:NotInHierarchy");
							}
						}
					}
				}

				if (isEyelash)
				{
					// For these parts the head bone is tried next. Other parts keep
					// parentBoneNotFound as it was and go straight to the root.
					parentBoneNotFound = !target.Bones.TryGetValue("Bip01 Head", out parentBone);
				}

				if(parentBoneNotFound)
				{
					// Last resort: parent to the target root, so the part is always attached to
					// something.
					parentBone = target.transform;
				}
			}

			SetParent(transform, parentBone);
		}
		catch(Exception e)
		{
			Debug.LogError("attach have error : " + e.Message);
		}
	}

	public void Detach()
	{
		SetParent(transform, null);
	}

	/// <summary>
	/// Zeroes the local transform so the child sits exactly at the parent bone's pivot, or at world
	/// origin when detached.
	/// </summary>
	private static void SetParent(Transform t, Transform parent)
	{
		t.parent = parent;
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		t.localScale = Vector3.one;
	}

	/// <summary>
	/// Editor-menu action that also runs at runtime; it cannot be undone because the skinned
	/// renderers and components are removed at once.
	/// </summary>
	[ContextMenu("Bake Mesh")]
	public void BakeMesh()
	{
		// Sized so static entries come first and baked ones after: with 2 MeshFilters and 3
		// skinned renderers the baked meshes land at indices 2, 3 and 4.
		MeshFilter[] meshFilters = new MeshFilter[MeshFilters.Length + SkinnedMeshRenderers.Length];
		MeshRenderer[] meshRenderers = new MeshRenderer[MeshRenderers.Length + SkinnedMeshRenderers.Length];

		int index = 0;
		// MeshRenderers is read at the same indices as MeshFilters, so the two arrays must be
		// parallel and at least as long.
		for (; index < MeshFilters.Length; index++)
		{
			meshFilters[index] = MeshFilters[index];
			meshRenderers[index] = MeshRenderers[index];
		}

		foreach (SkinnedMeshRenderer renderer in SkinnedMeshRenderers)
		{
			GameObject go = renderer.gameObject;
			UnityEngine.Material[] materials = renderer.sharedMaterials;
			Mesh mesh = renderer.sharedMesh;

			Mesh newMesh = new Mesh();
			newMesh.name = string.Format("{0}_baked", mesh.name);
			newMesh.Clear();
			// Bakes the current pose, morphs included, into a new mesh before the skinned renderer
			// and its mesh are destroyed.
			renderer.BakeMesh(newMesh);

			if (CleanUpOnDestroy)
			{
				DestroyImmediate(mesh);
			}
			// The SkinnedMeshRenderer must be gone before AddComponent<MeshRenderer>, since Unity
			// allows only one Renderer per GameObject.
			DestroyImmediate(renderer);

			MeshRenderer newRenderer = go.AddComponent<MeshRenderer>();
			newRenderer.sharedMaterials = materials;
			meshRenderers[index] = newRenderer;

			MeshFilter newFilter = go.AddComponent<MeshFilter>();
			newFilter.sharedMesh = newMesh;
			// Passing true frees the CPU-side copy, so the baked mesh can no longer be read or
			// edited from script.
			newMesh.UploadMeshData(true);
			meshFilters[index] = newFilter;

			index++;
		}

		foreach (SkinBindComponent skinBindComponent in SkinBindComponents)
		{
			DestroyImmediate(skinBindComponent);
		}

		foreach (MorphComponent morphComponent in MorphComponents)
		{
			DestroyImmediate(morphComponent);
		}

		MeshFilters = meshFilters;
		MeshRenderers = meshRenderers;
		MorphComponents = new MorphComponent[0];
		SkinnedMeshRenderers = new SkinnedMeshRenderer[0];
		SkinBindComponents = new SkinBindComponent[0];

		// Once baked, nothing is skinned any more, so the only bone source left is this root.
		_SkinBindBoneSources.Clear();
		AddSkinBindBoneSource(this);
	}
	
	public void AddSkinBindBoneSource(SolvavoRootComponent source)
	{
		if (!_SkinBindBoneSources.Contains(source))
		{
			_SkinBindBoneSources.Add(source);
		}
	}

	public void RemoveSkinBindBoneSource(SolvavoRootComponent source)
	{
		_SkinBindBoneSources.Remove(source);
	}
	
	[ContextMenu("Apply Skin Bind")]
	public void ApplySkinBind()
	{
		foreach (SkinBindComponent skinBindComponent in SkinBindComponents)
		{
			skinBindComponent.ApplySkinBind(_SkinBindBoneSources);
		}
	}

	[ContextMenu("Reset Skin Bind")]
	public void ResetSkinBind()
	{
		foreach (SkinBindComponent skinBindComponent in SkinBindComponents)
		{
			skinBindComponent.ResetSkinBind();
		}
	}

	/// <summary>
	/// Returns the total count of bones that components report as unapplied; 0 means every
	/// component is fully bound.
	/// </summary>
	public int CheckSkinBind(bool dump = false)
	{
		int unappliedBoneCount = 0;
		foreach (SkinBindComponent sbc in SkinBindComponents)
		{
			int[] unappliedBones = sbc.GetUnappliedBones();
			unappliedBoneCount += unappliedBones.Length;
		}
		return unappliedBoneCount;
	}

	public void ResetMorphChannelParameters()
	{
		foreach (MorphComponent morphComponent in MorphComponents)
		{
			morphComponent.ResetMorphChannelParameters();
		}
	}

	/// <summary>
	/// Merges into the stored parameters, overwriting matching keys, but each MorphComponent gets
	/// only the incoming dictionary, not the merged one.
	/// </summary>
	public void ApplyMorph(Dictionary<string, float> morphChannelParameters)
	{
		foreach (KeyValuePair<string, float> item in morphChannelParameters)
		{
			MorphChannelParameters[item.Key] = item.Value;
		}
		
		foreach (MorphComponent morphComponent in MorphComponents)
		{
			morphComponent.ApplyMorph(morphChannelParameters);
		}
	}

	/// <summary>
	/// None and All render every component, and so does FullBody; any other part renders only
	/// components whose MaterialName equals the enum name exactly, case included.
	/// </summary>
	public void RenderMaterials(CosmeticPart specificPart = CosmeticPart.None)
	{
		foreach (MaterialComponent materialComponent in MaterialComponents)
		{
			// Components whose names contain any of these three substrings are never rendered
			// here.
			if ((materialComponent.name.Contains("tongue")) || (materialComponent.name.Contains("tougue")) || (materialComponent.name.Contains("tooth")))
				continue;

			switch (specificPart)
			{
				case CosmeticPart.None:
				case CosmeticPart.All:
					break;

				default:
					if (specificPart != CosmeticPart.FullBody && !string.Equals(specificPart.ToString(), materialComponent.MaterialName))
						continue;
					break;
			}

			System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
			sw.Start();
			materialComponent.RenderMaterial(false);
			sw.Stop();
		}
	}

	public void SetRenderQuality(bool compressed, ShaderBinaryBlend.Quality RTQuality, ShaderBinaryBlend.Colorbits RTColorType, TextureFormat tempformat = TextureFormat.RGB24)
	{
		foreach (MaterialComponent materialComponent in MaterialComponents)
		{
			if ((materialComponent.name.Contains("tongue")) || (materialComponent.name.Contains("tougue")) || (materialComponent.name.Contains("tooth"))) continue;
			materialComponent.SetRenderQuality(compressed, RTQuality, RTColorType, tempformat);
		}
	}

	/// <summary>
	/// Several components may share one Material; the set makes sure each shared material is
	/// customized once, so a customizer is not applied twice to it.
	/// </summary>
	public void ApplyMaterialCustomizers(MaterialCustomizer mc, bool IsUndo = false)
	{
		if (mc == null) return;

		HashSet<UnityEngine.Material> finishedMaterials = new HashSet<UnityEngine.Material>();
		foreach (MaterialComponent materialComponent in MaterialComponents)
		{
			if ((materialComponent.name.Contains("tongue")) || (materialComponent.name.Contains("tougue")) || (materialComponent.name.Contains("tooth")))
				continue;
			if (finishedMaterials.Contains(materialComponent.Material))
				continue;

			materialComponent.Apply(mc, IsUndo);
			finishedMaterials.Add(materialComponent.Material);
		}
	}

	/// <summary>
	/// Looks in Textures by key (textureName by default), ignoring case, and decodes only on a
	/// miss. New textures are cached in Textures and freed by OnDestroy or RemoveTexture.
	/// </summary>
	public Texture2D CreateTexture(string textureName, Dictionary<string, TextureDecoder> decompressedTextures, TextureWrapMode wrapMode = TextureWrapMode.Clamp, int textureIndex = 0, bool mipMap = true, string key = null)
	{
		if (key == null) key = textureName;
		Texture2D texture2D = Textures.Find((Texture2D tex) => { return tex && string.Equals(tex.name, key, StringComparison.OrdinalIgnoreCase); });
		if (!texture2D)
		{
			if (decompressedTextures != null)
			{
				texture2D = LoadTexture(textureName, decompressedTextures, wrapMode, textureIndex, mipMap, key);
				if (texture2D) Textures.Add(texture2D);
			}
		}
		return texture2D;
	}

	public void RemoveTexture(string textureName, string key = null)
	{
		if (key == null) key = textureName;
		Texture2D texture2D = Textures.Find((Texture2D tex) => { return tex && string.Equals(tex.name, key, StringComparison.OrdinalIgnoreCase); });
		if (texture2D)
		{
			Textures.Remove(texture2D);
			// DestroyImmediate frees the texture at once, so a material still pointing at it loses
			// it in the same frame.
			DestroyImmediate(texture2D);
		}
	}

	private Texture2D LoadTexture(string textureName, Dictionary<string, TextureDecoder> decompressedTextures, TextureWrapMode wrapMode, int textureIndex, bool mipMap, string key)
	{
		if (key == null) key = textureName;
		Texture2D texture = null;

		TextureDecoder decoder;
		if (TryGetTextureDecoder(textureName, decompressedTextures, out decoder))
		{
			// An index at or beyond TextureCount yields no texture and only a warning.
			if (textureIndex < decoder.TextureCount)
			{
				// With mipMap false, mip levels are off even when the decoder has them.
				texture = new Texture2D(decoder.Width, decoder.Height, decoder.TextureFormat, mipMap ? decoder.MipMap : false);
				texture.name = key;
				texture.wrapMode = wrapMode;
				// Repeat wrapping is only kept for power-of-two sizes: a 512x300 texture is forced
				// to Clamp because 300 is not a power of two.
				if (!TextureDecoder.IsPowerOfTwo(decoder.Width) || !TextureDecoder.IsPowerOfTwo(decoder.Height))
					texture.wrapMode = TextureWrapMode.Clamp;
				texture.anisoLevel = 9;
				texture.filterMode = FilterMode.Trilinear;
			}
		}

		if (texture) texture.LoadImageRaw(decoder, textureIndex, false);
		else ShowLoadTextureWarnings(textureName, textureIndex, decoder, decompressedTextures);
		return texture;
	}

	/// <summary>
	/// With an exact-name miss, a dictionary holding exactly one decoder uses that decoder whatever
	/// its name; a null dictionary always returns false.
	/// </summary>
	private bool TryGetTextureDecoder(string textureame, Dictionary<string, TextureDecoder> decompressedTextures, out TextureDecoder decoder)
	{
		decoder = null;

		if (decompressedTextures != null && !decompressedTextures.TryGetValue(textureame, out decoder))
		{
			decoder = null;
			if (decompressedTextures.Count == 1) decoder = decompressedTextures.ElementAt(0).Value;
		}

		return decoder != null;
	}

	/// <summary>
	/// The message explains the failure: with a decoder, the index was out of range, so its count
	/// is shown; without one, the available names are listed.
	/// </summary>
	private void ShowLoadTextureWarnings(string textureName, int textureIndex, TextureDecoder decoder, Dictionary<string, TextureDecoder> decompressedTextures)
	{
		StringBuilder sb = new StringBuilder();
		sb.AppendFormat("Unable to find texture: {0}[{1}]\n", textureName, textureIndex);
		if (decoder != null) sb.AppendFormat("texture count: {0}\n", decoder.TextureCount);
		else if (decompressedTextures != null) sb.AppendFormat("DecompressedTextures: {0}", string.Join(", ", decompressedTextures.Keys.ToArray()));
		else sb.AppendFormat("No DecompressedTextures");
		EvdaFenDebugTrace.TaggedWarning(GetType().Name, sb.ToString());
	}
}
