/*
 * Saves and loads the four GlobalData models as one indented JSON object, with enum values written
 * as their names. Save gathers the current models into SavedModels and overwrites the file. Load
 * starts from fresh defaults, fills them from the file if it exists, then assigns every model back
 * to GlobalData.
 */
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;

namespace Assets.Scripts.Data
{
	/// <summary>
	/// Keeps GlobalData's saved models in one JSON file in Application.persistentDataPath.
	/// </summary>
	public class DataStorage
	{
		/// <summary>
		/// The field names here are the JSON keys, so renaming a field leaves its saved data
		/// unread.
		/// </summary>
		class SavedModels
		{
			public ApplicationDataModel ApplicationData = new ApplicationDataModel();
			public StatsDataModel StatsData = new StatsDataModel();
			public HintsDataModel HintsData = new HintsDataModel();
			public MultiplayerGlobalDataModel MultiplayerGlobalData = new MultiplayerGlobalDataModel();
		}

		public string FilePath
		{
			get { return Path.Combine(Application.persistentDataPath, "GlobalData.json"); }
		}

		public void Save()
		{
			var models = new SavedModels
			{
				ApplicationData = GlobalData.ApplicationData,
				StatsData = GlobalData.StatsData,
				HintsData = GlobalData.HintsData,
				MultiplayerGlobalData = GlobalData.MultiplayerGlobalData,
			};
			File.WriteAllText(FilePath, JsonConvert.SerializeObject(models, Formatting.Indented, new StringEnumConverter()));
		}

		internal void Load()
		{
			var models = new SavedModels();
			// With no file the defaults stay. Keys missing from the file also keep their defaults,
			// because PopulateObject only sets the members it finds.
			if (File.Exists(FilePath))
				JsonConvert.PopulateObject(File.ReadAllText(FilePath), models);
			GlobalData.ApplicationData = models.ApplicationData;
			GlobalData.StatsData = models.StatsData;
			GlobalData.HintsData = models.HintsData;
			GlobalData.MultiplayerGlobalData = models.MultiplayerGlobalData;
			// ApplicationDataLoaded is not in the file, so each load resets it to its defaults.
			GlobalData.ApplicationDataLoaded = new ApplicationDataLoadedModel();
		}
	}
}
