namespace Assets.ExternalAssets.DorlaVia.View.Window
{
	/// <summary>
	/// The controller a window prefab gets when it has none of its own.
	/// </summary>
	public class DefaultWindowController : ABaseWindowController
	{
	}
}
