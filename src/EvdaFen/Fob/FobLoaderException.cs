/*
 * Defines the exception types raised while loading block data, all derived from FobLoaderException
 * so that one catch covers every one of them. Most build their message from the block ids, types
 * or stream positions passed to the constructor.
 */
using System;

namespace EvdaFen.Fob
{
    public class FobLoaderException : Exception
    {
        public FobLoaderException()
        {
        }

        public FobLoaderException(string message)
            : base(message)
        {
        }

        public FobLoaderException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    public class DuplicateBlockException : FobLoaderException
    {
        public DuplicateBlockException(UInt16 blockId)
            : base(string.Format("blockId={0}", blockId))
        {
        }
    }

    public class UnknownBlockTypeException : FobLoaderException
    {
        public UnknownBlockTypeException(UInt16 blockId, UInt16 blockType)
            : base(string.Format("blockId={0}, blockType={1}", blockId, blockType))
        {
        }
    }

    public class UnknownSubBlockTypeException : FobLoaderException
    {
        /// <summary>
        /// BlockId and BlockType are not set here and stay 0 until assigned after construction.
        /// </summary>
        public UnknownSubBlockTypeException(ushort subBlockId, ushort subBlockType)
        {
            SubBlockId = subBlockId;
            SubBlockType = subBlockType;
        }

        public UInt16 BlockId { get; set; }
        public UInt16 BlockType { get; set; }
        public UInt16 SubBlockId { get; private set; }
        public UInt16 SubBlockType { get; private set; }

        /// <summary>
        /// Built on every read instead of being passed to the base constructor, so BlockId and
        /// BlockType assigned later still appear in the text.
        /// </summary>
        public override string Message
        {
            get
            {
                return string.Format("blockId={0}, blockType={1}, subBlockId={2}, subBlockType={3}", BlockId, BlockType, SubBlockId,
                                     SubBlockType);
            }
        }
    }

    public class JunkAreaException : FobLoaderException
    {
        public JunkAreaException()
        {
        }
    }

    public class NotEnoughDataException : FobLoaderException
    {
        public NotEnoughDataException()
        {
        }
    }

    public class StreamNotProceedException : FobLoaderException
    {
        /// <summary>
        /// The message embeds both stream positions and the resource name.
        /// </summary>
        public StreamNotProceedException(long currentPosition, long startPosition, string blockResourceName)
            : base(String.Format("Stream not proceed curPos={0} <= startPos={1}, block resource was {2}", 
                                currentPosition, startPosition, blockResourceName))
        {}
    }

    public class MissingTopLevelBlockException : FobLoaderException
    {
        public MissingTopLevelBlockException()
        {
        }
    }

    public class MissingLinkReferenceException : FobLoaderException
    {
        public MissingLinkReferenceException(String message)
            : base(message)
        {}
    }
}
