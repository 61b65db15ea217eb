/// <summary>
/// Card rarity as an enum; the values are the ServiceConstants.CARD_RARITY_* values of
/// Card.Rarity.
/// </summary>
public enum CardRarity
{
	Common = ServiceConstants.CARD_RARITY_COMMON,
	Rare = ServiceConstants.CARD_RARITY_RARE,
	Epic = ServiceConstants.CARD_RARITY_EPIC,
	Legendary = ServiceConstants.CARD_RARITY_LEGENDARY,
	Mythic = ServiceConstants.CARD_RARITY_MYTHIC,
}
