/*
 * Keeps a mannequin's equipped models on the same render layer as their parent, so they respond to
 * the same lights and cameras. After the base equip, the model is moved recursively onto the
 * parent's layer. Before the base unequip, it is reset to the layer named "Default".
 */
using EvdaFen.Solvavo;
using SellaZo.Models.DB;
using UnityEngine;
using UnityExtensions;

namespace SellaZo.Services
{
	public class MannequinEquipmentController : EquipmentController
	{
		private const string Default = "Default";

		protected override void EquipAsset(Equipment equipment)
		{
			base.EquipAsset(equipment);
			SolvavoRootComponent solvavoRootComponent = equipment.solvavoRootComponent;
			//Make sure it responds to lights and camera
			// MG-8748 guard against null parent transform
			if ((bool) solvavoRootComponent && (bool) solvavoRootComponent.transform.parent)
			{
				solvavoRootComponent.gameObject.SetLayerRecursively(solvavoRootComponent.transform.parent.gameObject.layer);
			}
		}
		
		protected override void UnequipAsset(Equipment equipment)
		{
			SolvavoRootComponent solvavoRootComponent = equipment.solvavoRootComponent;
			// The Unity bool conversion skips both null references and destroyed objects.
			if ((bool)solvavoRootComponent)
			{
				solvavoRootComponent.gameObject.SetLayerRecursively(LayerMask.NameToLayer(Default));
			}
			base.UnequipAsset(equipment);
		}
		
	}
}
