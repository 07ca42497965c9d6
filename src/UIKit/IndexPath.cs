/*
 * Mutable index record whose equality rests on Index alone: Row, Section and Length are ignored by
 * Equals, == and GetHashCode alike. For example, Index 3 with Row 1 equals Index 3 with Row 5, and
 * both hash the same. Any object that is not an IndexPath compares unequal, because the as cast
 * yields null.
 */
using System;

namespace UIKit
{
    [Serializable]
    public class IndexPath
    {	
		public int Index;
		public int Length;
		public int Row;
		public int Section;
		
		public IndexPath() 
		{
		}
		
		public override string ToString()
		{
            return string.Format("[IndexPath: Index={0}, Row={1}]", Index, Row);
		}
		
		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}
			
			return Equals (obj as IndexPath);
		}
		
		public bool Equals(IndexPath other)
		{
			if (other == null)
			{
				return false;
			}
			
			return this.Index == other.Index;
		}
		
		public override int GetHashCode()
		{
			return Index.GetHashCode();
		}
		
		public static bool operator ==(IndexPath a, IndexPath b)
		{
			// If both are null, or both are same instance, return true.
			if (System.Object.ReferenceEquals(a, b))
			{
				return true;
			}
			
			// If one is null, but not both, return false.
			if (((object)a == null) || ((object)b == null))
			{
				return false;
			}
			
			return a.Index == b.Index;
		}

        public static bool operator !=(IndexPath a, IndexPath b)
		{
			return !(a == b);
		}
	}
}
