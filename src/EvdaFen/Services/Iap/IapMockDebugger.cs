/*
 * A MonoBehaviour for debug builds that pushes its inspector fields Available and
 * PurchaseWillSuccess onto the mock IAP service whenever they differ from the last values pushed.
 * Each private field shadows the last pushed value of a public field. Update recomputes the
 * changed flags every frame, and UpdateMockService copies only the values that changed.
 */
using UnityEngine;
using UnityEngine.UI;

namespace EvdaFen.Services.Iap
{
    public class IapMockDebugger : MonoBehaviour
    {
        private bool _availableChanged = true;
        private bool _available = true;
        public bool Available = true;

        private bool _purchaseWillSuccessChanged = true;
        private bool _purchaseWillSuccess = true;
        public bool PurchaseWillSuccess = true;

    	private void Awake()
    	{
            if (!Debug.isDebugBuild)
    		{
    			// In non-debug builds only this component is removed, so the mock settings can
    			// never be changed at run time.
    			Destroy(this);
    		}
            else
            {
                // The shadows are set to the opposite of the inspector values so the first Update
                // sees both as changed and pushes them.
                _available = !Available;
                _availableChanged = true;

                _purchaseWillSuccess = !PurchaseWillSuccess;
                _purchaseWillSuccessChanged = true;
            }
    	}

        private void Update()
        {
            _availableChanged = (!(_available == Available));
            _purchaseWillSuccessChanged = (!(_purchaseWillSuccess == PurchaseWillSuccess));

            if (_availableChanged || _purchaseWillSuccessChanged)
            {
                UpdateMockService();
            }
        }

        private void UpdateMockService()
        {
            // Reading Instance throws InvalidOperationException until IapService.Instantiate has
            // run. If the instance is not a mock, the shadows stay stale and this check repeats
            // every frame.
            var mockService = IapService.Instance as IapMockService;
            if (mockService != null)
            {
                if (_availableChanged)
                {
                    _available = Available;
                    mockService.Available = Available;
                }

                if (_purchaseWillSuccessChanged)
                {
                    _purchaseWillSuccess = PurchaseWillSuccess;
                    // PurchaseWillSuccess is static, so this applies to every IapMockService, not
                    // only to the current instance.
                    IapMockService.PurchaseWillSuccess = PurchaseWillSuccess;
                }
            }
        }
    }
}
