using System;
using I2.Loc;

namespace Assets.Scripts.Utils.I2Utils
{
	/// <summary>
	/// A localization term chosen in the inspector.
	/// </summary>
	[Serializable]
	public class I2TermSelector
	{
		public string Term;

		/// <summary>
		/// Null when the term is not translated.
		/// </summary>
		public string GetTranslation()
		{
			return LocalizationManager.GetTranslation(Term);
		}
	}
}
