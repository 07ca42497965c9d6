/*
 * Simulates store purchases for testing. Init marks the service inited and RegisterProducts makes
 * it available. Purchase either consumes a random fake order id or, when the static
 * PurchaseWillSuccess is false, raises PurchaseFailed. Both outcomes arrive after a 5-second
 * System.Timers.Timer. Its Elapsed handler runs off the main thread and queues the event through
 * UIThreadDispatcher, so subscribers always run on the main thread.
 */
using EvdaFen.Threading;

namespace EvdaFen.Services.Iap
{
    public class IapMockService : IapService
	{
		/// <summary>
		/// Shared by all instances; IapMockDebugger sets it from the inspector.
		/// </summary>
		public static bool PurchaseWillSuccess = true;

        public override void Init(string apiKey)
        {
            Inited = true;
        }

        public override void RegisterProducts(string[] skus)
        {
            if (!Inited)
            {
                EvdaFenDebugTrace.TaggedError(GetType().Name, "Register aborted: IAP is NOT inited.");
                return;
            }

            Available = true;
        }

        public override void ReStorePurchase()
        {

        }

        public override void Purchase(string sku)
        {
            if (!Available)
            {
                EvdaFenDebugTrace.TaggedError(GetType().Name, "Purchase aborted: IAP is NOT available.");
                return;
            }

            if (PurchaseWillSuccess)
            {
                var random = new System.Random();
                // Next(10000) returns 0 to 9999, so a purchase of "gem" consumes order
                // "fake_id_42" for sku "gem" when 42 is drawn.
                var orderId = random.Next(10000);
                Consume(new[] { "fake_id_" + orderId }, sku);
            }
            else
            {
                EvdaFenDebugTrace.TaggedError(GetType().Name, "Purchase failed: Simulated Failure");
				var _delayTimer = new System.Timers.Timer();
				// The interval is in milliseconds, so 5 * 1000 gives a 5-second delay.
				_delayTimer.Interval = 5 * 1000;
				_delayTimer.Elapsed += delegate(object sender, System.Timers.ElapsedEventArgs e) {
					UIThreadDispatcher.Instance.EnqueueOnMainThread(() => {
						RaisePurchaseFailed();	
					});
					// System.Timers.Timer repeats by default, so without Stop the failure would be
					// raised every 5 seconds.
					_delayTimer.Stop();
				};
				_delayTimer.Start();
            }
        }

        public override void Consume(string[] orderIds, params string[] skus)
        {
            if (!Available)
            {
                EvdaFenDebugTrace.TaggedError(GetType().Name, "Consume aborted: IAP is NOT available.");
                return;
            }

            // Success is reported once, 5 seconds after Consume, for the same order/SKU pairs that
            // were passed in.
            var _delayTimer = new System.Timers.Timer();
            _delayTimer.Interval = 5*1000;
			_delayTimer.Elapsed += delegate(object sender, System.Timers.ElapsedEventArgs e) {
				UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
					{
						RaisePurchaseSucceeded(orderIds, skus);
                    });
                _delayTimer.Stop();
            };
            _delayTimer.Start();
        }
    }
}
