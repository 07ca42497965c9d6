/*
 * Reads a stream of blocks. Each block is an 8-byte header (ushort id, ushort type, uint size)
 * followed by that many bytes of content. Parse repeats header read, DeserializeContent and
 * ProcessBlock until a hierarchy or animation block arrives. ProcessBlock registers each block in
 * blockMap and the typed maps, and carries the current version and the latest skin binding id
 * forward to later blocks. Parse then walks the hierarchy to bake skin-binding transforms into
 * mesh and morph data, or smooths the animation's curve tangents. The static Skip switches choose
 * between throwing and tolerating malformed input, and the three events carry diagnostic messages
 * out.
 */
using EvdaFen.IO;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using System;
using System.Text;

namespace EvdaFen.Fob
{
public partial class FobLoader
{
	/// <summary>
	/// These static switches are shared by every loader and block class. Where the shown code reads
	/// one, setting it to true replaces the matching exception with skipping the data, using a
	/// placeholder, or ignoring it.
	/// </summary>
	public static bool SkipSingleKeyframeAnimation = true;
	public static bool SkipDuplicateBlock = false;
	public static bool SkipUnknownBlockType = true;
	public static bool SkipCheckTopLevelBlock = false;
	public static bool SkipJunkArea = true;
	public static bool SkipCheckLinkReference = false;

	/// <summary>
	/// These are logging hooks. With no subscriber, the helpers below drop the message. A
	/// subscriber receives a tag, the message text and its arguments, without any formatting.
	/// </summary>
	public static event Action<string, string, object[]> TraceFunction;
	public static event Action<string, string, object[]> WarningFunction;
	public static event Action<string, string, object[]> ErrorFunction;

	/// <summary>
	/// The untagged helpers always use the tag FobLoader. The tagged variants let callers choose
	/// their own tag.
	/// </summary>
	public static void Trace(string message, params object[] args)
	{
		TaggedTrace("FobLoader", message, args);
	}

	public static void TaggedTrace(string tag, string message, params object[] args)
	{
		if (TraceFunction != null) {
			TraceFunction(tag, message, args);
		}
	}

	public static void Warning(string message, params object[] args)
	{
		TaggedWarning("FobLoader", message, args);
	}

	public static void TaggedWarning(string tag, string message, params object[] args)
	{
		if (WarningFunction != null) {
			WarningFunction(tag, message, args);
		}
	}

	public static void Error(string message, params object[] args)
	{
		TaggedError("FobLoader", message, args);
	}

	public static void TaggedError(string tag, string message, params object[] args)
	{
		if (ErrorFunction != null) {
			ErrorFunction(tag, message, args);
		}
	}

	public FobLoader ()
	{
	}
	
	public string Filename = String.Empty;

	/// <summary>
	/// This value is the chunk size for Skip on streams that cannot seek, and the initial capacity
	/// of the Precalculate stack.
	/// </summary>
	public const int BufferSize = 1024;

	public HierarchyBlock rootHierarchy { get; private set; }
	/// <summary>
	/// Holds every accepted block, keyed by m_resourceID. The typed maps below hold the same
	/// objects again, and Precalculate resolves hierarchy resIDs against this map only.
	/// </summary>
	public Dictionary<int, BlockResource> blockMap = new Dictionary<int, BlockResource>(100);
	public Dictionary<int, MeshBlock> meshBlockMap = new Dictionary<int, MeshBlock>(100);
	public Dictionary<int, MaterialBlock> matBlockMap = new Dictionary<int, MaterialBlock>(100);
	public Dictionary<int, VisualObjectBlock> voBlockMap = new Dictionary<int, VisualObjectBlock>(100);
	public Dictionary<int, TransformObjectBlock> toBlockMap = new Dictionary<int, TransformObjectBlock>(100);
	public Dictionary<int, SkinBindingBlock> skinbindBlockMap = new Dictionary<int, SkinBindingBlock>(100);
	public bool isAnimation { get { return AnimBlock != null; } }
	public AnimationBlock AnimBlock;
	public bool SmoothAnimationTangents;

	/// <summary>
	/// Holds the resource id of the most recently processed skin binding block. ushort.MaxValue
	/// means none has been seen, and PrecalculateVisualObjectMesh later reads that value as a
	/// static mesh.
	/// </summary>
	private ushort skinBindID = ushort.MaxValue;

	public int version { get { return _version; } set { _version = value; } }
	/// <summary>
	/// Starts at 1 until a version block replaces it. Parse passes the current value to each later
	/// block, and meshes only receive skinBindID while it is 1.
	/// </summary>
	private int _version = 1;
	
	#region serialize method

	public static long RemainingLength(BinaryReader reader)
	{
		return reader.BaseStream.Length - reader.BaseStream.Position;
	}

	public static bool HasNextBlockResource(BinaryReader reader)
	{
		// 8 is the header size, two ushorts plus a uint. Fewer remaining bytes cannot start
		// another block.
		return RemainingLength(reader) >= 8;
	}

	public static BlockHeader DeserializeHeader(BinaryReader reader)
	{
		BlockHeader header = new BlockHeader ();

		header.m_blockID = reader.ReadUInt16 ();
		header.m_blockType = reader.ReadUInt16 ();
		header.m_blockSize = reader.ReadUInt32 ();

		return header;
	}

	public static BinaryReader GetLimitedReader(BinaryReader reader, long length)
	{
		// Wraps the shared base stream in a LimitedStream of the given length, read with UTF-8.
		// Block and sub-block parsers read their content through it.
		return new BinaryReader (new LimitedStream (reader.BaseStream, length), Encoding.UTF8);
	}

	public static void Skip(BinaryReader reader, long length)
	{
		if (reader.BaseStream.CanSeek)
		{
			reader.BaseStream.Seek (length, SeekOrigin.Current);
			return;
		}

		// On a stream that cannot seek, the bytes are read and discarded in chunks of at most
		// BufferSize. For example, 2500 bytes are read as 1024, 1024 and 452.
		while (length > 0)
			length -= reader.ReadBytes (Math.Min((int)length, BufferSize)).Length;
	}

	public static BlockResource DeserializeContent(BinaryReader reader, int version, BlockHeader blockHeader)
	{
		// The whole declared content must already be present, so a truncated stream fails here
		// before any content is parsed.
		if (RemainingLength (reader) < blockHeader.m_blockSize)
			throw new NotEnoughDataException ();

		BlockResource blockResource = CreateBlockResource (blockHeader);

		long oldPosition = reader.BaseStream.Position;
		try
		{
			blockResource.Deserialize(GetLimitedReader(reader, blockHeader.m_blockSize), version);
		}
		catch (UnknownSubBlockTypeException e)
		{
			// A sub-block parser only knows its own header, so the enclosing block's id and type
			// are attached before the exception is rethrown.
			e.BlockId = blockHeader.m_blockID;
			e.BlockType = blockHeader.m_blockType;
			throw e;
		}
		// If a parser consumed nothing from the shared stream, Parse would read the same bytes
		// again as the next header. That case is therefore an error.
		if (reader.BaseStream.Position <= oldPosition)
		{
			throw new StreamNotProceedException(reader.BaseStream.Position, oldPosition, blockResource.GetType().Name);
		}

		return blockResource;
	}

	/// <summary>
	/// Maps the header type to an empty block object. Skeleton and reference-bind types get a
	/// NullBlock, and so do unknown types when SkipUnknownBlockType is set; otherwise an unknown
	/// type throws. The header id is copied onto the block, since Deserialize receives only the
	/// reader and version.
	/// </summary>
	private static BlockResource CreateBlockResource(BlockHeader blockHeader)
	{
		BlockResource blockResource_ = null;
		switch ((DataBlockType)blockHeader.m_blockType)
		{
			case DataBlockType.TYPE_ACTOR_SKELETON:
				blockResource_ = new NullBlock ();
				break;
			case DataBlockType.TYPE_ANIMATION:
				blockResource_ = new AnimationBlock ();
				break;
			case DataBlockType.TYPE_HIERARCHY:
				blockResource_ = new HierarchyBlock ();
				break;
			case DataBlockType.TYPE_MATERIAL:
				blockResource_ = new MaterialBlock ();
				break;
            case DataBlockType.TYPE_MESH:
                blockResource_ = new MeshBlock();
                break;
            case DataBlockType.TYPE_MORPH_CHANNEL:
                blockResource_ = new MorphChannelBlock();
				break;
            case DataBlockType.TYPE_MORPH_CHANNEL_REFERENCE:
                blockResource_ = new MorphChannelReferenceBlock();
				break;
            case DataBlockType.TYPE_REF_BIND_TRANS:
				blockResource_ = new NullBlock ();
				break;
			case DataBlockType.TYPE_SKIN_BINDING:
				blockResource_ = new SkinBindingBlock ();
				break;
			case DataBlockType.TYPE_TRANSFORM_OBJECT:
				blockResource_ = new TransformObjectBlock ();
				break;
			case DataBlockType.TYPE_VER:
				blockResource_ = new VersionBlock ();
				break;
			case DataBlockType.TYPE_VISUAL_OBJECT:
				blockResource_ = new VisualObjectBlock ();
				break;
			default:
				if (!SkipUnknownBlockType)
					throw new UnknownBlockTypeException (blockHeader.m_blockID, blockHeader.m_blockType);
				blockResource_ = new NullBlock ();
			break;
		}

		blockResource_.m_blockID = blockHeader.m_blockID;

		return blockResource_;
	}

	public void Parse(Stream fs)
	{
		BinaryReader reader = new BinaryReader(fs, Encoding.UTF8);

		// Reading stops as soon as a hierarchy or animation block has been processed. Anything
		// after it, and any tail shorter than a header, is handled by the junk check below.
		while (HasNextBlockResource (reader) && rootHierarchy == null && AnimBlock == null)
		{
			BlockHeader header = DeserializeHeader (reader);
			try
			{
				BlockResource blockResource = DeserializeContent(reader, version, header);

				ProcessBlock (blockResource);
			}
			catch (FobLoaderException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new FobLoaderException ("Deserialize error",e);
			}
		}

		// Leftover bytes raise JunkAreaException. With SkipJunkArea set, they are consumed
		// instead, so the stream ends fully read.
		if (RemainingLength (reader) != 0)
		{
			if (!SkipJunkArea)
				throw new JunkAreaException ();

			Skip(reader, RemainingLength(reader));
		}

		// With SkipCheckTopLevelBlock set, a stream containing neither top-level block still
		// loads, with only the maps filled.
		if (!SkipCheckTopLevelBlock && AnimBlock == null && rootHierarchy == null)
			throw new MissingTopLevelBlockException ();

		// Only blocks that came before the hierarchy can be in blockMap, because reading stops at
		// the hierarchy block.
		if (rootHierarchy != null)
			Precalculate (blockMap, rootHierarchy.rootNode);

		if (isAnimation && SmoothAnimationTangents)
		{
			foreach ( var go in AnimBlock.Tracks.Values)
			{
				foreach ( var curve in go.Values)
				{
					// Every key of every curve in every track is smoothed, with weight 0.
					for (int i = 0; i < curve.keys.Length; i++)
					{
						curve.SmoothTangents (i, 0);
					}
				}
			}
		}
	}

	private void ProcessBlock(BlockResource blockResource)
	{
		// Duplicates are detected by m_resourceID. With SkipDuplicateBlock set, the later block is
		// dropped and never reaches the typed maps.
		if (blockMap.ContainsKey (blockResource.m_resourceID)) 
		{
			if (!SkipDuplicateBlock)
				throw new DuplicateBlockException (blockResource.m_blockID);
			return;
		}
		else
		{
			blockMap.Add (blockResource.m_resourceID, blockResource);
		}

		if (blockResource.m_blockID >= nextBlockID)
			nextBlockID = blockResource.m_blockID + 1;

		switch ((DataBlockType)blockResource.m_blockType)
		{
		case DataBlockType.TYPE_MATERIAL:
			matBlockMap.Add(blockResource.m_resourceID, (MaterialBlock)blockResource);
			break;
		case DataBlockType.TYPE_MESH:
			// In a version 1 stream, a mesh is bound to the latest skin binding read before it, or
			// to ushort.MaxValue if there is none. A binding block must therefore precede its
			// meshes.
			if (version == 1)
			{
                MeshBlock meshBlock = (MeshBlock)blockResource;
				meshBlock.skinBindID = skinBindID;
			}
            meshBlockMap.Add(blockResource.m_resourceID, (MeshBlock)blockResource);
            break;
		case DataBlockType.TYPE_VISUAL_OBJECT:
			voBlockMap.Add(blockResource.m_resourceID, (VisualObjectBlock)blockResource);
			break;
		case DataBlockType.TYPE_TRANSFORM_OBJECT:
			toBlockMap.Add(blockResource.m_resourceID, (TransformObjectBlock)blockResource);
			break;
		case DataBlockType.TYPE_HIERARCHY:
			rootHierarchy = (HierarchyBlock)blockResource;
			break;
		case DataBlockType.TYPE_SKIN_BINDING:
			skinBindID = (ushort)blockResource.m_resourceID;
			skinbindBlockMap.Add(blockResource.m_resourceID, (SkinBindingBlock)blockResource);
			break;
		case DataBlockType.TYPE_VER:
			// The new version applies to every block read after this one.
			version = ((VersionBlock)blockResource).m_version;
			break;
		case DataBlockType.TYPE_ANIMATION:
			AnimBlock = (AnimationBlock)blockResource;
			break;
		}

	}

	
	#endregion

	#region heavy work

	int nextBlockID = -1;

	/// <summary>
	/// Walks the tree depth-first with an explicit stack. Descent stops at visual object nodes:
	/// their direct children go to PrecalculateVisualObject and are never pushed. One
	/// morphChannelReferences dictionary serves the whole walk, so a reference stored by name can
	/// be used by a morph channel reached later under any visual object.
	/// </summary>
	private static void Precalculate(Dictionary<int, BlockResource> blockMap, HierarchyNode rootNode)
	{
		Dictionary<string, Vector3[]> morphChannelReferences = new Dictionary<string, Vector3[]>();
		Stack<HierarchyNode> stack = new Stack<HierarchyNode>(BufferSize);
		stack.Push(rootNode);

		while (stack.Count > 0)
		{
			HierarchyNode node = stack.Pop();
			BlockResource blockResource;
			if(!blockMap.TryGetValue(node.resID, out blockResource))
			{
				// An unresolved id throws unless SkipCheckLinkReference is set. In that case the
				// node and its whole subtree are skipped.
				if(!SkipCheckLinkReference)
				{
					throw new MissingLinkReferenceException("Cannot find resource " + node.resID);
				}
				continue;
			}

			if(blockResource is VisualObjectBlock)
			{
				PrecalculateVisualObject (blockMap, node, morphChannelReferences);
			}
			else
			{
				foreach(HierarchyNode child in node.children)
				{
					stack.Push(child);
				}
			}
		}
	}

	/// <summary>
	/// Children are handled in list order, and skinIniMatrix carries over between them. A morph
	/// channel or reference uses the matrix of the nearest mesh before it, or identity if no mesh
	/// has come yet. Children of other block types are ignored.
	/// </summary>
	private static void PrecalculateVisualObject(Dictionary<int, BlockResource> blockMap, HierarchyNode node, Dictionary<string, Vector3[]> morphChannelReferences)
	{
		Matrix4x4 skinIniMatrix = Matrix4x4.identity;
		for(int i=0; i<node.children.Count; ++i)
		{
			HierarchyNode child = node.children[i];
			BlockResource blockResource;
			if(!blockMap.TryGetValue(child.resID, out blockResource))
			{
				if(!SkipCheckLinkReference)
				{
					throw new MissingLinkReferenceException("Cannot find resource " + child.resID);
				}
				continue;
			}

			if(blockResource is MeshBlock)
			{
				PrecalculateVisualObjectMesh((MeshBlock)blockResource,  blockMap, out skinIniMatrix);
			}
			else if(blockResource is MorphChannelBlock)
			{
				PrecalculateVisualObjectMorphChannel((MorphChannelBlock)blockResource,  morphChannelReferences, skinIniMatrix);
			}
			else if(blockResource is MorphChannelReferenceBlock)
			{
				PrecalculateVisualObjectMorphChannelReference((MorphChannelReferenceBlock)blockResource,  morphChannelReferences, skinIniMatrix);
			}
		}
	}

	/// <summary>
	/// A skinBindID of ushort.MaxValue leaves the mesh as read. If the binding id is not found and
	/// SkipCheckLinkReference is set, the matrix stays identity, so any morph data after this mesh
	/// is left untransformed.
	/// </summary>
	private static void PrecalculateVisualObjectMesh(MeshBlock bm, Dictionary<int, BlockResource> blockMap, out Matrix4x4 skinIniMatrix)
	{
	    skinIniMatrix = Matrix4x4.identity;
	    if (bm.skinBindID == ushort.MaxValue)
	    {
	        PrecalculateVisualObjectStaticMesh(bm);
	    }
	    else
	    {
	        BlockResource blockResource;
	        if (blockMap.TryGetValue(bm.skinBindID, out blockResource))
	        {
	            SkinBindingBlock skinBlock = (SkinBindingBlock)blockResource;
	            skinIniMatrix = skinBlock.skinIniMatrix;
	            PrecalculateVisualObjectSkinBindMesh(bm, skinBlock);
	        }
	        else if (!SkipCheckLinkReference)
	        {
	            throw new MissingLinkReferenceException("mesh " + bm.m_resourceID + " cannot find skin bind resource " + bm.skinBindID);
	        }
	    }
	} 

	private static void PrecalculateVisualObjectStaticMesh(MeshBlock bm)
	{
        //nothing
	}

	/// <summary>
	/// Bakes the binding's initial transform into the mesh by writing results back into the arrays
	/// returned by vertexArray and normalArray. Each identity check skips a pass that would change
	/// nothing.
	/// </summary>
	private static void PrecalculateVisualObjectSkinBindMesh(MeshBlock bm, SkinBindingBlock skinBlock)
	{
	    // vertex
	    if (!skinBlock.skinIniMatrix.isIdentity)
	    {
	        Vector3[] vertexs = bm.vertexArray;
	        for (int i = 0; i < vertexs.Length; ++i)
	        {
	            // MultiplyPoint3x4 applies rotation, scale and translation and ignores the
	            // projective row.
	            Vector3 temp = skinBlock.skinIniMatrix.MultiplyPoint3x4(vertexs[i]);
	            vertexs[i] = temp;
	        }
	    }

	    // normal
	    if (skinBlock.skinIniRot != Quaternion.identity || skinBlock.skinIniScale != Vector3.one)
	    {
	        Vector3[] normals = bm.normalArray;
	        Quaternion skinIniRot = skinBlock.skinIniRot;
	        Vector3 skinScale = skinBlock.skinIniScale;
	        for (int i = 0; i < normals.Length; ++i)
	        {
	            // Each normal is rotated, then scaled per component, then renormalised. For
	            // example, with identity rotation and scale (2,1,1), the normal (0.6,0.8,0)
	            // becomes (1.2,0.8,0) and then about (0.832,0.555,0).
	            Vector3 temp = normals[i];
	            temp = skinIniRot * temp;
	            temp = Vector3.Scale(temp, skinScale);
	            normals[i] = temp.normalized;
	        }
	    }
	} 
	
	/// <summary>
	/// A channel's own targets are transformed like mesh vertices. A reference channel instead
	/// fills each slot with the array stored under the matching name in referenceArray. Those
	/// arrays were transformed when stored, so they are not transformed again, and the slot shares
	/// that array object. A name not yet stored is only reported through Error, and the slot keeps
	/// its value.
	/// </summary>
	private static void PrecalculateVisualObjectMorphChannel(MorphChannelBlock mcb, Dictionary<string, Vector3[]> morphChannelReferences, Matrix4x4 skinIniMatrix)
	{
		if(!mcb.isReference)
		{
			if(!skinIniMatrix.isIdentity)
			{
				for(int i=0; i<mcb.targetArray.Length; ++i)
				{
					for(int j=0; j<mcb.targetArray[i].Length; ++j)
					{
						mcb.targetArray[i][j] = skinIniMatrix.MultiplyPoint3x4(mcb.targetArray[i][j]);
					}
				}
			}
		}
		else
		{
			for(int i=0; i<mcb.referenceArray.Length; ++i)
			{
                Vector3[] targetVertexArray;
                if (morphChannelReferences.TryGetValue(mcb.referenceArray[i], out targetVertexArray))
				{
					mcb.targetArray[i] = targetVertexArray;
				}
				else
				{
					Error("{0} cannot find morph reference {1}", mcb.channelName, mcb.referenceArray[i]);
				}
			}
		}
	}

	/// <summary>
	/// Transforms the reference vertices in place and stores them under m_resourceName. A later
	/// block with the same name replaces the entry.
	/// </summary>
	private static void PrecalculateVisualObjectMorphChannelReference(MorphChannelReferenceBlock mcrb, Dictionary<string, Vector3[]> morphChannelReferences, Matrix4x4 skinIniMatrix)
	{
		Vector3[] temp = mcrb.vertexArray;
		if(!skinIniMatrix.isIdentity)
		{
			for(int i=0; i<temp.Length; ++i)
			{
				temp[i] = skinIniMatrix.MultiplyPoint3x4 (temp[i]);
			}
		}

        morphChannelReferences[mcrb.m_resourceName] = temp;
	}
	#endregion
}
}
