/*
 * Dialog character that sits under the orthographic camera's character root and handles only the
 * centred position.
 */
using System;
using UnityEngine;
using EvdaFen;
using UnityEngine.UI;
using EvdaFen.Solvavo;
using SellaZo.Models.DB;

namespace SellaZo.Services
{
	public class OrthographicCharacter : DialogCharacter
	{
		public OrthographicCharacter(int cid,
			Func<CharacterComponent> spawnCharacter, AssetSolvavoService aes, UserDataService userDataService, DialogPosition p,
			EquipmentController.EquipmentQualityEnum equipmentQuality = EquipmentController.EquipmentQualityEnum.NONE) : base (
				cid, spawnCharacter, aes, userDataService, p, equipmentQuality)
		{
		}

		/// <summary>
		/// Resets local rotation on both the component and its body, along with unit scale and zero
		/// position under the root.
		/// </summary>
		protected override void _setupRootPosition()
		{
			_characterComponent.transform.parent = GameController.Instance.OrthographicCameraSetup.CharacterRoot.transform;
			_characterComponent.transform.localRotation = Quaternion.identity;
			_characterComponent.Body.transform.localRotation = Quaternion.identity;
			_characterComponent.transform.localScale = Vector3.one;
			_characterComponent.transform.localPosition = Vector3.zero;
		}

		public override void SetPosition(DialogPosition p)
		{
			// Any position other than Center leaves the transform unchanged.
			if (p == DialogPosition.Center)
			{
				_characterComponent.transform.localScale = Vector3.one;
				_characterComponent.transform.localPosition = Vector3.zero;
			}
		}
	}
}
