/*
 * Customer variant of CharacterModule that adds lazy, cached access to the AI's CustomerAIModel.
 */
using UnityEngine;
using RAIN.Core;

public class CustomerModule : CharacterModule {
    private AI _ai = null;
    private CustomerAIModel _aiModel = null;

    public CustomerModule(AI ai) : base(ai) {
        _ai = ai;
    }

    #region Public Functions

    /// <summary>
    /// Hides the base AIModel; the base one is still used through CharacterModule references.
    /// </summary>
    public CustomerAIModel AIModel {
        get {
            if (_aiModel == null) {
                _aiModel = _ai.GetCustomElement<CustomerAIModel>();
            }
            return _aiModel;
        }
    }

    #endregion Public Functions
}
