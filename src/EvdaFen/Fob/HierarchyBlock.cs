/*
 * Builds a hierarchy block: a name followed by a pre-order list of (ushort resource id, ushort
 * child count) entries. The entries are rebuilt into HierarchyNode objects linked in both
 * directions, with one node shared per resource id.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace EvdaFen.Fob
{
    public class HierarchyNode
    {
        public int childCount;
        public int resID = -1;
        public List<HierarchyNode> children = new List<HierarchyNode>();
        public List<HierarchyNode> parents = new List<HierarchyNode>();

    }

    public class HierarchyBlock : BlockResource 
	    {
		public override ushort m_blockType { get { return (ushort)DataBlockType.TYPE_HIERARCHY; } }
		
		public HierarchyNode rootNode;
		public Dictionary<int, HierarchyNode> resourceNodeMap = new Dictionary<int, HierarchyNode>();
		
		protected override void DeserializeCore(BinaryReader reader)
		{
			base.DeserializeCore (reader);
			
			FobLoader.Trace("Deserializing Hierarchy block!!!");
			
			m_resourceName = reader.ReadString();
			
			FobLoader.Trace("Heirarchy name:" + m_resourceName);
			
			DeserializeHierarchyNode(reader, null);            
		}
		
		/// <summary>
		/// For example, the entries (10,2),(11,0),(12,1),(13,0) make 10 the root with children 11
		/// and 12, and make 13 a child of 12. A counter reaching 0 pops its node, and reading ends
		/// when the stack empties. A repeated id reuses its existing node, which gives that node
		/// another parent.
		/// </summary>
		private void DeserializeHierarchyNode(BinaryReader reader, HierarchyNode parent)
		{
			Stack<HierarchyNode> openNodes = new Stack<HierarchyNode>();
			Stack<int> remainingChildren = new Stack<int>();
			HierarchyNode current = parent;
			while (true)
			{
				int resID = reader.ReadUInt16();
				int childCount = reader.ReadUInt16();
				HierarchyNode node;
				if (!resourceNodeMap.TryGetValue(resID, out node))
				{
					resourceNodeMap[resID] = node = new HierarchyNode()
					{
						resID = resID,
						childCount = childCount,
					};
				}
				if (current != null)
				{
					node.parents.Add(current);
					current.children.Add(node);
				}
				else
				{
					this.rootNode = node;
				}

				openNodes.Push(node);
				remainingChildren.Push(childCount);

				while (openNodes.Count > 0 && remainingChildren.Peek() == 0)
				{
					openNodes.Pop();
					remainingChildren.Pop();
				}
				if (openNodes.Count == 0)
				{
					break;
				}
				remainingChildren.Push(remainingChildren.Pop() - 1);
				current = openNodes.Peek();
			}
		}
	}
}
