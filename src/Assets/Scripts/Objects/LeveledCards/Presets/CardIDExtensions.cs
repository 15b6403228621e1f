namespace Assets.Scripts.Objects.LeveledCards.Presets
{
	public static class CardIDExtensions
	{
		/// <summary>
		/// The id as sent over the network, the enum name (parsed back with Enum.Parse).
		/// </summary>
		public static string ToStringID(this CardID id)
		{
			return id.ToString();
		}
	}
}
