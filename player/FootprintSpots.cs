// The furniture placeholder (Resources "FurniturePlaceHolder"), which the furniture shows when its art
// does not load: blank art, a model, and spot markers around the furniture's footprint, as the art's
// own spots stand where customers and staff stand to use it.
using System.Linq;
using UnityEngine;

namespace Player
{
    public class FootprintSpots : MonoBehaviour
    {
        /// <summary>The placeholder asset: its model, and this part that lays its spots once it stands in a furniture.</summary>
        public static GameObject BuildPlaceholder()
        {
            var placeholder = Resources.Load<GameObject>("FurniturePlaceHolder");
            new GameObject("Model").transform.SetParent(placeholder.transform, false);
            placeholder.AddComponent<FootprintSpots>();
            return placeholder;
        }

        /// <summary>
        /// Put under a furniture, the spots: one on each square around its footprint (SizeX by SizeZ
        /// squares, centred as the furniture centres its model), named Spot_01.. and facing it.
        /// </summary>
        void OnTransformParentChanged()
        {
            FurnitureView view = GetComponentInParent<FurnitureView>();
            if (view == null || transform.Cast<Transform>().Any(t => t.name.StartsWith("Spot_"))) return;
            int sizeX = view.Furniture.SizeX, sizeZ = view.Furniture.SizeZ;
            // The model's centre: half a square along the even side of a footprint with one even and one odd side.
            float centreX = (sizeX + sizeZ) % 2 != 0 && sizeX % 2 == 0 ? 0.5f : 0f;
            float centreZ = (sizeX + sizeZ) % 2 != 0 && sizeZ % 2 == 0 ? 0.5f : 0f;
            int n = 1;
            for (int z = -1; z <= sizeZ; z++)
                for (int x = -1; x <= sizeX; x++)
                {
                    bool outsideX = x < 0 || x == sizeX, outsideZ = z < 0 || z == sizeZ;
                    if (outsideX == outsideZ) continue;   // the footprint itself and the corners
                    var spot = new GameObject(string.Format("Spot_{0:00}", n++)).transform;
                    spot.SetParent(transform, false);
                    spot.localPosition = new Vector3(centreX + x - (sizeX - 1) / 2f, 0f, centreZ + z - (sizeZ - 1) / 2f);
                    spot.localRotation = Quaternion.LookRotation(outsideX ? new Vector3(x < 0 ? 1f : -1f, 0f, 0f) : new Vector3(0f, 0f, z < 0 ? 1f : -1f));
                }
        }
    }
}
