/*
 * Enumerates kinds of card change, starting with All, then specific ones.
 */
namespace Assets.Scripts.Data.Cards
{
	public enum CardChangeType
	{
		All,
		Lock,
		Own,
		Level,
		Strength,
		Jump,
		Speed,
		Quality,
		Discount,
		NewCard,
		NumOfCards
	}
}
