using System;

namespace Assets.Scripts.Utils.I2Utils
{
	/// <summary>
	/// A localization term shown in a colour of its own.
	/// </summary>
	[Serializable]
	public class I2ColoredTermSelector : I2TermSelector
	{
	}
}
