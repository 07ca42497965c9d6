/*
 * Reads text from UI input fields and forwards it to the Tenjin SDK as plain events, valued events
 * or purchase transactions, after connecting once at start. Every handler fetches the same cached
 * instance through Tenjin.getInstance with one fixed key, so the Connect in Start and the later
 * sends use one object. Each send handler ends with ClearAll, which empties all seven input
 * fields, not only the ones it read.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class InfoHold : MonoBehaviour {
	public GameObject SendEventPanelText;

	public GameObject ValuePanelName;
	public GameObject ValuePanelValue;

	public GameObject TransactionProduct;
	public GameObject TransactionCurrency;
	public GameObject TransactionPrice;
	public GameObject TransactionQuantity;

	// Use this for initialization
	void Start () {
		Debug.Log ("Application Started");
		BaseTenjin instance = Tenjin.getInstance ("COOLKEY");
		instance.Connect ();
	}
		
	public void SendEvent() {
		string eventStr = SendEventPanelText.GetComponent<InputField> ().text;
		BaseTenjin instance = Tenjin.getInstance ("COOLKEY");
		instance.SendEvent (eventStr);
		ClearAll ();
	}

	public void SendEventWithValue() {
		string eventStr = ValuePanelName.GetComponent<InputField> ().text;
		string eventValue = ValuePanelValue.GetComponent<InputField> ().text;
		BaseTenjin instance = Tenjin.getInstance ("COOLKEY");
		instance.SendEvent (eventStr, eventValue);
		ClearAll ();
	}

	public void Transaction() {
		string prod = TransactionProduct.GetComponent<InputField> ().text;
		string curr = TransactionCurrency.GetComponent<InputField> ().text;
		// Int32.Parse and Double.Parse throw on empty or non-numeric text, so no transaction is
		// sent and the fields stay filled; Double.Parse takes the decimal separator from the
		// current culture.
		int quant = Int32.Parse(TransactionQuantity.GetComponent<InputField> ().text);
		double price = Double.Parse(TransactionPrice.GetComponent<InputField> ().text);
		BaseTenjin instance = Tenjin.getInstance ("COOLKEY");
		// Each click makes two Transaction calls: the first with null id, receipt and signature,
		// the second with those three given as literal strings.
		instance.Transaction (prod, curr, quant, price, null, null, null);
		instance.Transaction (prod, curr, quant, price, "transactionId", "receipt", "signature");
		ClearAll ();
	}




	private void ClearAll() {
		SendEventPanelText.GetComponent<InputField> ().text = string.Empty;
		ValuePanelName.GetComponent<InputField> ().text = string.Empty;
		ValuePanelValue.GetComponent<InputField> ().text = string.Empty;
		TransactionProduct.GetComponent<InputField> ().text = string.Empty;
		TransactionCurrency.GetComponent<InputField> ().text = string.Empty;
		TransactionPrice.GetComponent<InputField> ().text = string.Empty;
		TransactionQuantity.GetComponent<InputField> ().text = string.Empty;
	}
}
