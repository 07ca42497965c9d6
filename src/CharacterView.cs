/*
 * Collection cell for one character. Once its view model is bound, the cell moves the character's
 * CharacterComponent object under itself and makes sure it has Touch, BoundsTop and Spot child
 * transforms, creating defaults where they are missing. Gestures on the touch collider are
 * forwarded to the content view and from there to the collection view controller, and the cell
 * registers with GameController. CellDisplayingEnded undoes that registration.
 */
using DG.Tweening;
using RAIN.Core;
using RAIN.Motion;
using UnityEngine;

using Cirrious.MvvmCross.Binding.BindingContext;
using EvdaFen.Solvavo;

public class CharacterView : BaseCollectionViewCell<CharacterViewModel>
{
    //  Settings  ============
    public GUIStyle GizmosStyle = new GUIStyle();
    //  Runtime  =============
    public CharacterActionPopover CharacterActionPopover;
    public Transform TouchCollider;
    public Transform BoundsTop;
    public Transform Spot;
    public Transform[] Spots;
    private AIRig AIRig;
    private CharacterMotor Motor;
    public GameController GameController;
    public SellaZo.Services.OmgCharacter Character
    {
        get
        {
            return ViewModel.Character;
        }
    }
    private CharacterComponent CharacterComponent
    {
        get { return Character.CharacterComponent; }
    }
    protected override void Awake()
    {
        base.Awake();
        // Falls back to the singleton when no controller was assigned in the inspector.
        if (!GameController) {
            GameController = GameController.Instance;
        }
        // The block is deferred until binding, because Character reads through ViewModel.
        this.DelayBind(() => {
            StructureViewExtensions.AddGestureForwardEvents(ContentView, CollectionView.ViewController.gameObject, true, false, false, false);
            // Moves the character's object under the cell's content view.
            CharacterComponent.transform.parent = ContentView;
            AIRig = CharacterComponent.GetComponentInChildren<AIRig>();
            // Motor is null if the rig's motor is not a CharacterMotor.
            Motor = AIRig.AI.Motor as CharacterMotor;

            TouchCollider = CharacterComponent.transform.Find("Touch");
            if (!TouchCollider) {
                // Default touch area: a trigger capsule 1.8 tall with radius 0.3 and centre 0.9
                // up, so it spans local heights 0 to 1.8.
                TouchCollider = new GameObject("Touch", typeof(CapsuleCollider)).transform;
                TouchCollider.gameObject.layer = LayerMask.NameToLayer("Default");
                TouchCollider.parent = CharacterComponent.transform;
                TouchCollider.localPosition = Vector3.zero;
                TouchCollider.localRotation = Quaternion.identity;
                TouchCollider.localScale = Vector3.one;
                CapsuleCollider collider = TouchCollider.GetComponent<CapsuleCollider>();
                collider.isTrigger = true;
                collider.height = 1.8f;
                collider.radius = 0.3f;
                collider.center = new Vector3(0, 0.9f, 0);
            }
            StructureViewExtensions.AddGestureForwardEvents(TouchCollider, ContentView.gameObject, true, false, false, false);
            var set = this.CreateBindingSet<CharacterView, CharacterViewModel>();
            // Ties the touch object to the view model's Character.Show through the binding set.
            set.Bind(TouchCollider.gameObject).To(vm => vm.Character.Show);
            set.Apply();

            BoundsTop = CharacterComponent.transform.Find("BoundsTop");
            if (!BoundsTop) {
                BoundsTop = new GameObject("BoundsTop").transform;
                BoundsTop.parent = CharacterComponent.transform;
                // Default BoundsTop sits at 1.8, the top of the default capsule, which is where
                // the popovers follow.
                BoundsTop.localPosition = new Vector3(0, 1.8f, 0);
                BoundsTop.localRotation = Quaternion.identity;
                BoundsTop.localScale = Vector3.one;
            }

            Spot = CharacterComponent.transform.Find("Spot");
            if (!Spot) {
                Spot = new GameObject("Spot").transform;
                Spot.parent = CharacterComponent.transform;
                Spot.localPosition = new Vector3(0, 0, 1);
                // Default Spot is one unit ahead on local z and turned 180 degrees to face back
                // toward the character.
                Spot.localRotation = Quaternion.Euler(0, 180, 0);
                Spot.localScale = Vector3.one;
            }
            Spots = new Transform[] { Spot, };

            // Registration happens only inside the deferred block, so a cell is registered only
            // after its view model is bound.
            GameController.RegisterCharacterView(this);
        });
    }

    public void CellDisplayingEnded()
    {
        // Skips unregistering when GameController is unset or destroyed.
        if (GameController) {
            GameController.UnregisterCharacterView(this);
        }
    }
}
