/*
 * Wraps one drawn card UID. It is read from the JSON value itself rather than a named field, as in
 * the bare [123] shape, with 0 as the default.
 */
using DorvaDex.Data;

public class ServiceCombatDrawData : DorvaDex.Data.ServiceData {
	// [ 123 ]

	public int CardUID { get; set; }

	public ServiceCombatDrawData() { }

	public ServiceCombatDrawData(JSONObject json) : base() {
		Map(json);
	}

	public override void Map(JSONObject json) {
		base.Map(json);

		CardUID = JSONUtils.OwnToJSONInt(json, 0);
	}

	public override string ToString() {
        return string.Format ("[ServiceCombatDrawData: CardUID={0}]", CardUID);
    }
}
