/*
 * Defines an abstract node for a texture blend tree. Each node keeps typed parameter tables
 * (color, vector, float, bool, string and int) keyed by name, along with a parent link and an
 * ordered child list. Public setters route through overridable Core methods and log any failure.
 * On success they raise a cancel flag held in one object that the whole tree shares; attaching a
 * child hands it the parent's flag object. Nodes are read from a binary stream as header fields,
 * then subclass data, then an optional parameter sub-block, and can be found by dotted path, name
 * or type, while the root holds the material name and drives output-size calculation.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace EvdaFen.Fob
{
	public abstract class BlendNode : BlockResource
	{
		public static bool IsDeferMaterialTexture = true;

		/// <summary>
		/// Built from en-US with user overrides off, so every formatted float uses '.' as the
		/// decimal separator whatever the machine's culture; the comma-joined strings below depend
		/// on that.
		/// </summary>
		public static readonly NumberFormatInfo numberFormat = new CultureInfo("en-US", false).NumberFormat;

		/// <summary>
		/// MaterialName reads and writes this field on Root only, so the value on any non-root node
		/// is never read.
		/// </summary>
		private string materialName = string.Empty;

		/// <summary>
		/// One flag object meant to be shared by a whole tree; AddChild and the insert methods
		/// replace a child's instance with the parent's.
		/// </summary>
		private BlendNode.SharedCancelStateObject canceled = new BlendNode.SharedCancelStateObject();

		/// <summary>
		/// Values are boxed and the getters unbox with the exact type; the vector table always
		/// holds Vector4, because the 2- and 3-component setters pad with zeros.
		/// </summary>
		protected SortedList<string, object> colorParams = new SortedList<string, object>();

		protected SortedList<string, object> vectorParams = new SortedList<string, object>();

		protected SortedList<string, object> floatParams = new SortedList<string, object>();

		protected SortedList<string, object> boolParams = new SortedList<string, object>();

		protected SortedList<string, string> stringParams = new SortedList<string, string>();

		protected SortedList<string, object> intParams = new SortedList<string, object>();

		/// <summary>
		/// Written only through SetOutputSize, which pushes one root-computed size to every node.
		/// </summary>
		private int m_outputWidth;

		private int m_outputHeight;

		/// <summary>
		/// Ordered children; this order is what the insert methods edit and what every search
		/// visits, first to last.
		/// </summary>
		private List<BlendNode> m_children = new List<BlendNode>();

		private BlendNode m_parent;

		public abstract BlendNodeType BlendNodeType
		{
			get;
		}

		public abstract object Clone();

		/// <summary>
		/// Delegates to Root, so setting it on any node changes the one value for the whole tree.
		/// </summary>
		public string MaterialName
		{
			get
			{
				return this.Root.materialName;
			}
			set
			{
				this.Root.materialName = value;
			}
		}

		public string Name
		{
			get
			{
				return this.m_resourceName;
			}
			set
			{
				this.m_resourceName = value;
			}
		}

		public bool Enabled
		{
			get
			{
				// The key is seeded by the constructor, so the lookup finds it on every
				// constructed node.
				return (bool)this.boolParams["enabled"];
			}
			set
			{
				this.SetBool("enabled", value);
			}
		}

		public byte Opacity
		{
			get
			{
				// Stored as int, so a value written through SetInt may be out of byte range; it is
				// clamped, e.g. 300 becomes 255 and -5 becomes 0.
				int value = (int)this.intParams["opacity"];
				int clamped = ((value < 0) ? 0 : value);
				clamped = ((clamped > 255) ? 255 : clamped);
				return (byte)clamped;
			}
			set
			{
				this.SetInt("opacity", (int)value);
			}
		}

		public UVTransform UVTransform
		{
			get
			{
				// Bundles the six UV properties; the setter writes them back one by one, and each
				// write raises the cancel flag.
				UVTransform result = default(UVTransform);
				result.uvScale = this.UVScale;
				result.uvOffset = this.UVOffset;
				result.uTile = this.UTile;
				result.vTile = this.VTile;
				result.uMirror = this.UMirror;
				result.vMirror = this.VMirror;
				return result;
			}
			set
			{
				this.UVScale = value.uvScale;
				this.UVOffset = value.uvOffset;
				this.UTile = value.uTile;
				this.VTile = value.vTile;
				this.UMirror = value.uMirror;
				this.VMirror = value.vMirror;
			}
		}

		public Vector2 UVScale
		{
			get
			{
				// SetVector2Core stores a Vector4 with z and w zero; only x and y are returned.
				Vector4 scale = (Vector4)this.vectorParams["uvScale"];
				return new Vector2(scale.x, scale.y);
			}
			set
			{
				this.SetVector2("uvScale", value);
			}
		}

		public Vector2 UVOffset
		{
			get
			{
				Vector4 offset = (Vector4)this.vectorParams["uvOffset"];
				return new Vector2(offset.x, offset.y);
			}
			set
			{
				this.SetVector2("uvOffset", value);
			}
		}

		public bool UTile
		{
			get
			{
				return (bool)this.boolParams["uTile"];
			}
			set
			{
				this.SetBool("uTile", value);
			}
		}

		public bool VTile
		{
			get
			{
				return (bool)this.boolParams["vTile"];
			}
			set
			{
				this.SetBool("vTile", value);
			}
		}

		public bool UMirror
		{
			get
			{
				return (bool)this.boolParams["uMirror"];
			}
			set
			{
				this.SetBool("uMirror", value);
			}
		}

		public bool VMirror
		{
			get
			{
				return (bool)this.boolParams["vMirror"];
			}
			set
			{
				this.SetBool("vMirror", value);
			}
		}

		public BlendOperation BlendOperation
		{
			get
			{
				return (BlendOperation)this.intParams["blendType"];
			}
			set
			{
				this.SetInt("blendType", (int)value);
			}
		}

		public override ushort m_blockType
		{
			get
			{
				// The serialized block type is the node-type enum value itself.
				return (ushort)this.BlendNodeType;
			}
		}

		public int OutputWidth
		{
			get
			{
				return this.m_outputWidth;
			}
			private set
			{
				this.m_outputWidth = value;
			}
		}

		public int OutputHeight
		{
			get
			{
				return this.m_outputHeight;
			}
			private set
			{
				this.m_outputHeight = value;
			}
		}

		public int OutputPixelCount
		{
			get
			{
				// E.g. 512 x 256 gives 131072; both values are 0 until UpdateOutputSize runs.
				return this.m_outputWidth * this.m_outputHeight;
			}
		}

		public BlendNode.SharedCancelStateObject SharedCancelState
		{
			get
			{
				return this.canceled;
			}
			set
			{
				// Null is replaced by a fresh flag, and the assignment recurses so that every
				// descendant ends up sharing the same object.
				this.canceled = value ?? new BlendNode.SharedCancelStateObject();
				foreach (BlendNode child in this.m_children)
				{
					child.SharedCancelState = this.canceled;
				}
			}
		}

		protected bool Canceled
		{
			get
			{
				return this.canceled.Value;
			}
			set
			{
				// Writes into the shared object, so this changes the flag seen by every node that
				// shares it at once.
				this.canceled.Value = value;
			}
		}

		protected BlendNode(string name)
		{
			// Each of these goes through a public setter, so besides seeding the parameter tables,
			// a new node ends up with its cancel flag set.
			this.Name = name;
			this.Enabled = true;
			this.Opacity = 255;
			this.UVTransform = UVTransform.Identity;
			this.BlendOperation = BlendOperation.normal;
		}

		protected BlendNode(BlendNode other)
		{
			// These setters write into this node's fresh tables; the copies taken below then
			// replace those tables with copies of the other node's entries.
			this.Name = other.Name;
			this.Enabled = other.Enabled;
			this.OutputWidth = other.OutputWidth;
			this.OutputHeight = other.OutputHeight;
			this.Opacity = other.Opacity;
			this.UVTransform = other.UVTransform;
			this.BlendOperation = other.BlendOperation;
			// Copies only the flag's value into this node's own flag object; the cloned children
			// are then given that object by AddChild.
			this.Canceled = other.Canceled;
			// Shallow copies share the keys and boxed values, but the stored values are value
			// types or strings, so the two nodes stay independent.
			this.colorParams = new SortedList<string, object>(other.colorParams);
			this.vectorParams = new SortedList<string, object>(other.vectorParams);
			this.floatParams = new SortedList<string, object>(other.floatParams);
			this.boolParams = new SortedList<string, object>(other.boolParams);
			this.stringParams = new SortedList<string, string>(other.stringParams);
			this.intParams = new SortedList<string, object>(other.intParams);
			// Each child is copied through its own Clone, so the copy gets a separate subtree in
			// the same order.
			using (List<BlendNode>.Enumerator enumerator = other.m_children.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					BlendNode child = enumerator.Current;
					this.AddChild((BlendNode)child.Clone());
				}
			}
		}

		public static string ColorToString(Color color)
		{
			// E.g. opaque red yields "1,0,0,1".
			return BlendNode.FloatToString(color.r) + "," + BlendNode.FloatToString(color.g) + "," + BlendNode.FloatToString(color.b) + "," + BlendNode.FloatToString(color.a);
		}

		public static string FloatToString(float f)
		{
			string result;
			try
			{
				// Writes at most seven decimals with no trailing zeros: 0.5f gives "0.5" and 2f
				// gives "2".
				result = string.Format(BlendNode.numberFormat, "{0:0.#######}", new object[]
				{
					f
				});
			}
			catch (Exception ex)
			{
				// Any formatting failure is logged and mapped to "0" instead of being thrown.
				FobLoader.Error(ex.Message, new object[0]);
				result = "0";
			}
			return result;
		}

		public static string Vector2ToString(Vector2 v)
		{
			return BlendNode.FloatToString(v[0]) + "," + BlendNode.FloatToString(v[1]);
		}

		/// <summary>
		/// The overloads taking wider vectors write only x and y.
		/// </summary>
		public static string Vector2ToString(Vector3 v)
		{
			return BlendNode.FloatToString(v[0]) + "," + BlendNode.FloatToString(v[1]);
		}

		public static string Vector2ToString(Vector4 v)
		{
			return BlendNode.FloatToString(v[0]) + "," + BlendNode.FloatToString(v[1]);
		}

		public static string Vector3ToString(Vector3 v)
		{
			return string.Concat(new string[]
			{
				BlendNode.FloatToString(v[0]),
				",",
				BlendNode.FloatToString(v[1]),
				",",
				BlendNode.FloatToString(v[2])
			});
		}

		/// <summary>
		/// Drops w.
		/// </summary>
		public static string Vector3ToString(Vector4 v)
		{
			return string.Concat(new string[]
			{
				BlendNode.FloatToString(v[0]),
				",",
				BlendNode.FloatToString(v[1]),
				",",
				BlendNode.FloatToString(v[2])
			});
		}

		public static string Vector4ToString(Vector4 v)
		{
			return string.Concat(new string[]
			{
				BlendNode.FloatToString(v[0]),
				",",
				BlendNode.FloatToString(v[1]),
				",",
				BlendNode.FloatToString(v[2]),
				",",
				BlendNode.FloatToString(v[3])
			});
		}

		/// <summary>
		/// Field order is base block data, name, one byte, opacity, blend operation, subclass data,
		/// then at most one trailing sub-block.
		/// </summary>
		protected override void DeserializeCore(BinaryReader reader)
		{
			base.DeserializeCore(reader);
			this.Name = reader.ReadString();
			// This byte is read and discarded; Enabled is not taken from the stream.
			reader.ReadByte();
			this.Opacity = reader.ReadByte();
			this.BlendOperation = (BlendOperation)reader.ReadByte();
			this.DeserializeBlendNodeSpecific(reader);
			// The trailing sub-block is optional, and only one is read.
			if (FobLoader.RemainingLength(reader) > 0L)
			{
				BlockHeader blockHeader = FobLoader.DeserializeHeader(reader);
				DataSubType blockType = (DataSubType)blockHeader.m_blockType;
				if (blockType != DataSubType.SUBTYPE_PARAMETER_BLOCK)
				{
					// An unknown sub-block type either throws or is skipped by its declared size,
					// depending on the loader's global setting.
					if (!FobLoader.SkipUnknownBlockType)
					{
						throw new UnknownSubBlockTypeException(blockHeader.m_blockID, blockHeader.m_blockType);
					}
					FobLoader.Skip(reader, blockHeader.m_blockSize);
				}
				else
				{
					// The limited reader bounds parameter parsing to the declared block size.
					this.DeserializeParameters(FobLoader.GetLimitedReader(reader, blockHeader.m_blockSize));
				}
			}
		}

		protected virtual void DeserializeBlendNodeSpecific(BinaryReader reader)
		{
		}

		private void DeserializeParameters(BinaryReader reader)
		{
			// Only keys present in the block change state; anything absent keeps its constructor
			// default.
			Dictionary<string, object> parameters = BlockResource.ReadParameters(reader);
			object value;
			if (parameters.TryGetValue("uTile", out value))
			{
				// Unboxing to byte requires the boxed value to be exactly a byte, or
				// InvalidCastException is thrown; any nonzero byte means true.
				this.UTile = ((byte)value != 0);
			}
			if (parameters.TryGetValue("vTile", out value))
			{
				this.VTile = ((byte)value != 0);
			}
			if (parameters.TryGetValue("uMirror", out value))
			{
				this.UMirror = ((byte)value != 0);
			}
			if (parameters.TryGetValue("vMirror", out value))
			{
				this.VMirror = ((byte)value != 0);
			}
			if (parameters.TryGetValue("uTiling", out value))
			{
				// Each tiling value replaces one UV scale component and keeps the other, e.g.
				// uTiling 4 with scale (1,2) gives (4,2).
				Vector2 scale = this.UVScale;
				scale.x = (float)value;
				this.UVScale = scale;
			}
			if (parameters.TryGetValue("vTiling", out value))
			{
				Vector2 scale = this.UVScale;
				scale.y = (float)value;
				this.UVScale = scale;
			}
			// The base offsets update UVOffset one component at a time in the same way, and the
			// boxed value must be exactly a float.
			if (parameters.TryGetValue("u_baseOffset", out value))
			{
				Vector2 offset = this.UVOffset;
				offset.x = (float)value;
				this.UVOffset = offset;
			}
			if (parameters.TryGetValue("v_baseOffset", out value))
			{
				Vector2 offset = this.UVOffset;
				offset.y = (float)value;
				this.UVOffset = offset;
			}
		}

		/// <summary>
		/// Returns null when the string is not an exact, case-sensitive enum name.
		/// </summary>
		public static BlendNode CreateBlendNode(string blendNodeType, string name)
		{
			BlendNodeType type;
			if (!BlendNode.StrToBlendNodeType(blendNodeType, out type))
			{
				return null;
			}
			return BlendNode.CreateBlendNode(type, name);
		}

		public static BlendNode CreateBlendNode(BlendNodeType blendNodeType, string name)
		{
			// A type without a case here produces null, not an exception.
			switch (blendNodeType)
			{
			case BlendNodeType.generic:
				return new GenericBlendNode(name);
			case BlendNodeType.bitmap:
				return new BitmapNode(name);
			case BlendNodeType.mask_blend:
				return new MaskBlendNode(name);
			case BlendNodeType.gradient:
				return new GradientNode(name);
			case BlendNodeType.mask:
				return new MaskNode(name);
			default:
				return null;
			}
		}

		/// <summary>
		/// When the key is absent, each of these getters falls back to a default: white, a zero
		/// vector, "0", False or an empty string.
		/// </summary>
		public string GetColorAsString(string parameter)
		{
			if (this.colorParams.ContainsKey(parameter))
			{
				return BlendNode.ColorToString((Color)this.colorParams[parameter]);
			}
			return BlendNode.ColorToString(Color.white);
		}

		public string GetVector2AsString(string parameter)
		{
			if (this.vectorParams.ContainsKey(parameter))
			{
				return BlendNode.Vector2ToString((Vector4)this.vectorParams[parameter]);
			}
			return BlendNode.Vector2ToString(Vector2.zero);
		}

		public string GetVector3AsString(string parameter)
		{
			if (this.vectorParams.ContainsKey(parameter))
			{
				return BlendNode.Vector3ToString((Vector4)this.vectorParams[parameter]);
			}
			return BlendNode.Vector3ToString(Vector3.zero);
		}

		public string GetVector4AsString(string parameter)
		{
			if (this.vectorParams.ContainsKey(parameter))
			{
				return BlendNode.Vector4ToString((Vector4)this.vectorParams[parameter]);
			}
			return BlendNode.Vector4ToString(Vector4.zero);
		}

		public string GetFloatAsString(string parameter)
		{
			if (this.floatParams.ContainsKey(parameter))
			{
				return BlendNode.FloatToString((float)this.floatParams[parameter]);
			}
			return BlendNode.FloatToString(0f);
		}

		public string GetIntAsString(string parameter)
		{
			if (this.intParams.ContainsKey(parameter))
			{
				return ((int)this.intParams[parameter]).ToString();
			}
			return "0";
		}

		public string GetBoolAsString(string parameter)
		{
			if (this.boolParams.ContainsKey(parameter))
			{
				// bool.ToString gives "True" or "False".
				return ((bool)this.boolParams[parameter]).ToString();
			}
			return false.ToString();
		}

		public string GetString(string parameter)
		{
			if (this.stringParams.ContainsKey(parameter))
			{
				return this.stringParams[parameter];
			}
			return string.Empty;
		}

		protected virtual bool SetTextureCore(string parameter, TextureData value)
		{
			// The base version only logs and reports failure; any node that can take a texture has
			// to override it.
			FobLoader.Error("DIE.....THIS SHOULD NOT BE CALLED", new object[0]);
			return false;
		}

		public bool SetTexture(string filename, TextureData value)
		{
			// The filename is stored before the texture is applied, so it stays recorded even when
			// SetTextureCore fails.
			this.SetStringCore("filename", filename);
			bool succeeded = this.SetTextureCore("filename", value);
			if (!succeeded)
			{
				FobLoader.Error("cannot set texture " + this.FullPath + " " + filename, new object[0]);
			}
			if (succeeded)
			{
				// Success raises the shared cancel flag, as every setter here does.
				this.Canceled = true;
			}
			return succeeded;
		}

		public bool SetTexture(string fullpath, string filename, TextureData value)
		{
			// FullPath is built from the true root, so fullpath must start at the root's name even
			// when this is called on an inner node; matching ignores case.
			BlendNode node = this.FindNodeByFullPath(fullpath);
			if (node == null)
			{
				FobLoader.Error(this + ": SetTexture() cannot find blend node " + fullpath, new object[0]);
				return false;
			}
			return node.SetTexture(filename, value);
		}

		protected virtual bool SetColorCore(string parameter, Color value)
		{
			this.colorParams[parameter] = value;
			return true;
		}

		public bool SetColor(string parameter, Color value)
		{
			// All setters follow this pattern: the overridable Core method does the work, a
			// failure is logged with the node's path, and success raises the cancel flag.
			bool succeeded = this.SetColorCore(parameter, value);
			if (!succeeded)
			{
				FobLoader.Error(this + ": cannot set color " + this.FullPath + "." + parameter, new object[0]);
			}
			if (succeeded)
			{
				this.Canceled = true;
			}
			return succeeded;
		}

		public bool SetColor(string fullpath, string parameter, Color value)
		{
			BlendNode node = this.FindNodeByFullPath(fullpath);
			if (node == null)
			{
				FobLoader.Error(this + ": SetColor() cannot find blend node " + fullpath, new object[0]);
				return false;
			}
			return node.SetColor(parameter, value);
		}

		protected virtual bool SetVector2Core(string parameter, Vector2 value)
		{
			// Padded to a Vector4 with z and w zero, so the vector table holds a single type.
			this.vectorParams[parameter] = new Vector4(value.x, value.y);
			return true;
		}

		public bool SetVector2(string parameter, Vector2 value)
		{
			bool succeeded = this.SetVector2Core(parameter, value);
			if (!succeeded)
			{
				FobLoader.Error(this + ": cannot set vector2 " + this.FullPath + "." + parameter, new object[0]);
			}
			if (succeeded)
			{
				this.Canceled = true;
			}
			return succeeded;
		}

		public bool SetVector2(string fullpath, string parameter, Vector2 value)
		{
			BlendNode node = this.FindNodeByFullPath(fullpath);
			if (node == null)
			{
				FobLoader.Error(this + ": SetVector2() cannot find blend node " + fullpath, new object[0]);
				return false;
			}
			return node.SetVector2(parameter, value);
		}

		protected virtual bool SetVector3Core(string parameter, Vector3 value)
		{
			this.vectorParams[parameter] = new Vector4(value.x, value.y, value.z);
			return true;
		}

		public bool SetVector3(string parameter, Vector3 value)
		{
			bool succeeded = this.SetVector3Core(parameter, value);
			if (!succeeded)
			{
				FobLoader.Error(this + ": cannot set vector3 " + this.FullPath + "." + parameter, new object[0]);
			}
			if (succeeded)
			{
				this.Canceled = true;
			}
			return succeeded;
		}

		public bool SetVector3(string fullpath, string parameter, Vector3 value)
		{
			BlendNode node = this.FindNodeByFullPath(fullpath);
			if (node == null)
			{
				FobLoader.Error(this + ": SetVector3() cannot find blend node " + fullpath, new object[0]);
				return false;
			}
			return node.SetVector3(parameter, value);
		}

		protected virtual bool SetVector4Core(string parameter, Vector4 value)
		{
			this.vectorParams[parameter] = value;
			return true;
		}

		public bool SetVector4(string parameter, Vector4 value)
		{
			bool succeeded = this.SetVector4Core(parameter, value);
			if (!succeeded)
			{
				FobLoader.Error(this + ": cannot set vector4 " + this.FullPath + "." + parameter, new object[0]);
			}
			if (succeeded)
			{
				this.Canceled = true;
			}
			return succeeded;
		}

		public bool SetVector4(string fullpath, string parameter, Vector4 value)
		{
			BlendNode node = this.FindNodeByFullPath(fullpath);
			if (node == null)
			{
				FobLoader.Error(this + ": SetVector4() cannot find blend node " + fullpath, new object[0]);
				return false;
			}
			return node.SetVector4(parameter, value);
		}

		protected virtual bool SetFloatCore(string parameter, float value)
		{
			this.floatParams[parameter] = value;
			return true;
		}

		public bool SetFloat(string parameter, float value)
		{
			bool succeeded = this.SetFloatCore(parameter, value);
			if (!succeeded)
			{
				FobLoader.Error(this + ": cannot set float " + this.FullPath + "." + parameter, new object[0]);
			}
			if (succeeded)
			{
				this.Canceled = true;
			}
			return succeeded;
		}

		public bool SetFloat(string fullpath, string parameter, float value)
		{
			BlendNode node = this.FindNodeByFullPath(fullpath);
			if (node == null)
			{
				FobLoader.Error(this + ": SetFloat() cannot find blend node " + fullpath, new object[0]);
				return false;
			}
			return node.SetFloat(parameter, value);
		}

		protected virtual bool SetIntCore(string parameter, int value)
		{
			this.intParams[parameter] = value;
			return true;
		}

		public bool SetInt(string parameter, int value)
		{
			bool succeeded = this.SetIntCore(parameter, value);
			if (!succeeded)
			{
				FobLoader.Error(this + ": cannot set int " + this.FullPath + "." + parameter, new object[0]);
			}
			if (succeeded)
			{
				this.Canceled = true;
			}
			return succeeded;
		}

		public bool SetInt(string fullpath, string parameter, int value)
		{
			BlendNode node = this.FindNodeByFullPath(fullpath);
			if (node == null)
			{
				FobLoader.Error(this + ": SetInt() cannot find blend node " + fullpath, new object[0]);
				return false;
			}
			return node.SetInt(parameter, value);
		}

		protected virtual bool SetBoolCore(string parameter, bool value)
		{
			this.boolParams[parameter] = value;
			return true;
		}

		public bool SetBool(string parameter, bool value)
		{
			bool succeeded = this.SetBoolCore(parameter, value);
			if (!succeeded)
			{
				FobLoader.Error(this + ": cannot set bool " + this.FullPath + "." + parameter, new object[0]);
			}
			if (succeeded)
			{
				this.Canceled = true;
			}
			return succeeded;
		}

		public bool SetBool(string fullpath, string parameter, bool value)
		{
			BlendNode node = this.FindNodeByFullPath(fullpath);
			if (node == null)
			{
				FobLoader.Error(this + ": SetBool() cannot find blend node " + fullpath, new object[0]);
				return false;
			}
			return node.SetBool(parameter, value);
		}

		protected virtual bool SetStringCore(string parameter, string value)
		{
			this.stringParams[parameter] = value;
			return true;
		}

		public bool SetString(string parameter, string value)
		{
			bool succeeded = this.SetStringCore(parameter, value);
			if (!succeeded)
			{
				FobLoader.Error("cannot set string " + this.FullPath + "." + parameter, new object[0]);
			}
			if (succeeded)
			{
				this.Canceled = true;
			}
			return succeeded;
		}

		public bool SetString(string fullpath, string parameter, string value)
		{
			BlendNode node = this.FindNodeByFullPath(fullpath);
			if (node == null)
			{
				FobLoader.Error("cannot find blend node " + fullpath, new object[0]);
				return false;
			}
			return node.SetString(parameter, value);
		}

		public BlendNode Parent
		{
			get
			{
				return this.m_parent;
			}
		}

		public BlendNode Root
		{
			get
			{
				// Walks the parent links upward; a detached node is its own root.
				BlendNode node = this;
				while (node.Parent != null)
				{
					node = node.Parent;
				}
				return node;
			}
		}

		public int ChildCount
		{
			get
			{
				return this.m_children.Count;
			}
		}

		public string FullPath
		{
			get
			{
				// Prepends ancestor names, so node c under b under a gives "a.b.c"; dots inside
				// names are not escaped.
				BlendNode ancestor = this.Parent;
				string path = this.Name;
				while (ancestor != null)
				{
					path = ancestor.Name + "." + path;
					ancestor = ancestor.Parent;
				}
				return path;
			}
		}

		public BlendNode FindNodeByFullPath(string path)
		{
			// Iterative depth-first pre-order search of this subtree; children are pushed in
			// reverse so they pop in list order, and FullPath is recomputed for each node.
			Stack<BlendNode> stack = new Stack<BlendNode>();
			stack.Push(this);
			while (stack.Count > 0)
			{
				BlendNode node = stack.Pop();
				if (path.Equals(node.FullPath, StringComparison.OrdinalIgnoreCase))
				{
					return node;
				}
				for (int i = node.ChildCount - 1; i >= 0; i--)
				{
					stack.Push(node.GetChild(i));
				}
			}
			return null;
		}

		public BlendNode FindNodeByFirstMatch(string path)
		{
			// Unanchored dotted match: a leading segment equal to this node's name is consumed,
			// otherwise the path passes unchanged to the children.
			if (path.Equals(this.Name, StringComparison.OrdinalIgnoreCase))
			{
				return this;
			}
			string[] segments = path.Split(new char[]
			{
				'.'
			}, 2);
			// E.g. path "a.b.c" at node a becomes "b.c", at child b becomes "c", and grandchild c
			// then matches whole; "b.c" asked at a also finds it, since the path passes through
			// unchanged.
			if (segments[0].Equals(this.Name, StringComparison.OrdinalIgnoreCase) && segments.Length >= 2)
			{
				path = segments[1];
			}
			for (int i = 0; i < this.ChildCount; i++)
			{
				BlendNode found = this.GetChild(i).FindNodeByFirstMatch(path);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		public BlendNode FindNodeByFirstMatchType(BlendNodeType type)
		{
			// Pre-order: this node is checked first, then each child subtree in order, and the
			// first hit is returned.
			if (type == this.BlendNodeType)
			{
				return this;
			}
			for (int i = 0; i < this.ChildCount; i++)
			{
				BlendNode found = this.GetChild(i).FindNodeByFirstMatchType(type);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		public BlendNode[] FindAllMatchedNodes(string path)
		{
			List<BlendNode> results = new List<BlendNode>();
			this.FindAllMatchedNodes(path, results);
			return results.ToArray();
		}

		protected void FindAllMatchedNodes(string path, List<BlendNode> results)
		{
			// A match is added and its subtree is not searched further.
			if (path.Equals(this.Name, StringComparison.OrdinalIgnoreCase))
			{
				results.Add(this);
				return;
			}
			string[] segments = path.Split(new char[]
			{
				'.'
			}, 2);
			if (segments[0].Equals(this.Name, StringComparison.OrdinalIgnoreCase) && segments.Length >= 2)
			{
				path = segments[1];
			}
			for (int i = 0; i < this.ChildCount; i++)
			{
				this.GetChild(i).FindAllMatchedNodes(path, results);
			}
		}

		public BlendNode[] FindAllMatchedNodesByType(BlendNodeType type)
		{
			List<BlendNode> results = new List<BlendNode>();
			this.FindAllMatchedNodes(type, results);
			return results.ToArray();
		}

		protected void FindAllMatchedNodes(BlendNodeType type, List<BlendNode> results)
		{
			// Unlike the name search, a match does not stop descent, so matching descendants are
			// collected too.
			if (type == this.BlendNodeType)
			{
				results.Add(this);
			}
			for (int i = 0; i < this.ChildCount; i++)
			{
				this.GetChild(i).FindAllMatchedNodes(type, results);
			}
		}

		public BlendNode FindNode(string nodeName)
		{
			if (nodeName.Equals(this.Name, StringComparison.OrdinalIgnoreCase))
			{
				return this;
			}
			for (int i = 0; i < this.m_children.Count; i++)
			{
				BlendNode found = this.m_children[i].FindNode(nodeName);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		/// <summary>
		/// depth counts levels below this node: 0 checks only this node, and 1 also checks its
		/// direct children.
		/// </summary>
		public BlendNode FindNode(string nodeName, int depth)
		{
			if (nodeName.Equals(this.Name, StringComparison.OrdinalIgnoreCase))
			{
				return this;
			}
			if (depth > 0)
			{
				for (int i = 0; i < this.m_children.Count; i++)
				{
					BlendNode found = this.m_children[i].FindNode(nodeName, depth - 1);
					if (found != null)
					{
						return found;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Inserts before referenceNode. The child is detached from its old parent first, so the
		/// index is adjusted for the removal when both share this parent.
		/// </summary>
		public bool InsertChildAt(BlendNode child, BlendNode referenceNode)
		{
			int referenceIndex = this.m_children.IndexOf(referenceNode);
			if (referenceIndex == -1)
			{
				return false;
			}
			// The child's position in this list is taken before detaching, so that referenceIndex
			// can be corrected for the removal.
			int childIndex = this.m_children.IndexOf(child);
			if (child.Parent != null)
			{
				child.Parent.RemoveChild(child);
			}
			// E.g. with children [A,B,C], inserting A before C gives referenceIndex 2 and
			// childIndex 0; after removal the list is [B,C], the index becomes 1, and the result
			// is [B,A,C].
			if (childIndex != -1 && childIndex < referenceIndex)
			{
				referenceIndex--;
			}
			this.m_children.Insert(referenceIndex, child);
			child.m_parent = this;
			// Joining a parent means joining its cancel flag, which is pushed down through the
			// child's subtree.
			child.SharedCancelState = this.SharedCancelState;
			return true;
		}

		public bool InsertChildAfter(BlendNode child, BlendNode referenceNode)
		{
			int referenceIndex = this.m_children.IndexOf(referenceNode);
			if (referenceIndex == -1)
			{
				return false;
			}
			int childIndex = this.m_children.IndexOf(child);
			if (child.Parent != null)
			{
				child.Parent.RemoveChild(child);
			}
			// Same correction as InsertChildAt: moving A after C in [A,B,C] lowers the index to 1,
			// inserts at 2 and gives [B,C,A].
			if (childIndex != -1 && childIndex < referenceIndex)
			{
				referenceIndex--;
			}
			this.m_children.Insert(referenceIndex + 1, child);
			child.m_parent = this;
			child.SharedCancelState = this.SharedCancelState;
			return true;
		}

		public void AddChild(BlendNode child)
		{
			if (child.m_parent != null)
			{
				// Detaching first also covers a child already in this list: it is removed and then
				// appended at the end.
				child.m_parent.RemoveChild(child);
			}
			this.m_children.Add(child);
			child.m_parent = this;
			child.SharedCancelState = this.SharedCancelState;
		}

		public bool RemoveChild(BlendNode child)
		{
			if (this.m_children.Remove(child))
			{
				// The removed node keeps the cancel flag object it shared with its old tree.
				child.m_parent = null;
				return true;
			}
			return false;
		}

		public BlendNode GetChild(int idx)
		{
			// An out-of-range index gives null instead of throwing.
			if (idx < 0 || idx >= this.m_children.Count)
			{
				return null;
			}
			return this.m_children[idx];
		}

		public static bool StrToBlendNodeType(string str, out BlendNodeType type)
		{
			type = BlendNodeType.generic;
			// Enum.IsDefined with a string matches names exactly, case included; on failure type
			// stays generic.
			if (Enum.IsDefined(typeof(BlendNodeType), str))
			{
				type = (BlendNodeType)Enum.Parse(typeof(BlendNodeType), str);
				return true;
			}
			return false;
		}

		public static bool StrToBlendType(string str, out BlendOperation type)
		{
			// On failure type stays normal.
			type = BlendOperation.normal;
			if (Enum.IsDefined(typeof(BlendOperation), str))
			{
				type = (BlendOperation)Enum.Parse(typeof(BlendOperation), str);
				return true;
			}
			return false;
		}

		public bool HasAlpha
		{
			get
			{
				// Alpha is decided by the whole tree, so a non-root node answers with the root's
				// result.
				BlendNode root = this.Root;
				if (this != root)
				{
					return root.HasAlpha;
				}
				if (MaterialBlock.TextureNameDiffuse.Equals(this.Name))
				{
					// The diffuse root needs at least two children and at least one enabled
					// MaskNode among its direct children; deeper mask nodes are not examined.
					if (this.ChildCount < 2)
					{
						return false;
					}
					for (int i = 0; i < this.ChildCount; i++)
					{
						BlendNode child = this.GetChild(i);
						if (child.Enabled && this.GetChild(i) is MaskNode)
						{
							return true;
						}
					}
				}
				else if (MaterialBlock.TextureNameDiffuseOpacity.Equals(this.Name))
				{
					// The diffuse-opacity root always reports alpha; a root with any other name
					// reports none.
					return true;
				}
				return false;
			}
		}

		public bool CanProcess
		{
			get
			{
				// Breadth-first over the whole tree from the root; an enabled BitmapNode without
				// bitmap data blocks processing, and children of disabled nodes are still checked.
				Queue<BlendNode> queue = new Queue<BlendNode>();
				queue.Enqueue(this.Root);
				while (queue.Count > 0)
				{
					BlendNode node = queue.Dequeue();
					if (node is BitmapNode)
					{
						BitmapNode bitmapNode = (BitmapNode)node;
						if (bitmapNode.Enabled && bitmapNode.BitmapData == null)
						{
							return false;
						}
					}
					for (int i = 0; i < node.ChildCount; i++)
					{
						queue.Enqueue(node.GetChild(i));
					}
				}
				return true;
			}
		}

		public void UpdateOutputSize()
		{
			// Sizes start at 0 and are accumulated by the virtual CalculateOutputSize over the
			// tree, then the same result is written to every node; this works from any node
			// because it starts at Root.
			int width = 0;
			int height = 0;
			BlendNode root = this.Root;
			root.CalculateOutputSize(ref width, ref height);
			root.SetOutputSize(width, height);
		}

		protected virtual void CalculateOutputSize(ref int width, ref int height)
		{
			// The base version adds nothing itself and only visits children in order; overrides
			// can adjust width and height.
			foreach (BlendNode child in this.m_children)
			{
				child.CalculateOutputSize(ref width, ref height);
			}
		}

		private void SetOutputSize(int width, int height)
		{
			this.OutputWidth = width;
			this.OutputHeight = height;
			foreach (BlendNode child in this.m_children)
			{
				child.SetOutputSize(width, height);
			}
		}

		public virtual string GetFullTreeTagName()
		{
			// E.g. node a with leaf children b and c gives "[a [b ][c ]]".
			string tagName = "[" + this.Name + " ";
			for (int i = 0; i < this.ChildCount; i++)
			{
				BlendNode child = this.GetChild(i);
				tagName += child.GetFullTreeTagName();
			}
			tagName += "]";
			return tagName;
		}

		public BlendNode[] GetEnabledChildren()
		{
			// Takes direct children only, in list order, copied into a new array.
			List<BlendNode> enabledChildren = new List<BlendNode>();
			foreach (BlendNode child in this.m_children)
			{
				if (child.Enabled)
				{
					enabledChildren.Add(child);
				}
			}
			return enabledChildren.ToArray();
		}

		public static void DestroyBitmapData(BlendNode root)
		{
			if (root == null)
			{
				return;
			}
			// Breadth-first; clears the data of every BitmapNode whether it is enabled or not,
			// which makes CanProcess false for the enabled ones afterwards.
			Queue<BlendNode> queue = new Queue<BlendNode>();
			queue.Enqueue(root);
			while (queue.Count > 0)
			{
				BlendNode node = queue.Dequeue();
				BitmapNode bitmapNode = node as BitmapNode;
				if (bitmapNode != null)
				{
					FobLoader.TaggedTrace("DebugMaterial", "deleting " + bitmapNode.FullPath + " bitmap data", new object[0]);
					bitmapNode.BitmapData = null;
				}
				foreach (BlendNode child in node.m_children)
				{
					queue.Enqueue(child);
				}
			}
		}

		public class SharedCancelStateObject
		{
			/// <summary>
			/// Declared volatile so each read sees the latest write from any thread instead of a
			/// cached value.
			/// </summary>
			public volatile bool Value;

			public SharedCancelStateObject()
			{
			}
		}
	}
}
