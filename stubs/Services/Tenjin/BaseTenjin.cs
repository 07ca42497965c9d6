// Stand-in for the Tenjin attribution SDK's components (BaseTenjin, AndroidTenjin): calls are logged to the console.
using UnityEngine;

public abstract class BaseTenjin : MonoBehaviour
{
    public abstract void Init(string apiKey);
    public abstract void Init(string apiKey, string sharedSecret);
    public abstract void Connect();
    public abstract void SendEvent(string eventName);
    public abstract void SendEvent(string eventName, string eventValue);
    public abstract void Transaction(string productId, string currencyCode, int quantity, double unitPrice,
        string transactionId, string receipt, string signature);
}

public class AndroidTenjin : BaseTenjin
{
    public override void Init(string apiKey) { System.Console.WriteLine("[Tenjin] init"); }
    public override void Init(string apiKey, string sharedSecret) { Init(apiKey); }
    public override void Connect() { System.Console.WriteLine("[Tenjin] connect"); }
    public override void SendEvent(string eventName) { System.Console.WriteLine("[Tenjin] event " + eventName); }
    public override void SendEvent(string eventName, string eventValue) { System.Console.WriteLine("[Tenjin] event " + eventName + " = " + eventValue); }

    public override void Transaction(string productId, string currencyCode, int quantity, double unitPrice,
        string transactionId, string receipt, string signature)
    {
        // Only the product, quantity, price and currency are printed; the transaction id, receipt
        // and signature are ignored, while the real SDK sends them for purchase validation.
        System.Console.WriteLine("[Tenjin] transaction " + productId + " " + quantity + " x " + unitPrice + " " + currencyCode);
    }
}
