using System;
using UnityEngine;

namespace Assets.Scripts.Utils.I2Utils
{
	/// <summary>
	/// A localization term with the colour to show it in.
	/// </summary>
	[Serializable]
	public class I2ColoredTermSelector : I2TermSelector
	{
		public Color Color = Color.white;
	}
}
