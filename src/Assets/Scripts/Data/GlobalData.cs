namespace Assets.Scripts.Data
{
	/// <summary>
	/// The player's local data models. They are read from disk when GlobalData is first used and
	/// written back by ApplicationDS.Save().
	/// </summary>
	public static class GlobalData
	{
		public static ApplicationDataModel ApplicationData;
		public static ApplicationDataLoadedModel ApplicationDataLoaded;
		public static StatsDataModel StatsData;
		public static HintsDataModel HintsData;
		public static MultiplayerGlobalDataModel MultiplayerGlobalData;
		public static readonly DataStorage ApplicationDS = new DataStorage();

		static GlobalData()
		{
			Load();
		}

		/// <summary>
		/// Replaces every model with the saved one, or with defaults when nothing is saved in
		/// Application.persistentDataPath.
		/// </summary>
		public static void Load()
		{
			ApplicationDS.Load();
		}
	}
}
