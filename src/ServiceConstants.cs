/// <summary>
/// Values the server uses in its data. Card rarity runs from 1 for common to 5 for mythic.
/// </summary>
public static class ServiceConstants
{
	public const int CARD_RARITY_COMMON = 1;
	public const int CARD_RARITY_RARE = 2;
	public const int CARD_RARITY_EPIC = 3;
	public const int CARD_RARITY_LEGENDARY = 4;
	public const int CARD_RARITY_MYTHIC = 5;
}
