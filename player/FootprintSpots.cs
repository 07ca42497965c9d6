// The furniture placeholder (Resources "FurniturePlaceHolder"), which the furniture shows when its art
// does not load: blank art, a model (a mannequin's holds a skeleton), and spot markers on the squares
// around the furniture's footprint, as the art's own spots stand where customers and staff stand to use it.
using System.Collections.Generic;
using System.Linq;
using SellaZo.Models.DB;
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
        /// Put under a furniture, the spots: one on each square beside the squares its footprint
        /// takes on the boutique grid (as the grid registers it), named Spot_01.. and facing it.
        /// </summary>
        void OnTransformParentChanged()
        {
            FurnitureView view = GetComponentInParent<FurnitureView>();
            if (view == null || view.GridController.GridSystem == null || transform.Cast<Transform>().Any(t => t.name.StartsWith("Spot_"))) return;
            // A mannequin's model is rigged for the clothes that go on it: the blank body template stands
            // in its skeleton, whose root bone the furniture looks for by its name, Bip01.
            if (view.FurnitureTypeId == FurnitureType.TypeIds.mannequin || view.FurnitureTypeId == FurnitureType.TypeIds.display_hosieries || view.FurnitureTypeId == FurnitureType.TypeIds.model_show)
            {
                SolvavoRootComponent skeleton = view.GameController.AssetSolvavoService.SpawnBody(Debug.LogError);
                skeleton.name = "Bip01";
                skeleton.transform.SetParent(transform.Find("Model"), false);
                skeleton.gameObject.SetActive(true);
            }
            var footprint = new HashSet<(int x, int z)>(view.GridController.GridSystem.BreakUpObstacle(view.GridController.Position, view.GridController.Scale).Select(s => (s[0], s[1])));
            var sides = new[] { (x: 0, z: -1), (x: -1, z: 0), (x: 1, z: 0), (x: 0, z: 1) };
            var spots = new HashSet<(int x, int z)>();
            int n = 1;
            foreach (var square in footprint.OrderBy(s => s.z).ThenBy(s => s.x))
                foreach (var side in sides)
                {
                    var beside = (x: square.x + side.x, z: square.z + side.z);
                    if (footprint.Contains(beside) || !spots.Add(beside)) continue;
                    var spot = new GameObject(string.Format("Spot_{0:00}", n++)).transform;
                    spot.SetParent(transform, false);
                    spot.position = new Vector3(beside.x + 0.5f, transform.position.y, beside.z + 0.5f);
                    spot.rotation = Quaternion.LookRotation(new Vector3(-side.x, 0f, -side.z));
                }
        }
    }
}
