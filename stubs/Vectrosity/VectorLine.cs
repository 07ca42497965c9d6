// Stand-in for Vectrosity's VectorLine (Vectrosity): keeps its points, colour and width; draws nothing.
using UnityEngine;

namespace Vectrosity
{
    public class VectorLine
    {
        internal string name;
        public Vector3[] points3;
        internal Color color;
        internal Material material;
        internal float lineWidth;
        public GameObject vectorObject;
        bool _active = true;

        public VectorLine(string name, Vector3[] points, Color color, Material material, float width)
        {
            this.name = name;
            points3 = points;
            this.color = color;
            this.material = material;
            lineWidth = width;
        }

        /// <summary>Makes the line's object the first time; nothing is rendered.</summary>
        public void Draw3D()
        {
            if (vectorObject == null)
            {
                vectorObject = new GameObject(name);
                vectorObject.SetActive(_active);
            }
        }

        public bool active
        {
            get { return _active; }
            set
            {
                _active = value;
                if (vectorObject != null) vectorObject.SetActive(value);
            }
        }
    }
}
