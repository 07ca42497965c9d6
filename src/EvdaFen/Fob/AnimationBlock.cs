/*
 * Decodes an animation block from a binary stream into Unity AnimationCurves, grouped per track
 * target and then per parameter name, in Tracks. DeserializeCore reads the block name and walks
 * the sub-blocks. Each animation-track sub-block goes to DeserializeParamCurves, which hands each
 * keyframe sub-block to a per-layout reader. Those readers turn floats into Keyframe arrays
 * through ReadKeys, ReadKeysBezier or ReadCombinedKeys, and then pass each array to AddTrack.
 * AddTrack adjusts the keys and stores one curve per parameter. Unknown sub-block types either
 * throw or are skipped by size, depending on FobLoader.SkipUnknownBlockType.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace EvdaFen.Fob
{
	/// <summary>
	/// Animation container.
	/// </summary>
	public class AnimationBlock : BlockResource
	{
		/// <summary>
		/// Track collection.
		/// </summary>
		public Dictionary<string, Dictionary<string, AnimationCurve>> Tracks = new Dictionary<string, Dictionary<string, AnimationCurve>>();

		public AnimationBlock()
		{
		}

		public override ushort m_blockType
		{
			get
			{
				return 3;
			}
		}

		protected override void DeserializeCore(BinaryReader reader)
		{
			// The base header fields are read first, so the name string and track count come next
			// in the stream.
			base.DeserializeCore(reader);

			m_resourceName = reader.ReadString();
			FobLoader.Trace("Resource name={0}", m_resourceName);

			// This count is only traced; the loop below stops when HasNextBlockResource says so,
			// not after this many tracks.
			int count = reader.ReadUInt16(); // Track collection size
			FobLoader.Trace("Number of tracks={0}", count);

			while (FobLoader.HasNextBlockResource(reader))
			{
				// Tracks
				BlockHeader header = FobLoader.DeserializeHeader(reader);
				DataSubType type = (DataSubType)header.m_blockType;
				switch (type)
				{
					case DataSubType.SUBTYPE_ANIMATION_TRACK:
						// Each track is parsed through a reader limited to m_blockSize, so a track
						// that reads too little or too much cannot shift the position of the next
						// sub-block.
						DeserializeParamCurves(FobLoader.GetLimitedReader(reader, header.m_blockSize));
						break;
					default:
						// With SkipUnknownBlockType off, one unrecognised sub-block aborts the
						// whole block; with it on, the sub-block's m_blockSize bytes are skipped.
						if (!FobLoader.SkipUnknownBlockType)
							throw new UnknownSubBlockTypeException(header.m_blockID, header.m_blockType);
						FobLoader.Skip(reader, header.m_blockSize);
						break;
				}
			}
		}

		private void DeserializeParamCurves(BinaryReader reader)
		{
			// The target string is the key for Tracks, and float tracks also take their parameter
			// name from it.
			string trackTarget = reader.ReadString();

			// Correct Bip name
			trackTarget = trackTarget.Replace("Bip02", "Bip01");

			// Param curves
			var paramCurves = new Dictionary<string, AnimationCurve>();

			while (FobLoader.HasNextBlockResource(reader))
			{
				BlockHeader header = FobLoader.DeserializeHeader(reader);
				// Skip bone toes
				if (trackTarget.Contains("Toe"))
				{
					FobLoader.Skip(reader, header.m_blockSize);
					continue;
				}
				DataSubType type = (DataSubType)header.m_blockType;
				switch (type)
				{
					case DataSubType.SUBTYPE_TRACK_FLOAT:
						DeserializeTrackFloat(FobLoader.GetLimitedReader(reader, header.m_blockSize), trackTarget, paramCurves);
						break;
					case DataSubType.SUBTYPE_TRACK_BFLOAT_UV:
						DeserializeTrackBFloatUV(FobLoader.GetLimitedReader(reader, header.m_blockSize), trackTarget, paramCurves);
						break;
					case DataSubType.SUBTYPE_TRACK_RXYZ:
						DeserializeTrackRXYZ(FobLoader.GetLimitedReader(reader, header.m_blockSize), trackTarget, paramCurves);
						break;
					case DataSubType.SUBTYPE_TRACK_PRS:
						DeserializeTrackPRS(FobLoader.GetLimitedReader(reader, header.m_blockSize), trackTarget, paramCurves);
						break;
					case DataSubType.SUBTYPE_TRACK_R:
						DeserializeTrackR(FobLoader.GetLimitedReader(reader, header.m_blockSize), trackTarget, paramCurves);
						break;
					case DataSubType.SUBTYPE_TRACK_PR:
						DeserializeTrackPR(FobLoader.GetLimitedReader(reader, header.m_blockSize), trackTarget, paramCurves);
						break;
					case DataSubType.SUBTYPE_TRACK_PC:
						DeserializeTrackPC(FobLoader.GetLimitedReader(reader, header.m_blockSize), trackTarget, paramCurves);
						break;
					case DataSubType.SUBTYPE_TRACK_RC:
						DeserializeTrackRC(FobLoader.GetLimitedReader(reader, header.m_blockSize), trackTarget, paramCurves);
						break;
					case DataSubType.SUBTYPE_TRACK_SC:
						DeserializeTrackSC(FobLoader.GetLimitedReader(reader, header.m_blockSize), trackTarget, paramCurves);
						break;
					default:
						if (!FobLoader.SkipUnknownBlockType)
							throw new UnknownSubBlockTypeException(header.m_blockID, header.m_blockType);
						FobLoader.Skip(reader, header.m_blockSize);
						break;
				}
			}

			// An empty track is kept only when SkipSingleKeyframeAnimation is off, so with that
			// flag set, tracks whose curves were all dropped or skipped never reach Tracks.
			if (paramCurves.Count > 0 || !FobLoader.SkipSingleKeyframeAnimation)
			{
				if (!Tracks.ContainsKey(trackTarget))
				{
					Tracks.Add(trackTarget, paramCurves);
					FobLoader.TaggedTrace("AnimationBlockTrack", "Track target={0}", trackTarget);
				}
				else
				{
					// On a duplicate target, the first track is kept and the new curves are
					// dropped after an error is logged.
					FobLoader.Error("Unable to add duplicate track {0}", trackTarget);
				}
			}
		}

		/// <summary>
		/// Receives each parameter's key array from the track readers and stores one curve under
		/// param; Dictionary.Add throws if the same param name is added twice for one target, e.g.
		/// by two position sub-blocks.
		/// </summary>
		private void AddTrack(Dictionary<string, AnimationCurve> paramCurves,
			string trackTarget, string param, Keyframe[] keys)
		{
			FobLoader.TaggedTrace("AnimationBlockCurve", "Curve={0}.{1} keys={2}", trackTarget, param, keys.Length);

			// A one-key curve is dropped when the loader flag is set; otherwise it is padded
			// below.
			if (keys.Length == 1 && FobLoader.SkipSingleKeyframeAnimation)
			{
				FobLoader.TaggedTrace("AnimationBlockCurve", "Skip single keyframe {0}.{1}",
					trackTarget, param);
				return;
			}

			// Fix wrong UV
			if (param == "uOffset" || param == "vOffset")
			{
				FobLoader.TaggedTrace("AnimationBlockCurve", "Revert UV {0}.{1}", trackTarget, param);
				for (int i = 0; i < keys.Length; ++i)
				{
					// The key array is changed in place before it is copied into the curve; a
					// value of 0.25 becomes 0.75.
					keys[i].value = 1 - keys[i].value;
				}
			}

			AnimationCurve curve = new AnimationCurve(keys);

			if (keys.Length == 1)
			{
				FobLoader.TaggedTrace("AnimationBlockCurve", "Fix single keyframe {0}.{1}",
					trackTarget, param);
				// A second key with the same value is placed 0.0015 after the first, so the curve
				// holds a constant over a short span; a key at t=2.0 gets a partner at t=2.0015.
				curve.AddKey(keys[0].time + 0.0015f, keys[0].value);
			}

			paramCurves.Add(param, curve);
		}

		private void DeserializeTrackFloat(BinaryReader reader, string trackTarget, Dictionary<string, AnimationCurve> paramCurves)
		{
			Keyframe[] keys = ReadKeys(reader);

			if (paramCurves != null)
			{
				// The parameter name is the text after the last '.', so "Mat.uOffset" yields
				// "uOffset", which AddTrack flips. A target with no '.' has its keys read and then
				// discarded.
				int paramNameIndex = trackTarget.LastIndexOf('.');
				if (paramNameIndex != -1)
				{
					string paramName = trackTarget.Substring(paramNameIndex + 1);
					AddTrack(paramCurves, trackTarget, paramName, keys);
				}
			}
		}

		private void DeserializeTrackBFloatUV(BinaryReader reader, string trackTarget, Dictionary<string, AnimationCurve> paramCurves)
		{
			// Reads the same way as the float track, but with tangents per key.
			Keyframe[] keys = ReadKeysBezier(reader);

			if (paramCurves != null)
			{
				int paramNameIndex = trackTarget.LastIndexOf('.');
				if (paramNameIndex != -1)
				{
					string paramName = trackTarget.Substring(paramNameIndex + 1);
					AddTrack(paramCurves, trackTarget, paramName, keys);
				}
			}
		}

		private void DeserializeTrackRXYZ(BinaryReader reader, string trackTarget, Dictionary<string, AnimationCurve> paramCurves)
		{
			// Three values per key, stored as rea_x/rea_y/rea_z curves that share the same key
			// times.
			Keyframe[][] trackParams = ReadCombinedKeys(reader, 3);

			if (paramCurves != null)
			{
				AddTrack(paramCurves, trackTarget, "rea_x", trackParams[0]);
				AddTrack(paramCurves, trackTarget, "rea_y", trackParams[1]);
				AddTrack(paramCurves, trackTarget, "rea_z", trackParams[2]);
			}
		}

		private void DeserializeTrackR(BinaryReader reader, string trackTarget, Dictionary<string, AnimationCurve> paramCurves)
		{
			Keyframe[][] trackParams = ReadCombinedKeys(reader, 4);

			// Only version-1 blocks have their quaternion keys replaced with their inverses before
			// they are stored.
			if (m_version == 1)
			{
				InvertRotation(trackParams[0], // rq.x
					trackParams[1], // rq.y
					trackParams[2], // rq.z
					trackParams[3]); // rq.w
			}

			if (paramCurves != null)
			{
				AddTrack(paramCurves, trackTarget, "rq_x", trackParams[0]);
				AddTrack(paramCurves, trackTarget, "rq_y", trackParams[1]);
				AddTrack(paramCurves, trackTarget, "rq_z", trackParams[2]);
				AddTrack(paramCurves, trackTarget, "rq_w", trackParams[3]);
			}
		}

		private void DeserializeTrackPRS(BinaryReader reader, string trackTarget, Dictionary<string, AnimationCurve> paramCurves)
		{
			// The ten values per key are position xyz (0-2), quaternion xyzw (3-6) and scale xyz
			// (7-9); only indices 3-6 are inverted for version 1.
			Keyframe[][] trackParams = ReadCombinedKeys(reader, 10);

			if (m_version == 1)
			{
				InvertRotation(trackParams[3], // rq.x
					trackParams[4], // rq.y
					trackParams[5], // rq.z
					trackParams[6]); // rq.w
			}

			if (paramCurves != null)
			{
				AddTrack(paramCurves, trackTarget, "pos_x", trackParams[0]);
				AddTrack(paramCurves, trackTarget, "pos_y", trackParams[1]);
				AddTrack(paramCurves, trackTarget, "pos_z", trackParams[2]);
				AddTrack(paramCurves, trackTarget, "rq_x", trackParams[3]);
				AddTrack(paramCurves, trackTarget, "rq_y", trackParams[4]);
				AddTrack(paramCurves, trackTarget, "rq_z", trackParams[5]);
				AddTrack(paramCurves, trackTarget, "rq_w", trackParams[6]);
				AddTrack(paramCurves, trackTarget, "scale_x", trackParams[7]);
				AddTrack(paramCurves, trackTarget, "scale_y", trackParams[8]);
				AddTrack(paramCurves, trackTarget, "scale_z", trackParams[9]);
			}
		}

		private void DeserializeTrackPR(BinaryReader reader, string trackTarget, Dictionary<string, AnimationCurve> paramCurves)
		{
			// Same layout as the ten-value track without the scale values.
			Keyframe[][] trackParams = ReadCombinedKeys(reader, 7);

			if (m_version == 1)
			{
				InvertRotation(trackParams[3], // rq.x
					trackParams[4], // rq.y
					trackParams[5], // rq.z
					trackParams[6]); // rq.w
			}

			if (paramCurves != null)
			{
				AddTrack(paramCurves, trackTarget, "pos_x", trackParams[0]);
				AddTrack(paramCurves, trackTarget, "pos_y", trackParams[1]);
				AddTrack(paramCurves, trackTarget, "pos_z", trackParams[2]);
				AddTrack(paramCurves, trackTarget, "rq_x", trackParams[3]);
				AddTrack(paramCurves, trackTarget, "rq_y", trackParams[4]);
				AddTrack(paramCurves, trackTarget, "rq_z", trackParams[5]);
				AddTrack(paramCurves, trackTarget, "rq_w", trackParams[6]);
			}
		}

		private void DeserializeTrackPC(BinaryReader reader, string trackTarget, Dictionary<string, AnimationCurve> paramCurves)
		{
			// Unlike the combined readers, each axis is a separate run with its own key count and
			// key times, read in x, y, z order.
			Keyframe[] keys_PCX = ReadKeys(reader);
			Keyframe[] keys_PCY = ReadKeys(reader);
			Keyframe[] keys_PCZ = ReadKeys(reader);

			if (paramCurves != null)
			{
				AddTrack(paramCurves, trackTarget, "pos_x", keys_PCX);
				AddTrack(paramCurves, trackTarget, "pos_y", keys_PCY);
				AddTrack(paramCurves, trackTarget, "pos_z", keys_PCZ);
			}
		}

		private void DeserializeTrackRC(BinaryReader reader, string trackTarget, Dictionary<string, AnimationCurve> paramCurves)
		{
			Keyframe[] keys_RCX = ReadKeys(reader);
			Keyframe[] keys_RCY = ReadKeys(reader);
			Keyframe[] keys_RCZ = ReadKeys(reader);
			Keyframe[] keys_RCW = ReadKeys(reader);

			if (paramCurves != null)
			{
				AddTrack(paramCurves, trackTarget, "rq_x", keys_RCX);
				AddTrack(paramCurves, trackTarget, "rq_y", keys_RCY);
				AddTrack(paramCurves, trackTarget, "rq_z", keys_RCZ);
				AddTrack(paramCurves, trackTarget, "rq_w", keys_RCW);
			}
		}

		private void DeserializeTrackSC(BinaryReader reader, string trackTarget, Dictionary<string, AnimationCurve> paramCurves)
		{
			Keyframe[] keys_SCX = ReadKeys(reader);
			Keyframe[] keys_SCY = ReadKeys(reader);
			Keyframe[] keys_SCZ = ReadKeys(reader);

			if (paramCurves != null)
			{
				AddTrack(paramCurves, trackTarget, "scale_x", keys_SCX);
				AddTrack(paramCurves, trackTarget, "scale_y", keys_SCY);
				AddTrack(paramCurves, trackTarget, "scale_z", keys_SCZ);
			}
		}

		private static int ReadKeyCount(BinaryReader reader)
		{
			// A negative count is rejected here, so the callers' capacity and total calculations
			// only ever see values of zero or more.
			int keyCount = reader.ReadInt32();
			if (keyCount < 0)
				throw new InvalidDataException("Invalid key count " + keyCount);
			return keyCount;
		}

		private static Keyframe[] ReadKeys(BinaryReader reader)
		{
			int keyCount = ReadKeyCount(reader);

			int valueCount = 1 + 1; // Time + Value;
			const int bufferLength = 1024;
			// The chunk size is a whole multiple of the two floats per key, here 1024 floats or
			// 512 keys, so a chunk never ends in the middle of a key as long as ReadSingleArray
			// returns the full length requested.
			int bufferPaging = (bufferLength / valueCount) * valueCount;
			// The product is held in a long so a large count read from the file cannot overflow
			// int.
			long total = (long)keyCount * valueCount;

			// Initial capacity is capped at one chunk's worth of keys, so a huge declared count
			// does not preallocate memory before any data has been read.
			List<Keyframe> keys = new List<Keyframe>(System.Math.Min(keyCount, bufferPaging / valueCount));

			while (total > 0)
			{
				float[] floats = ReadSingleArray(reader, (int)System.Math.Min(total, (long)bufferPaging));
				// An empty read means the stream ran out before the declared key count was
				// reached; without this check the loop would never finish.
				if (floats.Length == 0)
					throw new EndOfStreamException();
				total -= floats.Length;

				for (int i = 0; i < floats.Length; )
				{
					Keyframe k = new Keyframe();
					k.time = floats[i++];
					k.value = floats[i++];
					keys.Add(k);
				}
			}

			return keys.ToArray();
		}

		private static Keyframe[] ReadKeysBezier(BinaryReader reader)
		{
			int keyCount = ReadKeyCount(reader);

			int valueCount = 1 + 1 + 2; // Time + Value + InTangent + OutTangent
			const int bufferLength = 1024;
			// Four floats per key give 1024 floats, or 256 keys, per chunk.
			int bufferPaging = (bufferLength / valueCount) * valueCount;
			long total = (long)keyCount * valueCount;

			List<Keyframe> keys = new List<Keyframe>(System.Math.Min(keyCount, bufferPaging / valueCount));

			while (total > 0)
			{
				float[] floats = ReadSingleArray(reader, (int)System.Math.Min(total, (long)bufferPaging));
				if (floats.Length == 0)
					throw new EndOfStreamException();
				total -= floats.Length; 
				
				for (int i = 0; i < floats.Length; )
				{
					Keyframe k = new Keyframe();
					k.time = floats[i++];
					k.value = floats[i++];

					// Each stored tangent value is passed through atan before being set, e.g. 1.0
					// becomes about 0.785.
					k.inTangent = Mathf.Atan(floats[i++]);
					k.outTangent = Mathf.Atan(floats[i++]);
					keys.Add(k);
				}
			}

			return keys.ToArray();
		}

		/// <summary>
		/// Reads keys laid out as a time followed by valueCount values, and splits them into
		/// valueCount parallel arrays of equal length that share the same times.
		/// </summary>
		private static Keyframe[][] ReadCombinedKeys(BinaryReader reader, int valueCount)
		{
			Keyframe[][] trackParams = new Keyframe[valueCount][];

			int keyCount = ReadKeyCount(reader);

			int keyValueCount = 1 + valueCount; // Time + CurValuesCount;
			const int bufferSize = 1024;
			// The chunk is rounded down to whole keys, e.g. for valueCount 10 the stride is 11 and
			// a chunk is 1023 floats (93 keys); for valueCount 4 it is 1020 floats.
			int bufferPaging = (bufferSize / keyValueCount) * keyValueCount;
			long total = (long)keyCount * keyValueCount;

			List<Keyframe>[] paramKeys = new List<Keyframe>[valueCount];
			for (int i = 0; i < valueCount; ++i)
			{
				paramKeys[i] = new List<Keyframe>(System.Math.Min(keyCount, bufferPaging / keyValueCount));
			}

			while (total > 0)
			{
				float[] floats = ReadSingleArray(reader, (int)System.Math.Min(total, (long)bufferPaging));
				if (floats.Length == 0)
					throw new EndOfStreamException();
				total -= floats.Length;

				for (int i = 0; i < floats.Length; )
				{
					float time = floats[i++];
					for (int j = 0; j < valueCount; ++j)
					{
						Keyframe k = new Keyframe();
						k.time = time;
						// With valueCount 3, the floats [t, x, y, z] give the keys (t,x), (t,y)
						// and (t,z) in arrays 0, 1 and 2.
						k.value = floats[i++];
						paramKeys[j].Add(k);
					}
				}
			}

			for (int i = 0; i < valueCount; ++i)
			{
				trackParams[i] = paramKeys[i].ToArray();
			}

			return trackParams;
		}

		/// <summary>
		/// Changes the rotation from RH to LH space.
		/// </summary>
		private static void InvertRotation(Keyframe[] keys_RX, Keyframe[] keys_RY, Keyframe[] keys_RZ, Keyframe[] keys_RW)
		{
			// LH: q = q
			// RH: q = q/|q|^2
			for (int i = 0, n = keys_RX.Length; i < n; ++i)
			{
				// The loop index comes from keys_RX alone, so all four arrays must be at least
				// that long, which holds for arrays built by ReadCombinedKeys.
				Quaternion cur = new Quaternion(keys_RX[i].value, keys_RY[i].value, keys_RZ[i].value, keys_RW[i].value);
				Quaternion rh = Quaternion.Inverse(cur);
				keys_RX[i].value = rh.x;
				keys_RY[i].value = rh.y;
				keys_RZ[i].value = rh.z;
				keys_RW[i].value = rh.w;
			}
		}
	}
}
