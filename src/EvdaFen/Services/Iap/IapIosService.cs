/*
 * An IapService implementation whose methods only run the base flag checks. Init sets nothing, so
 * Inited stays false and RegisterProducts always logs and returns. Unlike the other variants,
 * Purchase and Consume raise PurchaseFailed when Available is false, so a caller waiting for a
 * result still hears back. When Available is true, both return without raising any event.
 */
namespace EvdaFen.Services.Iap
{
    public class IapIosService : IapService
    {
        public override void Init(string apiKey)
		{
            
		}

		public override void RegisterProducts(string[] skus)
        {
            if (!Inited)
            {
                EvdaFenDebugTrace.TaggedError(GetType().Name, "Register aborted: IAP is NOT inited.");
                return;
            }
        }

        public override void ReStorePurchase()
        {

        }

        public override void Purchase(string sku)
        {
            if (!Available)
            {
                EvdaFenDebugTrace.TaggedError(GetType().Name, "Purchase aborted: IAP is NOT available.");
                UnityEngine.Debug.Log("Purchase aborted: IAP is NOT available.");
                // The failure event lets listeners that are waiting on this purchase's outcome
                // move on.
                RaisePurchaseFailed();
                return;
            }
        }

        public override void Consume(string[] orderIds, params string[] skus)
        {
            if (!Available)
            {
                EvdaFenDebugTrace.TaggedError(GetType().Name, "Consume aborted: IAP is NOT available.");
                RaisePurchaseFailed();
                return;
            }
        }
    }
}
