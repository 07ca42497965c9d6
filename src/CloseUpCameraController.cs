/*
 * Shows a product object in close-up by moving it under a stage, turning on the close-up camera
 * and spinning the object around the centre of its mesh bounds. ShowProduct saves the object's
 * parent and local transform once, keyed by the object, and then starts a coroutine that begins an
 * endless tween. HideProduct restores that saved state, stops the tween and drops the entry.
 * HideProduct does not turn the camera off; Enabled does that.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using VoxelBusters.RuntimeSerialization;

[RuntimeSerializable(typeof(MonoBehaviour), true)]
public class CloseUpCameraController : MonoBehaviour {
	
	public GameObject Stage;
	public Camera Camera;
	public float RotationSpeed = 0.8f;

	/// <summary>
	/// An entry exists from ShowProduct until HideProduct and holds the transform state from before
	/// the object was shown, which is what gets restored.
	/// </summary>
	private Dictionary<SolvavoRootComponent, ProductState> _oldDictionary = new Dictionary<SolvavoRootComponent, ProductState>();
	
	void Start() {
		Camera.gameObject.SetActive(false);
	}

	public bool Enabled {
		get {
			return Camera.gameObject.activeSelf;
		}
		set {
			Camera.gameObject.SetActive(value);
		}
	}

	public void ShowProduct(SolvavoRootComponent solvavoRootComponent, Vector3 localPosition, Quaternion localRotation, Vector3 localScale) {
		if (!solvavoRootComponent) {
			return;
		}
		Camera.gameObject.SetActive(true);
		// Showing an object twice keeps the first saved state, so hiding it still puts it back
		// where it was before the first show.
		if (!_oldDictionary.ContainsKey(solvavoRootComponent)) {
			_oldDictionary.Add(solvavoRootComponent, new ProductState(solvavoRootComponent.transform));
		}
		solvavoRootComponent.transform.parent = Stage.transform;
		solvavoRootComponent.transform.localPosition = localPosition;
		solvavoRootComponent.transform.localRotation = localRotation;
		solvavoRootComponent.transform.localScale = localScale;
		StartCoroutine(StartRotation(solvavoRootComponent));
	}

	public void HideProduct(SolvavoRootComponent solvavoRootComponent) {
		if (!solvavoRootComponent) {
			Debug.LogError("Cannot hide a null object from CloseUpCameraController.");
			return;
		}
		ProductState productState;
		if (!_oldDictionary.TryGetValue(solvavoRootComponent, out productState)) {
			Debug.LogError("Cannot hide an object from CloseUpCameraController that is not showing.");
			return;
		}
		solvavoRootComponent.transform.parent = productState.OldParent;
		solvavoRootComponent.transform.localPosition = productState.OldLocalPosition;
		solvavoRootComponent.transform.localRotation = productState.OldLocalRotation;
		solvavoRootComponent.transform.localScale = productState.OldLocalScale;
		if (productState.Animation != null) {
			productState.Animation.Kill();
		}
		_oldDictionary.Remove(solvavoRootComponent);
	}

	IEnumerator StartRotation(SolvavoRootComponent solvavoRootComponent) {
		// Waits one frame after the reparenting before the bounds are read.
		yield return null;
		// The object needs at least one mesh renderer; the union of all their world bounds gives
		// the spin centre.
		var bounds = solvavoRootComponent.MeshRenderers[0].bounds;
		for (var i = 1; i < solvavoRootComponent.MeshRenderers.Length; i++) {
			bounds.Encapsulate(solvavoRootComponent.MeshRenderers[i].bounds);
		}
		var center = bounds.center;

		ProductState productState;
		// No tween is started if the object was hidden during the wait or is already spinning from
		// an earlier show.
		if (_oldDictionary.TryGetValue(solvavoRootComponent, out productState) && productState.Animation == null)
		{
			// The tweened value is ignored. Each tween update rotates the object by RotationSpeed
			// degrees about the vertical axis through the centre, so the speed follows the update
			// rate. SetLoops(-1) repeats the tween forever.
			productState.Animation = DOTween.To(() => 0, x => solvavoRootComponent.transform.RotateAround(center, Vector3.up, RotationSpeed), 360f, 10f)
			                                 .SetEase(Ease.Linear).SetLoops(-1);
		}
	}

	class ProductState
	{
		public ProductState(Transform target)
		{
			OldParent = target.parent;
			OldLocalPosition = target.localPosition;
			OldLocalRotation = target.localRotation;
			OldLocalScale    = target.localScale;
		}

		public Transform OldParent { get; private set; }
		public Vector3 OldLocalPosition { get; private set; }
		public Quaternion OldLocalRotation { get; private set; }
		public Vector3 OldLocalScale { get; private set; }
		public Tweener Animation { get; set; }
	}
}
