/*
 * Extends the purchase result with transaction details: amount, currency, product, quantity,
 * purchase type, the opened item and the receipt text. Missing text fields get fixed defaults,
 * such as "0" for amount and quantity and "USD" for currency.
 */
using System;
using System.Collections.Generic;
using DorvaDex.Data;
using UnityEngine;

public class VerifyPurchaseResponse : PurchasableItemResponse
{
	public string gross_amount { get; set; }

	public string currency_code { get; set; }

	public string product_id { get; set; }

	public string quantity_purchased { get; set; }

	public string transaction_id { get; set; }

	public string purchase_type { get; set; }

	public int item_id { get; set; }

	public VerifyPurchaseResponse(JSONObject json)
		: base(json)
	{
		gross_amount = json.ToJSONString("expected_gross", "0");
		currency_code = json.ToJSONString("currency_type", "USD");
		product_id = json.ToJSONString("product_id", "com.kongregate.mobile.tyrant.t01");
		quantity_purchased = json.ToJSONString("quantity", "0");
		purchase_type = json.ToJSONString("purchase_type", "???");
		hc = json.ToJSONInt("new_hc");
		sc = json.ToJSONInt("new_sc");
		sc2 = json.ToJSONInt("new_salvage");
		if (json.HasField("receipt_json"))
		{
			JSONObject field = json.GetField("receipt_json");
			// transaction_id takes the receipt's raw baseString and stays null without
			// "receipt_json".
			transaction_id = field.baseString;
			Console.WriteLine("Has receipt_json: " + transaction_id);
			Console.WriteLine("receipt_json object tostring: " + field.ToString());
		}
		// NewCards is never null after construction: without "new_units" it becomes an empty list.
		if (json.HasField("new_units"))
		{
			NewCards = json.ToJSONList<ServiceCardData>("new_units");
		}
		else
		{
			NewCards = new List<ServiceCardData>();
		}
		item_id = json.ToJSONInt("opened_item");
	}
}
