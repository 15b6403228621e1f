/*
 * Lists places where currency can be spent; ShopVC is value zero.
 */
namespace Assets.Scripts.Utils.Analytics
{
	public enum CurrencySpendContext
	{
		ShopVC,
		ShopChest,
		ShopCard,
		ChestSpeedup,
		PlayerUpgrade,
		ReviveOffer,
		ServerSpecialOffer,
		TournamentPayment,
		FoodOffer,
		PerkCard
	}
}
