/*
 * Concrete blend node of the generic type that adds no parameters or behavior; Clone copies it
 * through the base copy constructor, children included.
 */
namespace EvdaFen.Fob
{
	public class GenericBlendNode : BlendNode
	{
		public override BlendNodeType BlendNodeType
		{
			get
			{
				return BlendNodeType.generic;
			}
		}

		public GenericBlendNode(string name) : base(name)
		{
		}

		protected GenericBlendNode(GenericBlendNode other) : base(other)
		{
		}

		public override object Clone()
		{
			return new GenericBlendNode(this);
		}
	}
}
