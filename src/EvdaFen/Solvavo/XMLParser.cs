/*
 * Builds a tree of xmlnode objects from XML text parsed by nano.XMLElement, and can also print
 * that tree. Parse walks the parsed elements recursively through ProcessElement, which drives
 * _StartElement, _ElementText and _EndElement. These attach nodes using a stack of open nodes and
 * call virtual hooks that subclasses can override. The first node started becomes XmlRoot and
 * stays until RemoveXmlRoot clears it. xmlnode keeps parent and child links consistent through its
 * Parent setter and provides depth-first and breadth-first enumeration.
 */
using UnityEngine;
using System.IO;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvdaFen.Solvavo
{
	public class XMLParser
	{
		public enum TreeTraversalType
		{
			DepthFirst,
			BreadthFirst
		}
		public enum TreeTraversalDirection
		{
			TopDown,
			BottomUp
		}

		public class xmlnode
		{
			public string elementName = string.Empty;
			public Dictionary<string, string> attributes;
			public string elementText = string.Empty;
			private List<xmlnode> m_children = new List<xmlnode>();
			private xmlnode m_parent;

			public xmlnode(string element_name, Dictionary<string,string> attrList)
			{
				elementName = element_name;
				attributes = attrList;
			}

			/// <summary>
			/// All tree edits go through this setter: it detaches the node from its old parent's
			/// list and adds it to the new one, so the two links never disagree. Setting the
			/// current parent again does nothing.
			/// </summary>
			public xmlnode Parent
			{
				get
				{
					return m_parent;
				}
				set
				{
					if (value == this.m_parent)
						return;

					if (this.m_parent != null)
						this.m_parent.m_children.Remove(this);

					if (value != null && !value.m_children.Contains(this))
						value.m_children.Add(this);

					this.m_parent = value;
				}
			}

			public xmlnode Root
			{
				get
				{
					var node = this;
					while (node.Parent != null)
					{
						node = node.Parent;
					}
					return node;
				}
			}

			public IEnumerable<xmlnode> Children
			{
				get
				{
					return this.m_children;
				}
			}

			public int ChildCount
			{
				get
				{
					return this.m_children.Count;
				}
			}

			public xmlnode AddChild(xmlnode child)
			{
				child.Parent = this;
				return child;
			}

			public void RemoveChild(xmlnode child)
			{
				child.Parent = null;
			}

			public void Clear()
			{
				// Iterates over a copy because each Parent = null removes the child from
				// m_children, which would invalidate an enumerator over the live list.
				var copy = new List<xmlnode>(this.m_children);
				foreach (var child in copy)
					child.Parent = null;
			}

			public IEnumerable<xmlnode> GetEnumerable(TreeTraversalType TraversalType, TreeTraversalDirection TraversalDirection)
			{
				switch (TraversalType)
				{
				case TreeTraversalType.DepthFirst:
					return this.GetDepthFirstEnumerable(TraversalDirection);
				case TreeTraversalType.BreadthFirst:
					return this.GetBreadthFirstEnumerable(TraversalDirection);
				default:
					// Any value outside the two enum members yields null rather than an empty
					// sequence.
					return null;
				}
			}

			private IEnumerable<xmlnode> GetDepthFirstEnumerable(TreeTraversalDirection TraversalDirection)
			{
				// TopDown yields each node before its subtree (pre-order); BottomUp yields it
				// after (post-order).
				if (TraversalDirection == TreeTraversalDirection.TopDown)
					yield return this;
				foreach (var child in this.Children)
				{
					var enumerator = child.GetDepthFirstEnumerable(TraversalDirection).GetEnumerator();
					while (enumerator.MoveNext())
					{
						var res = enumerator.Current;
						yield return res;
						
					}
				}
				if (TraversalDirection == TreeTraversalDirection.BottomUp)
					yield return this;
			}

			private IEnumerable<xmlnode> GetBreadthFirstEnumerable(TreeTraversalDirection TraversalDirection)
			{
				if (TraversalDirection == TreeTraversalDirection.BottomUp)
				{
					// Bottom-up order is the exact reverse of top-down breadth-first order: for
					// root A with children B and C, top-down gives A, B, C, and this gives C, B,
					// A.
					var stack = new Stack<xmlnode>();
					foreach (var child in this.GetBreadthFirstEnumerable(TreeTraversalDirection.TopDown))
						stack.Push(child);
					while (stack.Count > 0)
					{
						yield return stack.Pop();
					}
				}
				else
				{
					// Standard breadth-first search algorithm
					var queue = new Queue<xmlnode>();
					queue.Enqueue(this);
					while (0 < queue.Count)
					{
						var node = queue.Dequeue();
						// Enqueue children
						foreach (var n in node.Children)
							queue.Enqueue(n);
						yield return node;
					}
				}
		}

	}




		/// <summary>
		/// Set only while it is null, so a second Parse keeps the first root unless RemoveXmlRoot
		/// is called in between.
		/// </summary>
		protected xmlnode m_ins_root_element;
		private Stack<xmlnode> m_stack = new Stack<xmlnode>();
		private string errorStr = String.Empty;
		protected Stack<string> elementNames = new Stack<string>();

		public xmlnode XmlRoot
		{
			get
			{
				return m_ins_root_element;
			}
		}

		public string ErrorStr
		{
			get
			{
				return errorStr;
			}
		}

		public bool IsParsingRootElement
		{
			get
			{
				// During the callbacks for the outermost element, elementNames holds just its
				// name, because ProcessElement pushes before _StartElement and pops after
				// _EndElement.
				return elementNames.Count == 1;
			}
		}

		public void RemoveXmlRoot()
		{
			m_ins_root_element = null;
		}

		public bool Parse(Stream stream)
		{
			try
			{
				nano.XMLElement root = new nano.XMLElement(new Dictionary<string, string>(), true, false);
				root.parseFromReader(new StreamReader(stream));
				ProcessElement(root);
			}
			catch (Exception ex)
			{
				errorStr = "Exception in xml parser:" + this + ":Exception:" + ex + ":" + ex.Message;
				_EndParse();
				return false;
			}
			_EndParse();
			return true;
		}

		private void ProcessElement(nano.XMLElement reader)
		{
			String name = reader.getName();
			elementNames.Push(name);
			Dictionary<string, string> attributes = new Dictionary<string, string>();
			foreach (string attributeName in reader.enumerateAttributeNames())
			{
				string attributeValue = reader.getAttribute(attributeName);
				attributes.Add(attributeName, attributeValue);
			}

			this._StartElement(name, attributes);
			String content = reader.getContent();
			if (!string.IsNullOrEmpty(content))
			{
				// Empty or null content produces no text callback, so elementText stays empty.
				this._ElementText(content);
			}
			foreach (nano.XMLElement child in reader.enumerateChildren())
			{
				this.ProcessElement(child);
			}
			this._EndElement(name);
			elementNames.Pop();
		}

		// This is a startelement.
		protected void _StartElement(string elementName, Dictionary<string,string> attrList)
		{
			xmlnode node = new xmlnode(elementName, attrList);
			if (m_ins_root_element == null)
			{
				m_ins_root_element = node;
			}
			xmlnode parentnode = null;
			// The node on top of the stack is the element still open, so it becomes the parent;
			// the root is started with an empty stack and gets none.
			if (m_stack.Count > 0)
				parentnode = m_stack.Peek();
			if (parentnode != null)
			{
				parentnode.AddChild(node);
			}
			m_stack.Push(node);
			this.StartElement(elementName, attrList);
		}

		protected void _ElementText(string text)
		{
			xmlnode node = m_stack.Peek();
			if (node != null)
			{
				node.elementText = text;
			}
			this.ElementText(text);
		}

		protected void _EndElement(string elementName)
		{
			// The hook runs before the pop, so during EndElement the ending node is still on top
			// of m_stack.
			this.EndElement(elementName);
			m_stack.Pop();
		}

		protected void _EndParse()
		{
			this.EndParse();
		}

		protected virtual void StartElement(string elementName, Dictionary<string,string> attrList)
		{
		}

		protected virtual void ElementText(string text)
		{
		}

		protected virtual void EndElement(string elementName)
		{
		}

		protected virtual void EndParse()
		{
		}

		private void RecurseNode(xmlnode node, int depth)
		{
			foreach (var child in node.Children)
			{
				RecurseNode(child, depth+1);
			}
		}

		/// <summary>
		/// Writes the node and its children to the writer as XML-like text
		/// </summary>
		private void RecurseNodeSerialize(xmlnode node, TextWriter xmlWriter, int depth)
		{
			int offset = depth * 2;
			// The format "{0,N}" right-aligns an empty string in N characters, giving two spaces
			// of indent per depth: depth 2 gives four spaces, and depth 0 gives none. Only names
			// and attributes are written, not elementText.
			xmlWriter.Write("{0," + offset + "}<{1}", string.Empty, node.elementName);
			if (node.attributes != null)
			{
				foreach (var kvp in node.attributes)
				{
					xmlWriter.Write(" {0}=\"{1}\"", kvp.Key, kvp.Value);
				}
			}
			xmlWriter.WriteLine(">");

			foreach (var child in node.Children)
			{
				RecurseNodeSerialize(child, xmlWriter, depth + 1);
			}

			xmlWriter.WriteLine("{0," + offset + "}</{1}>", string.Empty, node.elementName);
		}

		public string SerializeToString()
		{
			string retVal = string.Empty;
			MemoryStream memStream = new MemoryStream(0);
			// Writing UTF-8 without a byte-order mark keeps the returned string free of a leading
			// BOM character.
			StreamWriter xmlWriter = new StreamWriter(memStream, new System.Text.UTF8Encoding(false));
			this.RecurseNodeSerialize(this.XmlRoot, xmlWriter, 0);
			xmlWriter.Flush();
			// GetBuffer can be longer than the data written, so only Length bytes are decoded; the
			// Flush above must happen first.
			retVal = System.Text.Encoding.UTF8.GetString(memStream.GetBuffer(), 0, (int)memStream.Length);
			return retVal;
		}

		public void TraverseDebug()
		{
			this.RecurseNode(this.XmlRoot, 0);
		}

		public void DumpDump(xmlnode root)
		{
		}

		public static void Dump(xmlnode node, int depth, List<string> ss)
		{
			if (node == null)
				return;
			string tval = string.Empty;
			int i;
			// Each depth level adds one '-' before the tag, and every entry ends with "\n".
			for (i = 0; i < depth; ++i)
				tval += "-";
			tval += ("<" + node.elementName + " ");
			Dictionary<string, string> attrs = node.attributes;
			// attributes must be non-null here, as it is for nodes built by Parse.
			foreach (var kvp in attrs)
				tval += (kvp.Key + "=" + kvp.Value + " ");
			tval += ">\n";
			ss.Add(tval);
			foreach (var child in node.Children)
				Dump(child, 1+depth, ss);
		}
	}
}
