namespace Assets.Scripts.Utils.Analytics
{
	/// <summary>
	/// The screen class reported with a screen view.
	/// </summary>
	public enum PuppetScreenClass
	{
		Menu
	}
}
