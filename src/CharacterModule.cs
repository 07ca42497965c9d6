/*
 * Wraps one RAIN AI's character: it caches the CharacterComponent, EquipmentController, body root
 * and animator at construction, then forwards equipment, prop and spawn calls to the equipment
 * controller. It also exposes bone lookup, body visibility and the AI's model element.
 */
using UnityEngine;
using RAIN.Core;
using SellaZo.Models;
using SellaZo.Services;
using SellaZo.Models.DB;

public class CharacterModule {
    private AI _ai = null;
    private EvdaFen.Solvavo.CharacterComponent _characterComponent = null;
    private EquipmentController _equipmentController = null;
    private SolvavoRootComponent _characterBody = null;
    private ICharacterAnimator _characterAnimator = null;
    /// <summary>
    /// Items equipped when the module was built; passed to every checked equip and unequip call as
    /// the baseline.
    /// </summary>
    private Item[] _defaultItems = null;
    private CharacterAIModel _aiModel = null;
    private bool _isShowing = false;

    public CharacterModule(AI ai) {
        _ai = ai;
        _characterComponent = ai.Body.GetComponent<EvdaFen.Solvavo.CharacterComponent>();
        _equipmentController = _characterComponent.GetComponent<EquipmentController>();
        _defaultItems = _equipmentController.GetEquippedItems();
        _characterBody = _characterComponent.Body;
        // A missing body is logged, not thrown, so construction still completes.
        if (!_characterBody) {
            EvdaFen.EvdaFenDebugTrace.TaggedError("ai", string.Format("Could not find SolvavoRootComponent on {0}!", _ai.Body.name));
        }
        // Null when the RAIN animator is not an ICharacterAnimator; ClearHoldingAnimations checks
        // for that.
        _characterAnimator = _ai.Animator as ICharacterAnimator;
    }

    /// <summary>
    /// Writes to the given ai's working memory, not this module's. The face target is one unit
    /// along faceTo's forward from its position, so position (2,0,0) facing +z gives (2,0,1); with
    /// no faceTo the existing face_target is left untouched.
    /// </summary>
    public void SetMoveTarget<T>(AI ai, T moveTo, Transform faceTo = null) {
        ai.WorkingMemory.SetItem<T>("move_target", moveTo);
        if (faceTo) {
            ai.WorkingMemory.SetItem<Vector3>("face_target", faceTo.position + faceTo.forward);
        }
    }

    #region Public Functions

    /// <summary>
    /// Looked up once from the AI's custom elements and cached; a null result is looked up again on
    /// the next access.
    /// </summary>
    public CharacterAIModel AIModel {
        get {
            if (_aiModel == null) {
                _aiModel = _ai.GetCustomElement<CharacterAIModel>();
            }
            return _aiModel;
        }
    }

    public void EquipItem(Item item) {
        _equipmentController.EquipItemChecked(item, _defaultItems);
    }

    public void UnequipItem(Item item) {
        _equipmentController.UnequipItemChecked(item, _defaultItems);
    }

    public void EquipAnimationProps(string propsName) {
        _equipmentController.EquipAnimationProps(propsName);
    }

    public void UnequipAnimationProps(string propsName) {
        _equipmentController.UnequipAnimationProps(propsName);
    }

    public void ClearHoldingAnimations() {
        if (_characterAnimator != null) {
            _characterAnimator.ClearHoldingAnimations();
        }
    }

    public bool IsShowing {
        get { return _isShowing; }
        // Stores the flag and toggles the body GameObject to match.
        set {
            _isShowing = value;
            _characterBody.gameObject.SetActive(value);
        }
    }

    public void SpawnBakedProduct(string templateSolvavoFileName, string textureSolvavoFileName, Transform parent, Vector3 offset, Vector3 rotation, Vector3 scale) {
        _equipmentController.SpawnBakedProduct(templateSolvavoFileName, textureSolvavoFileName, parent, offset, rotation, scale);
    }

    public void DespawnBakedProduct(Transform parent) {
        _equipmentController.DespawnBakedProduct(parent);
    }

    public void SpawnPropsProduct(string propsBundleName, string propsResourcePath, Transform parent, Vector3 offset, Vector3 rotation, Vector3 scale) {
        _equipmentController.SpawnPropsProduct(propsBundleName, propsResourcePath, parent, offset, rotation, scale);
    }

    public void DespawnPropsProduct(Transform parent) {
        _equipmentController.DespawnPropsProduct(parent);
    }

    /// <summary>
    /// Clears animation props first, then baked and props products.
    /// </summary>
    public void ClearAllPropsAndBakedProducts() {
        _equipmentController.UnequipAllAnimationProps();
        _equipmentController.DespawnAllBakedProducts();
        _equipmentController.DespawnAllPropsProducts();
    }

    /// <summary>
    /// Head bones are searched before body bones, so a name found in both returns the head's; null
    /// when neither has it.
    /// </summary>
    public Transform GetLocator(string boneName) {
        Transform locator;
        if (_characterComponent.Head.Bones.TryGetValue(boneName, out locator) || _characterComponent.Body.Bones.TryGetValue(boneName, out locator)) {
            return locator;
        }
        return null;
    }

    public void ResetHeelHeight() {
        _equipmentController.ResetHeelHeight();
    }

    public void AdjustHeelHeight() {
        _equipmentController.AdjustHeelHeight();
    }

    #endregion Public Functions
}
