/*
 * Identifiers for the in-game currencies; Undefined has value 0, so it is the default.
 */
namespace Assets.Scripts.Core.Dough
{
	public enum CurrencyID
	{
		Undefined,
		Coins,
		Diamonds,
		Shields,
		PlayerBox1,
		PlayerBox2,
		PlayerBox3,
		PlayerBox4,
		PlayerBox5,
		BrfCsBasic,
		BrfCsRare,
		BrfCsLegendary,
		Energy
	}
}
