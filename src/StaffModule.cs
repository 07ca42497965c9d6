/*
 * Staff variant of CharacterModule that adds lazy, cached access to the AI's StaffAIModel.
 */
using UnityEngine;
using RAIN.Core;

public class StaffModule : CharacterModule {
    private AI _ai = null;
    private StaffAIModel _aiModel = null;

    public StaffModule(AI ai): base(ai) {
        _ai = ai;
    }

    #region Public Functions

    /// <summary>
    /// Hides the base AIModel, which CharacterModule references still reach.
    /// </summary>
    public StaffAIModel AIModel {
        get {
            if (_aiModel == null) {
                _aiModel = _ai.GetCustomElement<StaffAIModel>();
            }
            return _aiModel;
        }
    }

    #endregion Public Functions
}
