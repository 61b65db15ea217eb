/*
 * Response to upgrading a card; it relies fully on the base constructor.
 */
using DorvaDex.Data;
using LanviMex.Utils;

public class UpgradeCardResponse : GameServiceResponse
{
    public UpgradeCardResponse(DorvaDex.Data.JSONObject json) : base (json) { }
}
